using System;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// Thrown when a method or constructor is looked up that the type does not have.
    /// </summary>
    public class JNoSuchMethodException : Exception
    {
        public JNoSuchMethodException(string message) : base(message)
        {
        }
    }
}
