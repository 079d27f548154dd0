/*
 * Declares the response side of a request: redirect or dispatch, buffer clearing, headers,
 * cookies, a writer or output stream, content type and an IsCommitted check.
 */
using System;

using Framework = BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.IO;

namespace BrileRix.Awpx.Page
{
    public interface AwpxResponse
    {
        void SendRedirect( String absoluteUrl );

        void Dispatch( String applicationRelativeUrl, bool include, bool preserveRequest );

        void Clear();

        void ClearBuffer();

        void AddHeader( String key, String header );

        /// <summary>
        /// AddCookie has three overloads, adding an expiry first and then path, domain and a secure
        /// flag.
        /// </summary>
        void AddCookie( String name, String value );
        void AddCookie( String name, String value, JDate expires );
        void AddCookie( String name, String value, JDate expires, String path, String domain, bool secure );

        AwpxResponseWriter GetWriter();
        AwpxResponseOutputStream GetOutputStream();
        void SetContentType( String contentType );
        bool IsCommitted();
    }
}
