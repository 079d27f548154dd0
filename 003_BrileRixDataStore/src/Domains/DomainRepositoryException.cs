/*
 * Declares a serializable DataStoreException subtype whose constructors pass an optional message
 * and inner exception straight to the base class.
 */
using System;

namespace BrileRix.DataStore.Domains
{
    [Serializable]
    public class DomainRepositoryException : DataStoreException
    {
        public DomainRepositoryException()
        {
        }

        public DomainRepositoryException(string s) : base(s)
        {
        }

        public DomainRepositoryException(string s, Exception throwable) : base(s, throwable)
        {
        }
    }
}
