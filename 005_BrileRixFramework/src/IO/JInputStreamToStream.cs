/*
 * Adapts a JInputStream to System.IO.Stream as a forward-only, read-only stream that .NET readers
 * can consume. Read and Close go to the wrapped stream, so closing the adapter closes it too.
 * Flush does nothing. Length, Position, Seek, SetLength and Write all throw NotSupportedException.
 */
using System;
using System.IO;

namespace BrileRix.Framework.IO
{

public class JInputStreamToStream : System.IO.Stream
{
   private JInputStream m_theJStream;	

    public JInputStreamToStream(JInputStream theJStream)
    {
        m_theJStream=theJStream;
    }

    public override bool CanRead
    {
        get { return true; }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return false; }
    }

    public override long Length
    {
        get { throw new System.NotSupportedException("Length not supported"); }
    }

    public override long Position
    {
        get { throw new System.NotSupportedException("Position not supported"); }
        set { throw new NotSupportedException("Position not supported"); }
    }

    public override void Close()
    {
        m_theJStream.Close();
    }

    public override void Flush()
    {
    }

    public override int Read(byte[] buf, int offset, int count)
    {
        int ret = m_theJStream.Read(buf, offset, count);
        // A negative count from JInputStream.Read becomes 0, which Stream callers take as end of
        // stream.
        if (ret < 0)
            return 0;
				
        return ret;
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
        throw new System.NotSupportedException("Write not supported");
    }
}
}
