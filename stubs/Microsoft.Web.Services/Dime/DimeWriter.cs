// Stand-in for WSE's Microsoft.Web.Services.Dime.DimeWriter (WSE is served by no registry).
// Writes DIME records (draft-nielsen-dime-02): a 12-byte header (version 1, MB/ME/CF flags,
// TYPE_T, OPTIONS/ID/TYPE lengths, DATA length, all big-endian), then the id, type and data,
// each padded to a multiple of 4 bytes. Records are not chunked.
using System;
using System.IO;
using System.Text;

namespace Microsoft.Web.Services.Dime
{
    public class DimeWriter
    {
        private Stream m_stream;
        private bool m_first = true;
        private bool m_ended;

        public DimeWriter(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// Starts a record that is not the last one of the message; contentLength is
        /// not needed, the body is measured when the record is closed.
        /// </summary>
        public DimeRecord NewRecord(string id, string type, TypeFormatEnum typeFormat, int contentLength)
        {
            return new DimeRecord(this, id, type, typeFormat, false);
        }

        /// <summary>
        /// Starts the record that ends the message.
        /// </summary>
        public DimeRecord LastRecord(string id, string type, TypeFormatEnum typeFormat, int contentLength)
        {
            return new DimeRecord(this, id, type, typeFormat, true);
        }

        internal void WriteRecord(string id, string type, TypeFormatEnum typeFormat, byte[] data, bool last)
        {
            if (m_ended)
                throw new InvalidOperationException("The DIME message has already ended");
            byte[] idBytes = Encoding.ASCII.GetBytes(id == null ? "" : id);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type == null ? "" : type);
            byte[] header = new byte[12];
            header[0] = (byte) (0x08 | (m_first ? 0x04 : 0) | (last ? 0x02 : 0));
            header[1] = (byte) ((int) typeFormat << 4);
            PutShort(header, 4, idBytes.Length);
            PutShort(header, 6, typeBytes.Length);
            header[8] = (byte) (data.Length >> 24);
            header[9] = (byte) (data.Length >> 16);
            header[10] = (byte) (data.Length >> 8);
            header[11] = (byte) data.Length;
            m_stream.Write(header, 0, header.Length);
            WritePadded(idBytes);
            WritePadded(typeBytes);
            WritePadded(data);
            m_first = false;
            m_ended = last;
        }

        public void Close()
        {
            m_stream.Flush();
        }

        private static void PutShort(byte[] buffer, int offset, int value)
        {
            if (value > 0xFFFF)
                throw new ArgumentException("DIME id or type longer than 65535 bytes");
            buffer[offset] = (byte) (value >> 8);
            buffer[offset + 1] = (byte) value;
        }

        private void WritePadded(byte[] bytes)
        {
            m_stream.Write(bytes, 0, bytes.Length);
            int pad = (4 - bytes.Length % 4) % 4;
            m_stream.Write(new byte[pad], 0, pad);
        }
    }
}
