using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Java-style character reader over a .NET TextReader that a subclass hands to SetReader.
/// Read returns -1 at the end of the text.
/// </summary>
public class JReader
{
    internal TextReader theReader;

    public JReader()
    {
    }

    protected void SetReader(TextReader reader)
    {
        theReader = reader;
    }

    public virtual TextReader NativeReader
    {
        get { return theReader; }
    }

    public virtual int Read()
    {
        return theReader.Read();
    }

    public virtual int Read(char[] cbuf)
    {
        return Read(cbuf, 0, cbuf.Length);
    }

    public virtual int Read(char[] cbuf, int off, int len)
    {
        if (len == 0)
            return 0;
        int n = theReader.Read(cbuf, off, len);
        return n == 0 ? -1 : n;
    }

    public virtual void Close()
    {
        theReader.Close();
    }
}
}
