/*
 * Opens a read or write stream to a URL through a fresh WebClient on each call and remembers which
 * direction was opened last. GetHeaderField can only answer after a read stream has been opened,
 * since the response headers come from that client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using BrileRix.Framework.IO;

namespace BrileRix.Framework.Net
{
    public class JURLConnection
    {
        private string _theLocation = null;
        private WebClient _webClient = null;
        private bool _isWrite = false;

        public JURLConnection(string url)
        {
            if (url == null)
            {
                throw new UriFormatException("Null URL passed into constructor");
            }

            _theLocation = url;
        }

        public void SetDoOutput(bool b)
        {
        }

        public JOutputStream GetOutputStream()
        {
            // Each call replaces the previous WebClient, so headers always refer to the most
            // recently opened stream.
            _webClient = new WebClient();
            Stream s = _webClient.OpenWrite(_theLocation);
            _isWrite = true;
            return new NativeOutputStream(s);
        }

        public string GetHeaderField(string key)
        {
            // Before any stream is opened _webClient is null, and after a write _isWrite is set;
            // both cases return null.
            if (!_isWrite && _webClient != null)
            {
                return _webClient.ResponseHeaders[key];
            }
            else
                return null;
        }

        public JInputStream GetInputStream()
        {
            _webClient = new WebClient();
            Stream s = _webClient.OpenRead(_theLocation);
            _isWrite = false;
            return new NativeInputStream(s);
        }

        public void SetRequestProperty(string a, string b)
        {
        }
    }
}
