using System;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Chooses the files that JFile.ListFiles returns.
/// </summary>
public interface JFileFilter
{
    bool Accept(JFile pathname);
}
}
