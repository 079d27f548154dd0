using System;
using System.IO;
using System.Security;

namespace BrileRix.Framework.IO
{
/// <summary>
/// A file that is read and written at a movable file pointer. Mode "r" opens an existing file
/// to read; "rw", "rws" and "rwd" open or create it to read and write.
/// </summary>
public class JRandomAccessFile
{
    private FileStream fileStream;

    public JRandomAccessFile(String name, String mode)
    {
        FileMode fileMode;
        FileAccess access;
        if (mode == "r")
        {
            fileMode = FileMode.Open;
            access = FileAccess.Read;
        }
        else if (mode == "rw" || mode == "rws" || mode == "rwd")
        {
            fileMode = FileMode.OpenOrCreate;
            access = FileAccess.ReadWrite;
        }
        else
        {
            throw new ArgumentException("Illegal mode \"" + mode + "\": must be one of \"r\", \"rw\", \"rws\" or \"rwd\"");
        }

        try
        {
            // Other handles may read and write the same file while it is open. A buffer of one
            // byte leaves nothing held back, so each write reaches the file at once, as other
            // handles on it expect.
            fileStream = new FileStream(name, fileMode, access, FileShare.ReadWrite, 1);
        }
        catch (DirectoryNotFoundException e)
        {
            throw new FileNotFoundException(e.Message, e.InnerException);
        }
        catch (UnauthorizedAccessException e)
        {
            throw new SecurityException(e.Message, e.InnerException);
        }
    }

    public virtual JFileDescriptor GetFD()
    {
        return new JFileDescriptor(fileStream);
    }

    public virtual long GetFilePointer()
    {
        return fileStream.Position;
    }

    public virtual void Seek(long pos)
    {
        if (pos < 0)
            throw new IOException("Negative seek offset");
        fileStream.Position = pos;
    }

    public virtual long Length()
    {
        return fileStream.Length;
    }

    /// <summary>
    /// Reads exactly len bytes at the file pointer; EndOfStreamException if the file ends first.
    /// </summary>
    public virtual void ReadFully(byte[] b, int off, int len)
    {
        int count = 0;
        while (count < len)
        {
            int n = fileStream.Read(b, off + count, len - count);
            if (n == 0)
                throw new EndOfStreamException();
            count += n;
        }
    }

    public virtual void Write(byte[] b, int off, int len)
    {
        fileStream.Write(b, off, len);
    }

    public virtual void Close()
    {
        fileStream.Close();
    }
}
}
