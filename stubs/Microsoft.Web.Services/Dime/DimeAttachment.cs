// Stand-in for WSE's Microsoft.Web.Services.Dime.DimeAttachment (WSE is served by no
// registry). One part of a DIME message: its id, type, type format and body stream.
using System;
using System.IO;

namespace Microsoft.Web.Services.Dime
{
    public class DimeAttachment
    {
        private string m_id;
        private string m_type;
        private TypeFormatEnum m_typeFormat;
        private Stream m_stream;

        /// <summary>
        /// A new attachment gets a unique "uuid:" id.
        /// </summary>
        public DimeAttachment(string type, TypeFormatEnum typeFormat, Stream stream)
            : this("uuid:" + Guid.NewGuid(), type, typeFormat, stream)
        {
        }

        internal DimeAttachment(string id, string type, TypeFormatEnum typeFormat, Stream stream)
        {
            m_id = id;
            m_type = type;
            m_typeFormat = typeFormat;
            m_stream = stream;
        }

        public string Id
        {
            get { return m_id; }
        }

        public string Type
        {
            get { return m_type; }
        }

        public TypeFormatEnum TypeFormat
        {
            get { return m_typeFormat; }
        }

        public Stream Stream
        {
            get { return m_stream; }
        }

        /// <summary>
        /// The length of the body, or -1 when the stream cannot tell it.
        /// </summary>
        public int ChunkSize
        {
            get { return m_stream.CanSeek ? (int) m_stream.Length : -1; }
        }
    }
}
