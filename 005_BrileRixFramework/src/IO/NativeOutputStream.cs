using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// A JOutputStream that writes a .NET stream.
/// </summary>
public class NativeOutputStream : JOutputStream
{
    public NativeOutputStream(Stream stream)
    {
        SetStream(stream);
    }
}
}
