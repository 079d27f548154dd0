/*
 * Reads big-endian ints, longs and length-prefixed modified UTF-8 strings from a wrapped
 * JInputStream, and passes plain byte reads, Available and Close straight on to it. ReadInt and
 * ReadUTF take their bytes through ReadFully, which loops until the whole count has arrived, and
 * ReadLong joins two ReadInt results.
 */
using System;
using System.IO;
using System.Text;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Reads big-endian primitive values from another stream. Nothing is read ahead, so the wrapped
/// stream may be repositioned between reads.
/// </summary>
public class JDataInputStream : JInputStream, IJDataInput
{
    private JInputStream theInput;

    public JDataInputStream(JInputStream input)
    {
        theInput = input;
    }

    public override int Read()
    {
        return theInput.Read();
    }

    public override int Read(byte[] b, int off, int len)
    {
        return theInput.Read(b, off, len);
    }

    public override int Available()
    {
        return theInput.Available();
    }

    public override void Close()
    {
        theInput.Close();
    }

    public virtual void ReadFully(byte[] b)
    {
        ReadFully(b, 0, b.Length);
    }

    /// <summary>
    /// Reads exactly len bytes; EndOfStreamException if the stream ends first.
    /// </summary>
    public virtual void ReadFully(byte[] b, int off, int len)
    {
        int count = 0;
        while (count < len)
        {
            // JInputStream.Read returns -1 at the end rather than 0, so a short read just loops
            // for the rest; when len is 0 the loop does not run at all.
            int n = theInput.Read(b, off + count, len - count);
            if (n < 0)
                throw new EndOfStreamException();
            count += n;
        }
    }

    public virtual int ReadInt()
    {
        byte[] b = new byte[4];
        ReadFully(b, 0, 4);
        return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
    }

    public virtual long ReadLong()
    {
        // The cast to uint stops a negative half from sign-extending: a low word of -1 becomes
        // 0xFFFFFFFF, where a plain cast would set all 64 bits and wipe out the high word in the
        // OR.
        long high = (uint) ReadInt();
        long low = (uint) ReadInt();
        return (high << 32) | low;
    }

    /// <summary>
    /// Reads a two-byte length and then that many bytes of modified UTF-8, as WriteUTF of
    /// JDataOutputStream writes them.
    /// </summary>
    public virtual String ReadUTF()
    {
        byte[] lengthBytes = new byte[2];
        ReadFully(lengthBytes, 0, 2);
        // Bytes are unsigned, so the length runs from 0 to 65535; 0x01 0x02 gives 258.
        int length = (lengthBytes[0] << 8) | lengthBytes[1];
        byte[] bytes = new byte[length];
        ReadFully(bytes, 0, length);

        StringBuilder sb = new StringBuilder(length);
        int i = 0;
        while (i < length)
        {
            int c = bytes[i];
            if (c < 0x80)
            {
                sb.Append((char) c);
                i++;
            }
            else if ((c & 0xE0) == 0xC0 && i + 1 < length && (bytes[i + 1] & 0xC0) == 0x80)
            {
                // Keeps five bits of the lead byte and six of the next: C3 A9 gives (0x03 << 6) |
                // 0x29 = 0xE9.
                sb.Append((char) (((c & 0x1F) << 6) | (bytes[i + 1] & 0x3F)));
                i += 2;
            }
            else if ((c & 0xF0) == 0xE0 && i + 2 < length
                     && (bytes[i + 1] & 0xC0) == 0x80 && (bytes[i + 2] & 0xC0) == 0x80)
            {
                // Keeps 4 + 6 + 6 bits, so each half of a surrogate pair is decoded as its own
                // char.
                sb.Append((char) (((c & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F)));
                i += 3;
            }
            else
            {
                // Reached for any other lead byte, a wrong continuation byte, or a sequence cut
                // off by the length.
                throw new IOException("Malformed UTF-8 input around byte " + i);
            }
        }
        return sb.ToString();
    }
}
}
