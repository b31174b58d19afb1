using System;

namespace BelraVel
{
    /// <summary>
    /// The full name the assembly goes by in the host application.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ApplicationFullNameAttribute : Attribute
    {
        public ApplicationFullNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
