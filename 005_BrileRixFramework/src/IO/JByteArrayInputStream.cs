using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Reads the bytes of an array, which is shared, not copied. Mark and Reset are supported, and
/// Close has no effect.
/// </summary>
public class JByteArrayInputStream : JInputStream
{
    private MemoryStream theMemoryStream;
    private long markPosition;

    public JByteArrayInputStream(byte[] buf) : this(buf, 0, buf.Length)
    {
    }

    /// <summary>
    /// Reads at most length bytes from offset; a length past the end of buf is cut to it.
    /// </summary>
    public JByteArrayInputStream(byte[] buf, int offset, int length)
    {
        theMemoryStream = new MemoryStream(buf, offset, Math.Min(length, buf.Length - offset), false);
        markPosition = 0;
        SetStream(theMemoryStream);
    }

    public override void Mark(int readlimit)
    {
        markPosition = theMemoryStream.Position;
    }

    public override void Reset()
    {
        theMemoryStream.Position = markPosition;
    }

    public override bool MarkSupported()
    {
        return true;
    }

    public override void Close()
    {
    }
}
}
