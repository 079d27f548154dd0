using System;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// The package, that is the namespace, of a type.
    /// </summary>
    public class JPackage
    {
        private readonly string name;

        public JPackage(Type type)
        {
            name = type.Namespace;
        }

        public virtual string GetName()
        {
            return name;
        }
    }
}
