namespace BrileRix.DataStore {
	using System;
	/// <summary>Unchecked exception raised whenever the data store is involved.</summary>
    [Serializable]
    public class DataStoreException : BrileRix.Util.RuntimeExceptionWithCause {
        /// <summary>Constructs a DataStoreException</summary>
        public DataStoreException() :
            base() {}

        /// <summary>Constructs a DataStoreException</summary>
        /// <param name="s">Exception details</param>
        public DataStoreException(String s) 
            : base(s) {}

        /// <summary>Constructs a DataStoreException</summary>
        /// <param name="s">Exception details</param>
        /// <param name="throwable">Cause for the exception</param>
        public DataStoreException(String s, Exception throwable) 
            : base(s, throwable) {} 
    
    }
}
