using System;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Chooses the names that JFile.List and JFile.ListFiles return.
/// </summary>
public interface JFilenameFilter
{
    bool Accept(JFile dir, String name);
}
}
