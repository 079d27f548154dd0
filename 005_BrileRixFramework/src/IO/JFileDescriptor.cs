using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Holds a raw OS handle it does not own; the handle must stay open for as long as Sync may be
/// called.
/// </summary>
public class JFileDescriptor {

    private IntPtr handle;
    [DllImport("KERNEL32.dll", EntryPoint="FlushFileBuffers", SetLastError=true)]
    static extern bool FlushFileBuffers( IntPtr handle);
		
    public JFileDescriptor(IntPtr handle)
    {
        this.handle = handle;
    }

    public void Sync()
    {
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
