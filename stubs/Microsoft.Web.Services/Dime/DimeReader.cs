// Stand-in for WSE's Microsoft.Web.Services.Dime.DimeReader (WSE is served by no registry).
// Reads the records of a DIME message (draft-nielsen-dime-02, see DimeWriter); chunked
// records (CF flag) are joined into one record.
using System;
using System.IO;
using System.Text;

namespace Microsoft.Web.Services.Dime
{
    public class DimeReader
    {
        private Stream m_stream;
        private bool m_ended;

        public DimeReader(Stream stream)
        {
            m_stream = stream;
        }

        /// <summary>
        /// Returns the next record, or null after the record that ends the message or at
        /// the end of the stream.
        /// </summary>
        public DimeRecord ReadRecord()
        {
            if (m_ended)
                return null;
            byte[] header = new byte[12];
            int n = ReadFully(header, true);
            if (n == 0)
            {
                m_ended = true;
                return null;
            }
            if ((header[0] >> 3) != 1)
                throw new IOException("Not a DIME version 1 record");
            ReadPadded(GetShort(header, 2));
            string id = Encoding.ASCII.GetString(ReadPadded(GetShort(header, 4)));
            string type = Encoding.ASCII.GetString(ReadPadded(GetShort(header, 6)));
            TypeFormatEnum typeFormat = (TypeFormatEnum) (header[1] >> 4);
            MemoryStream data = new MemoryStream();
            while (true)
            {
                int length = (header[8] << 24) | (header[9] << 16) | (header[10] << 8) | header[11];
                byte[] chunk = ReadPadded(length);
                data.Write(chunk, 0, chunk.Length);
                if ((header[0] & 0x01) == 0)
                    break;
                ReadFully(header, false);
                ReadPadded(GetShort(header, 2));
                ReadPadded(GetShort(header, 4));
                ReadPadded(GetShort(header, 6));
            }
            m_ended = (header[0] & 0x02) != 0;
            return new DimeRecord(id, type, typeFormat, data.ToArray());
        }

        public void Close()
        {
            m_stream.Close();
        }

        private static int GetShort(byte[] buffer, int offset)
        {
            return (buffer[offset] << 8) | buffer[offset + 1];
        }

        private byte[] ReadPadded(int length)
        {
            byte[] bytes = new byte[length];
            ReadFully(bytes, false);
            int pad = (4 - length % 4) % 4;
            if (pad > 0)
                ReadFully(new byte[pad], false);
            return bytes;
        }

        /// <summary>
        /// Fills the buffer; at a clean end of stream returns 0 when that is allowed.
        /// </summary>
        private int ReadFully(byte[] buffer, bool endAllowed)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = m_stream.Read(buffer, total, buffer.Length - total);
                if (n <= 0)
                {
                    if (total == 0 && endAllowed)
                        return 0;
                    throw new EndOfStreamException("Truncated DIME record");
                }
                total += n;
            }
            return total;
        }
    }
}
