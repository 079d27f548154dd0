using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// Creates objects of types that were looked up by name.
    /// </summary>
    public sealed class JClassLoader
    {
        private JClassLoader() { }

        /// <summary>
        /// Calls the public constructor without parameters. JInstantiationException when the type
        /// is abstract or an interface or has no such constructor; an exception that the
        /// constructor throws passes through as it is.
        /// </summary>
        public static object NewInstance(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new JInstantiationException("Cannot instantiate abstract type " + type.FullName);
            }
            try
            {
                return Activator.CreateInstance(type);
            }
            catch (MissingMethodException e)
            {
                throw new JInstantiationException("No public constructor without parameters in " + type.FullName, e);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
