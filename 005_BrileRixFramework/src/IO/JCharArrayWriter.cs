using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Collects the characters written to it in memory.
/// </summary>
public class JCharArrayWriter : JWriter
{
    private StringWriter theStringWriter;

    public JCharArrayWriter()
    {
        theStringWriter = new StringWriter();
        SetWriter(theStringWriter);
    }

    public virtual char[] ToCharArray()
    {
        return theStringWriter.ToString().ToCharArray();
    }

    public override String ToString()
    {
        return theStringWriter.ToString();
    }

    /// <summary>
    /// Closing has no effect; the characters stay readable and writable.
    /// </summary>
    public override void Close()
    {
    }
}
}
