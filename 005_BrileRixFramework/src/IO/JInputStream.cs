using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Java-style byte input stream. A subclass either hands a .NET stream to SetStream, which the
/// methods here read, or overrides Read. Read returns -1 at the end of the stream.
/// </summary>
public class JInputStream
{
    private Stream theStream;
    private Stream theAdapter;

    public JInputStream()
    {
    }

    protected void SetStream(Stream stream)
    {
        theStream = stream;
    }

    /// <summary>
    /// The wrapped .NET stream, or, for a subclass that reads by itself, a read-only Stream view
    /// of this object.
    /// </summary>
    public virtual Stream NativeStream
    {
        get
        {
            if (theStream != null)
                return theStream;
            if (theAdapter == null)
                theAdapter = new JInputStreamToStream(this);
            return theAdapter;
        }
    }

    public virtual int Read()
    {
        if (theStream == null)
            throw new IOException("No stream to read from");
        return theStream.ReadByte();
    }

    public virtual int Read(byte[] b)
    {
        return Read(b, 0, b.Length);
    }

    /// <summary>
    /// Reads up to len bytes; returns the count read, 0 when len is 0, or -1 at end of stream.
    /// A subclass that only overrides Read() is read one byte at a time.
    /// </summary>
    public virtual int Read(byte[] b, int off, int len)
    {
        if (len == 0)
            return 0;
        if (theStream != null)
        {
            int n = theStream.Read(b, off, len);
            return n == 0 ? -1 : n;
        }
        int count = 0;
        while (count < len)
        {
            int c = Read();
            if (c < 0)
                break;
            b[off + count++] = (byte) c;
        }
        return count == 0 ? -1 : count;
    }

    public virtual long Skip(long n)
    {
        if (n <= 0)
            return 0;
        if (theStream != null && theStream.CanSeek)
        {
            long skipped = Math.Min(n, Math.Max(0, theStream.Length - theStream.Position));
            theStream.Position += skipped;
            return skipped;
        }
        byte[] junk = new byte[(int) Math.Min(n, 4096)];
        long total = 0;
        while (total < n)
        {
            int r = Read(junk, 0, (int) Math.Min(junk.Length, n - total));
            if (r < 0)
                break;
            total += r;
        }
        return total;
    }

    /// <summary>
    /// The bytes left in a seekable stream; 0 when that cannot be known.
    /// </summary>
    public virtual int Available()
    {
        if (theStream != null && theStream.CanSeek)
            return (int) Math.Min(int.MaxValue, Math.Max(0, theStream.Length - theStream.Position));
        return 0;
    }

    public virtual void Close()
    {
        if (theStream != null)
            theStream.Close();
    }

    public virtual void Mark(int readlimit)
    {
    }

    public virtual void Reset()
    {
        throw new IOException("mark/reset not supported");
    }

    public virtual bool MarkSupported()
    {
        return false;
    }
}
}
