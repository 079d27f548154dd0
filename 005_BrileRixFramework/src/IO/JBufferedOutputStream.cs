/*
 * Collects small writes in an array and passes them to the wrapped JOutputStream in blocks. count
 * is the number of bytes held, and FlushBuffer sends them on and resets it to 0.
 */
using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Writes to another stream through a buffer, which Flush and Close empty.
/// </summary>
public class JBufferedOutputStream : JOutputStream
{
    private JOutputStream theOutput;
    private byte[] buffer;
    private int count;

    public JBufferedOutputStream(JOutputStream output) : this(output, 8192)
    {
    }

    public JBufferedOutputStream(JOutputStream output, int size)
    {
        if (size <= 0)
            throw new ArgumentException("Buffer size <= 0");
        theOutput = output;
        buffer = new byte[size];
    }

    private void FlushBuffer()
    {
        if (count > 0)
        {
            theOutput.Write(buffer, 0, count);
            count = 0;
        }
    }

    public override void Write(int b)
    {
        if (count >= buffer.Length)
            FlushBuffer();
        buffer[count++] = (byte) b;
    }

    public override void Write(byte[] b, int off, int len)
    {
        // The held bytes are sent first so that the output keeps the order in which the bytes were
        // written.
        if (len >= buffer.Length)
        {
            // A write as large as the buffer goes straight through.
            FlushBuffer();
            theOutput.Write(b, off, len);
            return;
        }
        // With a size of 8192 and 8000 bytes held, a 300-byte write sends the 8000 bytes first and
        // then buffers the 300.
        if (len > buffer.Length - count)
            FlushBuffer();
        Array.Copy(b, off, buffer, count, len);
        count += len;
    }

    public override void Flush()
    {
        FlushBuffer();
        theOutput.Flush();
    }

    public override void Close()
    {
        try
        {
            Flush();
        }
        finally
        {
            // This runs even when Flush throws, so the wrapped stream is closed either way.
            theOutput.Close();
        }
    }
}
}
