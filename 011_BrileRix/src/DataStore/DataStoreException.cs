using System;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.DataStore
{

    /// <summary>
    /// Exception used to indicate that a problem arose while accessing a data store.
    /// </summary>
	[Serializable]
    public class DataStoreException : RuntimeExceptionWithCause
    {

		public DataStoreException():base()
		{
		}
        public DataStoreException(String s) : base(s)
		{
		}
        /// <summary>
        /// Carries a lower-level failure as its cause, as NewConfigurator does for reflection
        /// errors.
        /// </summary>
        public DataStoreException(String s, Exception throwable) : base(s, throwable)
		{
		}
    }
}
