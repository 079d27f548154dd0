/*
 * Opens a named file for reading and hands the FileStream to the JInputStream base through
 * SetStream. FileShare.ReadWrite lets other handles keep reading and writing the file meanwhile. A
 * missing directory is rethrown as FileNotFoundException and denied access as SecurityException.
 * Other errors pass through unchanged.
 */
using System;
using System.IO;
using System.Security;

namespace BrileRix.Framework.IO
{
public class JFileInputStream : JInputStream
{
    // All we do is carry the name to the file down.
    public JFileInputStream(String name)
    {
        CreateStream(name);
    }

    public JFileInputStream(JFile file)
    {
        CreateStream(file.GetAbsolutePath());
    }

    ~JFileInputStream()
    {
        JFinalize();
    }

    protected virtual void JFinalize() { }

    private void CreateStream(String name)
    {
        try
        {
            fileStream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            SetStream(fileStream);
        }
        catch (DirectoryNotFoundException e)
        {
            // Java call it a file not found.
            throw new FileNotFoundException(e.Message, e.InnerException);
        }
        catch (UnauthorizedAccessException e)
        {
            throw new SecurityException(e.Message, e.InnerException);
        }
    }

    private FileStream fileStream;
}
}
