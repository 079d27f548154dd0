/*
 * Adapts a JOutputStream to System.IO.Stream as a write-only, non-seekable stream. Write, Flush
 * and Close are passed straight to the wrapped stream, so closing the adapter closes it too. Read,
 * Seek, SetLength, Length and Position throw NotSupportedException.
 */
using System;
using System.IO;

namespace BrileRix.Framework.IO
{
public class JOutputStreamToStream : System.IO.Stream
{
   private JOutputStream m_theJStream;	

    public JOutputStreamToStream(JOutputStream theJStream)
    {
        m_theJStream=theJStream;
    }
    public override bool CanRead
    {
        get { return false; }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return true; }
    }

    public override long Length
    {
        get { throw new NotSupportedException("Length not supported"); }
    }

    public override long Position
    {
        get { throw new NotSupportedException("Position not supported"); }
        set { throw new NotSupportedException("Position not supported"); }
    }

    public override void Close()
    {
        m_theJStream.Close();
    }

    public override void Flush()
    {
        m_theJStream.Flush();
    }

    public override int Read(byte[] buf, int offset, int count)
    {
        throw new System.NotSupportedException("Read not supported");
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new System.NotSupportedException("Seek not supported");
    }

    public override void SetLength(long value)
    {
        throw new System.NotSupportedException("SetValue not supported");
    }		

    public override void Write(byte[] buffer, int offset, int count)
    {
        m_theJStream.Write(buffer, offset, count);
    }
}
}
