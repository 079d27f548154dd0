using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Holds a file stream or raw OS handle it does not own; it must stay open for as long as Sync may be
/// called.
/// </summary>
public class JFileDescriptor {

    private IntPtr handle;
    private FileStream stream;
    [DllImport("KERNEL32.dll", EntryPoint="FlushFileBuffers", SetLastError=true)]
    static extern bool FlushFileBuffers( IntPtr handle);
		
    public JFileDescriptor(IntPtr handle)
    {
        this.handle = handle;
    }

    public JFileDescriptor(FileStream stream)
    {
        this.stream = stream;
        this.handle = IntPtr.Zero;
    }

    public void Sync()
    {
        // With the stream at hand the runtime flushes it to disk, which works on every platform;
        // KERNEL32 exists only on Windows.
        if (stream != null)
        {
            stream.Flush(true);
            return;
        }
        // FlushFileBuffers pushes buffered data to the disk; on failure the Win32 error code is
        // turned into an IOException.
        if (!FlushFileBuffers(handle))
        {
            Exception e = new Win32Exception(Marshal.GetLastWin32Error());
            throw new IOException(e.Message, e);
        }
    }
}

}
