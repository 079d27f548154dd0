using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Java-style character writer over a .NET TextWriter that a subclass hands to SetWriter.
/// </summary>
public class JWriter
{
    internal TextWriter theWriter;

    public JWriter()
    {
    }

    protected void SetWriter(TextWriter writer)
    {
        theWriter = writer;
    }

    /// <summary>
    /// Writes the character in the low 16 bits of c.
    /// </summary>
    public virtual void Write(int c)
    {
        theWriter.Write((char) c);
    }

    public virtual void Write(char[] cbuf)
    {
        Write(cbuf, 0, cbuf.Length);
    }

    public virtual void Write(char[] cbuf, int off, int len)
    {
        theWriter.Write(cbuf, off, len);
    }

    public virtual void Write(String str)
    {
        Write(str, 0, str.Length);
    }

    public virtual void Write(String str, int off, int len)
    {
        theWriter.Write(str.Substring(off, len));
    }

    public virtual void Flush()
    {
        theWriter.Flush();
    }

    public virtual void Close()
    {
        theWriter.Close();
    }
}
}
