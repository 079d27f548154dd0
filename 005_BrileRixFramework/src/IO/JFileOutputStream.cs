/*
 * Opens a file for writing and hands the FileStream to the JOutputStream base through SetStream.
 * Without append, FileMode.Create makes a new file or truncates an existing one to zero length.
 * With append, FileMode.Append creates a missing file and puts writes at its end. Exceptions are
 * mapped as in JFileInputStream.
 */
using System;
using System.IO;
using System.Security;

namespace BrileRix.Framework.IO
{


public class JFileOutputStream : JOutputStream
{
    public JFileOutputStream(String name)
    {
        CreateStream(name, false);
    }

    public JFileOutputStream(String name, bool append)
    {
        CreateStream(name, append);
    }

    public JFileOutputStream(JFile file)
    {
        CreateStream(file.GetAbsolutePath(), false);
    }

    public JFileOutputStream(JFile file, bool append)
    {
        CreateStream(file.GetAbsolutePath(), append);
    }

    private FileStream fileStream;


    public virtual JFileDescriptor GetFD()
    {
        // The descriptor borrows this file stream, so Sync is only valid while the stream
        // remains open.
        return new JFileDescriptor(fileStream);
    }

    ~JFileOutputStream()
    {
        JFinalize();
    }

    protected virtual void JFinalize() { }


    private void CreateStream(String name, bool append)
    {	
        try
        {
            // With a null name nothing is opened: no stream is set and no exception is thrown.
            if (name != null)
            {
                FileMode mode;
                if (append) 
                {
                    mode = FileMode.Append;
                }
                else 
                {
                    mode = FileMode.Create;
                }

                fileStream = new FileStream(name, mode, FileAccess.Write, FileShare.ReadWrite);
                SetStream(fileStream);
            }
        }
        catch (DirectoryNotFoundException e)
        {
            // Java call it a file not found... Interesting
            throw new FileNotFoundException(e.Message, e.InnerException);
        }
        catch(UnauthorizedAccessException e)
        {
            throw new SecurityException(e.Message, e.InnerException);
        }
    }
}
}
