using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Reads text line by line from another reader, sharing that reader's buffered TextReader.
/// </summary>
public class JBufferedReader : JReader
{
    public JBufferedReader(JReader reader)
    {
        SetReader(reader.NativeReader);
    }

    /// <summary>
    /// True while more text can be read, false at the end of it.
    /// </summary>
    public virtual bool Ready()
    {
        return theReader.Peek() >= 0;
    }

    /// <summary>
    /// Reads a line ended by "\n", "\r" or "\r\n", without the ending; null at end of text.
    /// </summary>
    public virtual String ReadLine()
    {
        return theReader.ReadLine();
    }
}
}
