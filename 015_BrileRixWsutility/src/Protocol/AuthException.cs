using System;

namespace BrileRix.Protocol
{
    /// <summary>
    /// The server refused the request's credentials (reason 11): authenticator "WWW" for
    /// the server itself, as opposed to a proxy, with the given authentication scheme.
    /// </summary>
    [Serializable]
    public class AuthException : TransportException
    {
        private string M_authenticator;
        private string M_scheme;

        public AuthException(string authenticator, string scheme, string msg, Exception cause, string responseBody)
            : base(11, 0x20000000, msg, cause, responseBody)
        {
            M_authenticator = authenticator;
            M_scheme = scheme;
        }
    }
}
