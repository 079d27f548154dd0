using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Java-style byte output stream. A subclass either hands a .NET stream to SetStream, which the
/// methods here write, or overrides Write(int).
/// </summary>
public class JOutputStream
{
    private Stream theStream;
    private Stream theAdapter;

    public JOutputStream()
    {
    }

    protected void SetStream(Stream stream)
    {
        theStream = stream;
    }

    /// <summary>
    /// The wrapped .NET stream, or, for a subclass that writes by itself, a write-only Stream
    /// view of this object.
    /// </summary>
    public virtual Stream NativeStream
    {
        get
        {
            if (theStream != null)
                return theStream;
            if (theAdapter == null)
                theAdapter = new JOutputStreamToStream(this);
            return theAdapter;
        }
    }

    /// <summary>
    /// Writes the low eight bits of b.
    /// </summary>
    public virtual void Write(int b)
    {
        if (theStream == null)
            throw new IOException("No stream to write to");
        theStream.WriteByte((byte) b);
    }

    public virtual void Write(byte[] b)
    {
        Write(b, 0, b.Length);
    }

    public virtual void Write(byte[] b, int off, int len)
    {
        if (theStream != null)
        {
            theStream.Write(b, off, len);
            return;
        }
        for (int i = 0; i < len; i++)
            Write(b[off + i]);
    }

    public virtual void Flush()
    {
        if (theStream != null)
            theStream.Flush();
    }

    public virtual void Close()
    {
        if (theStream != null)
            theStream.Close();
    }
}
}
