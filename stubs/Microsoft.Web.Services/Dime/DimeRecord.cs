// Stand-in for WSE's Microsoft.Web.Services.Dime.DimeRecord (WSE is served by no registry).
// One DIME record: read from a DimeReader with its whole body, or made by a DimeWriter,
// whose body is written to BodyStream and sent when the record is closed.
using System.IO;

namespace Microsoft.Web.Services.Dime
{
    public class DimeRecord
    {
        private string m_id;
        private string m_type;
        private TypeFormatEnum m_typeFormat;
        private MemoryStream m_body;
        private DimeWriter m_writer;
        private bool m_last;

        internal DimeRecord(string id, string type, TypeFormatEnum typeFormat, byte[] data)
        {
            m_id = id;
            m_type = type;
            m_typeFormat = typeFormat;
            m_body = new MemoryStream(data, false);
        }

        internal DimeRecord(DimeWriter writer, string id, string type, TypeFormatEnum typeFormat, bool last)
        {
            m_writer = writer;
            m_id = id;
            m_type = type;
            m_typeFormat = typeFormat;
            m_last = last;
            m_body = new MemoryStream();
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

        /// <summary>
        /// The length of the record's data.
        /// </summary>
        public int ChunkSize
        {
            get { return (int) m_body.Length; }
        }

        public Stream BodyStream
        {
            get { return m_body; }
        }

        /// <summary>
        /// A record being written goes out to its writer's stream here, once.
        /// </summary>
        public void Close()
        {
            if (m_writer != null)
            {
                DimeWriter writer = m_writer;
                m_writer = null;
                writer.WriteRecord(m_id, m_type, m_typeFormat, m_body.ToArray(), m_last);
            }
        }
    }
}
