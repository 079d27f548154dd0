using System;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Reads primitive values in the big-endian binary form that IJDataOutput writes.
/// </summary>
public interface IJDataInput
{
    int ReadInt();
    long ReadLong();
    String ReadUTF();
}
}
