using System;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// Thrown when an object of a type cannot be created because the type is abstract or lacks the constructor.
    /// </summary>
    public class JInstantiationException : Exception
    {
        public JInstantiationException(string message) : base(message)
        {
        }

        public JInstantiationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
