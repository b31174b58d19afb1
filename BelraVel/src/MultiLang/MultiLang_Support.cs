/*
 * Looks up localized strings by numeric ID from an embedded resource set and exposes them as
 * property display names. The static constructor builds one shared ResourceManager. ml_string and
 * ml_DisplayNameAttribute both go through ml_resource, which reads in the UI culture of the
 * current thread, and ml_UseCulture sets that culture.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Globalization;

namespace MultiLang
{
    #region Admin

    internal class ml
    {
        private static string RootNamespace = "BelraVel";
        private static System.Resources.ResourceManager ResMgr;
        public static string[] SupportedCultures = new string[] { "ru", "az-Latn-AZ", "pl", "en", "tr" };

        static ml()
        {
            //RootNamespace == AssyDefaultNamespace
            if (RootNamespace != "")
            {
                ResMgr = new System.Resources.ResourceManager(RootNamespace + "." + "MultiLang", Assembly.GetExecutingAssembly());
            }
            else
            {
                ResMgr = new System.Resources.ResourceManager("MultiLang", Assembly.GetExecutingAssembly());
            }
        }

        public static void ml_UseCulture(CultureInfo ci)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        }

        public static string ml_string(int StringID, string Text)
        {
            return ml_resource(StringID);
        }

        public static string ml_resource(int StringID)
        {
           // Resource keys are the ID with an underscore in front, so ID 42 reads key "_42".
           // GetString with no culture argument uses the calling thread's CurrentUICulture.
           return ResMgr.GetString("_" + System.Convert.ToString(StringID));
        }
    }

    #endregion                                              // ML Support Class

    #region Multi lang attributes

    public class ml_DisplayNameAttribute : DisplayNameAttribute
    {
        public ml_DisplayNameAttribute(int StringID, string Text)
            : base(
                  ml.ml_string(StringID, Text)
                  )
        { }
    }
    #endregion                                              // Multi lang attributes
}
