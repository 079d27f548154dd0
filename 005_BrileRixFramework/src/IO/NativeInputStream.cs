using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// A JInputStream that reads a .NET stream.
/// </summary>
public class NativeInputStream : JInputStream
{
    public NativeInputStream(Stream stream)
    {
        SetStream(stream);
    }
}
}
