using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// An output stream that passes everything written to it on to another stream.
/// </summary>
public class JFilterOutputStream : JOutputStream
{
    public JFilterOutputStream(Stream stream)
    {
        SetStream(stream);
    }
}
}
