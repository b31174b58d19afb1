/*
 * Extension helpers for Sylarel workflow variables: one renames a variable that supports names,
 * and one finds a variable by name in a collection.
 */
using System;
using System.Linq;

using Sylarel.Workflow;

namespace NCKoridor.Util
{
    public static class MethodExtensions
    {
        /// <summary>
        /// Throws InvalidCastException when the variable is not an ISylarelNamedVariable.
        /// </summary>
        public static void SetName(this ISylarelVariable variable,string name )
        {
            // A null variable also ends up in the throwing branch, because the as-cast yields
            // null.
            var namedVar = variable as ISylarelNamedVariable;
            if (namedVar != null)
            {
                namedVar.Name = name;

            }
            else
            {
                throw new InvalidCastException("Parametre olarak verilen nesne ISylarelNamedVariable türüne dönüştürülemiyor.");
            }
        }

        public static ISylarelNamedVariable GetNamedVariable(this ISylarelVariableCollection variables, string name)
        {
            // Matching is exact and case-sensitive; no match returns null, and more than one
            // variable with the name throws InvalidOperationException from SingleOrDefault.
            return variables.GetNamedVariables().Where(v => v.Name == name).SingleOrDefault();
        }
    }
}
