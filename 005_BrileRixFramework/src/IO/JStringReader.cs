using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Reads the characters of a string.
/// </summary>
public class JStringReader : JReader
{
    public JStringReader(String s)
    {
        SetReader(new StringReader(s));
    }
}
}
