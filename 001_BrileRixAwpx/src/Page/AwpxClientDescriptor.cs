using System;

namespace BrileRix.Awpx.Page
{
    /// <summary>
    /// The client (browser) of a request, as its User-Agent header describes it.
    /// </summary>
    public class AwpxClientDescriptor
    {
        private String UserAgent;

        public AwpxClientDescriptor(String userAgent)
        {
            UserAgent = (userAgent == null) ? "" : userAgent;
        }

        public virtual String GetUserAgent()
        {
            return UserAgent;
        }

        public override String ToString()
        {
            return "client {userAgent=[" + UserAgent + "]}";
        }
    }
}
