using System;
using System.IO;
using System.Text;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Collects the text written to it in a StringBuilder.
/// </summary>
public class JStringWriter : JWriter
{
    private StringWriter theStringWriter;

    public JStringWriter()
    {
        theStringWriter = new StringWriter();
        SetWriter(theStringWriter);
    }

    /// <summary>
    /// The live buffer: changes to it change what this writer holds.
    /// </summary>
    public virtual StringBuilder GetBuffer()
    {
        return theStringWriter.GetStringBuilder();
    }

    public override String ToString()
    {
        return theStringWriter.ToString();
    }

    /// <summary>
    /// Closing has no effect; the text stays readable and writable.
    /// </summary>
    public override void Close()
    {
    }
}
}
