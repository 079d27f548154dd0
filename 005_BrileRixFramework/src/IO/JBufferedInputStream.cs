/*
 * Wraps a JInputStream so that small reads are served from an array refilled in whole blocks.
 * Read() and Read(b, off, len) share that array through position, the next byte to hand out, and
 * count, the number of valid bytes. Fill refills the array from the wrapped stream once position
 * reaches count.
 */
using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Reads another stream through a buffer.
/// </summary>
public class JBufferedInputStream : JInputStream
{
    private JInputStream theInput;
    private byte[] buffer;
    /// <summary>
    /// position &lt;= count &lt;= buffer.Length holds throughout, and the bytes between position
    /// and count have been taken from theInput but not yet returned.
    /// </summary>
    private int position;
    private int count;

    public JBufferedInputStream(JInputStream input) : this(input, 8192)
    {
    }

    public JBufferedInputStream(JInputStream input, int size)
    {
        if (size <= 0)
            throw new ArgumentException("Buffer size <= 0");
        theInput = input;
        buffer = new byte[size];
    }

    private bool Fill()
    {
        int n = theInput.Read(buffer, 0, buffer.Length);
        position = 0;
        count = n < 0 ? 0 : n;
        return n > 0;
    }

    public override int Read()
    {
        if (position >= count && !Fill())
            return -1;
        return buffer[position++];
    }

    /// <summary>
    /// Reads until len bytes are read, the stream ends, or the wrapped stream has no more bytes
    /// available without blocking.
    /// </summary>
    public override int Read(byte[] b, int off, int len)
    {
        if (len == 0)
            return 0;
        int total = 0;
        while (true)
        {
            if (position >= count)
            {
                // A large request bypasses the buffer when nothing is buffered.
                int n;
                // With an 8192-byte buffer and nothing buffered, a request for 10000 bytes reads
                // into b directly, while a request for 100 fills the buffer and copies 100 bytes
                // out.
                if (len - total >= buffer.Length)
                {
                    n = theInput.Read(b, off + total, len - total);
                    if (n < 0)
                        return total == 0 ? -1 : total;
                    total += n;
                }
                else
                {
                    if (!Fill())
                        return total == 0 ? -1 : total;
                }
            }
            int copy = Math.Min(count - position, len - total);
            Array.Copy(buffer, position, b, off + total, copy);
            position += copy;
            total += copy;
            // Returning once Available reports nothing keeps a further pass from waiting on the
            // wrapped stream; if that stream always reports 0, the call ends after one pass.
            if (total >= len || theInput.Available() <= 0)
                return total;
        }
    }

    public override int Available()
    {
        return (count - position) + theInput.Available();
    }

    public override void Close()
    {
        theInput.Close();
    }
}
}
