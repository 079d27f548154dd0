using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Writes big-endian primitive values to another stream, in the form JDataInputStream reads.
/// </summary>
public class JDataOutputStream : JOutputStream, IJDataOutput
{
    private JOutputStream theOutput;

    public JDataOutputStream(JOutputStream output)
    {
        theOutput = output;
    }

    public override void Write(int b)
    {
        theOutput.Write(b);
    }

    public override void Write(byte[] b, int off, int len)
    {
        theOutput.Write(b, off, len);
    }

    public override void Flush()
    {
        theOutput.Flush();
    }

    public override void Close()
    {
        Flush();
        theOutput.Close();
    }

    public virtual void WriteInt(int v)
    {
        theOutput.Write(new byte[] { (byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v }, 0, 4);
    }

    public virtual void WriteLong(long v)
    {
        WriteInt((int) (v >> 32));
        WriteInt((int) v);
    }

    /// <summary>
    /// Writes a two-byte length and then the text in modified UTF-8: the character 0 and each
    /// half of a surrogate pair are written as their own two- or three-byte sequences.
    /// </summary>
    public virtual void WriteUTF(String str)
    {
        int length = 0;
        foreach (char c in str)
            length += (c >= 0x01 && c <= 0x7F) ? 1 : (c <= 0x7FF ? 2 : 3);
        if (length > 0xFFFF)
            throw new IOException("Encoded string too long: " + length + " bytes");

        byte[] bytes = new byte[length + 2];
        int pos = 0;
        bytes[pos++] = (byte) (length >> 8);
        bytes[pos++] = (byte) length;
        foreach (char c in str)
        {
            if (c >= 0x01 && c <= 0x7F)
            {
                bytes[pos++] = (byte) c;
            }
            else if (c <= 0x7FF)
            {
                bytes[pos++] = (byte) (0xC0 | (c >> 6));
                bytes[pos++] = (byte) (0x80 | (c & 0x3F));
            }
            else
            {
                bytes[pos++] = (byte) (0xE0 | (c >> 12));
                bytes[pos++] = (byte) (0x80 | ((c >> 6) & 0x3F));
                bytes[pos++] = (byte) (0x80 | (c & 0x3F));
            }
        }
        theOutput.Write(bytes, 0, bytes.Length);
    }
}
}
