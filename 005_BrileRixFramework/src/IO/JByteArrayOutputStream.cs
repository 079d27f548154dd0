/*
 * Collects written bytes in memory: Buffer grows through EnsureCapacity, and Count marks how many
 * of its bytes are valid. The write methods and ToByteArray lock on the instance, so a copy never
 * sees a half-done write; Size and ToString read without the lock.
 */
using System;
using System.IO;
using System.Text;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Collects the bytes written to it in an array that grows as needed. Buffer holds them and
/// Count says how many are valid.
/// </summary>
public class JByteArrayOutputStream : JOutputStream
{
    protected byte[] Buffer;
    protected int Count;

    public JByteArrayOutputStream() : this(32)
    {
    }

    public JByteArrayOutputStream(int size)
    {
        if (size < 0)
            throw new ArgumentException("Negative initial size: " + size);
        Buffer = new byte[size];
        Count = 0;
    }

    private void EnsureCapacity(int minCapacity)
    {
        if (minCapacity > Buffer.Length)
        {
            // Capacity at least doubles. A 32-byte array that needs 33 bytes becomes 64, while a
            // 100-byte write to an empty 32-byte array grows it straight to 100.
            byte[] newBuffer = new byte[Math.Max(Buffer.Length * 2, minCapacity)];
            Array.Copy(Buffer, 0, newBuffer, 0, Count);
            Buffer = newBuffer;
        }
    }

    public override void Write(int b)
    {
        lock (this)
        {
            EnsureCapacity(Count + 1);
            Buffer[Count++] = (byte) b;
        }
    }

    public override void Write(byte[] b, int off, int len)
    {
        lock (this)
        {
            if (off < 0 || len < 0 || off + len > b.Length)
                throw new IndexOutOfRangeException();
            EnsureCapacity(Count + len);
            Array.Copy(b, off, Buffer, Count, len);
            Count += len;
        }
    }

    public virtual byte[] ToByteArray()
    {
        lock (this)
        {
            // Only the first Count bytes are copied, so unused capacity is left out and later
            // writes do not change the returned array.
            byte[] copy = new byte[Count];
            Array.Copy(Buffer, 0, copy, 0, Count);
            return copy;
        }
    }

    public virtual int Size()
    {
        return Count;
    }

    /// <summary>
    /// The bytes decoded with the platform's default encoding.
    /// </summary>
    public override String ToString()
    {
        return Encoding.Default.GetString(Buffer, 0, Count);
    }

    public override void Flush()
    {
    }

    public override void Close()
    {
    }
}
}
