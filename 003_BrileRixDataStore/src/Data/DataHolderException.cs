/*
 * Unchecked exception raised for data holder errors, such as creating a DataHolderClass whose name
 * is reserved, with an optional underlying cause.
 */
namespace BrileRix.DataStore.Data
{
    using System;
    using BrileRix.Util;

    /// <summary>
    /// Data holder exceptions
    /// </summary>
    [Serializable]
    public class DataHolderException : RuntimeExceptionWithCause
    {
        public DataHolderException(string msg)
            : base(msg)
        {
        }

        public DataHolderException(string s, Exception throwable)
            : base(s, throwable)
        {
        }
    }
}
