using System;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// Thrown when a field is looked up that the type does not have.
    /// </summary>
    public class JNoSuchFieldException : Exception
    {
        public JNoSuchFieldException(string message) : base(message)
        {
        }
    }
}
