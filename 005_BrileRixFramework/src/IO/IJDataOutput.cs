using System;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Writes primitive values in a big-endian binary form that IJDataInput reads back.
/// </summary>
public interface IJDataOutput
{
    void WriteInt(int v);
    void WriteLong(long v);
    void WriteUTF(String str);
}
}
