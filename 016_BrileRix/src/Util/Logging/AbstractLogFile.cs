/*
 * Manages one log file on disk in a directory taken from its parent reader. Nested Open/Close
 * pairs share a single buffered stream through a reference count. Open creates the stream on first
 * use, read-write when active and read-only otherwise, and Close releases it when the count
 * reaches zero or when forced. Deletion waits until the file is closed. Deletes the file system
 * refuses go on a static list shared by all instances, which is retried on construction, Sync and
 * Delete.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Util.Logging
{
	
internal abstract class AbstractLogFile
{
	/// <summary>
	/// Number of Open calls not yet matched by Close; for example, two Opens and then one Close
	/// keep the stream open.
	/// </summary>
	internal int OpenCount = 0;
    // Declarations 
    protected internal bool IsActive = false;
    protected internal String  SimpleName = null;
    protected internal BrileRix.Framework.IO.JFile File = null;
    protected internal String FullName;
    protected internal StandardLogTableReader Parent;
    protected internal BufferedLogFile Stream = null;
    private bool MarkForDelete = false;
    protected internal bool WroteHeader;
    /// <summary>
    /// When set, Open passes this file's current stream to the new BufferedLogFile, or null if the
    /// master has no open stream.
    /// </summary>
    private AbstractLogFile Master = null;

    private static readonly Logger Logger = Logger.GetLogger("com.brilerix.util.logging.AbstractLogFile");
    /// <summary>
    /// Holds files whose delete failed. It is shared across all instances and guarded by locking
    /// the list itself.
    /// </summary>
    private static IJList DeferredDeleteList = new BrileRix.Framework.Util.JLinkedList();

    internal AbstractLogFile(bool isActive, String simpleName,
        StandardLogTableReader parent): this(isActive, simpleName, parent, null)
    {
    }

    internal AbstractLogFile(bool isActive, String simpleName, StandardLogTableReader parent,
        AbstractLogFile master)
    {
		_AP_Init();
        IsActive = isActive;
        SimpleName = simpleName;
        Parent = parent;
        Master = master;
        File = new BrileRix.Framework.IO.JFile(parent.GetDirectoryName(), simpleName);
        FullName = File.GetPath();

        TryDeferredDeletes();
    }

    internal virtual void Open()
    {
        if (Stream == null)
        {
            BufferedLogFile translateStream = Master == null ? null : Master.Stream;
            Stream = new BufferedLogFile(FullName, IsActive ? "rw" : "r", translateStream);
        }
        OpenCount++;
    }

    internal virtual void Close(bool force)
    {
        // A forced close ignores the count; otherwise only the Close that brings the count to zero
        // or below closes the stream.
        if (force || --OpenCount <= 0)
        {
            if (Stream != null)
            {
                try
                {
					((BrileRix.Framework.IO.JOutputStream)Stream).Close();
                }
                catch (System.IO.IOException e)
                {
                    Logger.Log(Level.FINE, "Exception closing file " + 
                        BrileRix.Framework.Support.ToString(FullName), e);
                }
                Stream = null;
            }
            // Reset so that a forced close, or surplus Close calls, leave the count at zero rather
            // than negative.
            OpenCount = 0;
        }
        // A delete requested while the file was open is carried out here, once the last holder has
        // closed it.
        if (MarkForDelete == true && OpenCount == 0)
        {
            Delete();
        }
    }
    
    internal virtual void Flush()
    {
        // Inactive files are opened read-only, so there is nothing to flush.
        if (IsActive)
        {
			((BrileRix.Framework.IO.JOutputStream)Stream).Flush();
        }
    }
    
    internal virtual void Sync()
    {
        if (IsActive && Stream != null)
        {
            Stream.Sync();
        }
        // Each sync is also a chance to retry deletes that failed earlier.
        TryDeferredDeletes();
    }

    internal virtual void Close()
    {
        this.Close(false);
    }

    internal virtual bool Delete()
    {
        TryDeferredDeletes();
        MarkForDelete = true;
        // While the file is still open, report success now and let the final Close perform the
        // delete.
        if (OpenCount > 0)
        {
            if (Logger.IsLoggable(Level.FINEST))
            {
                Logger.Finest("marking file " + 
                    BrileRix.Framework.Support.ToString(FullName) + " for delete");
            }
            return true;
        }

        bool result = File.Delete();
        
        // A refused delete is queued for retry by a later TryDeferredDeletes.
        if (!result)
        {
            lock (DeferredDeleteList)
            {
                DeferredDeleteList.Add(this);
            }
        }
        return result;
    }

    internal virtual void SetInactive()
    {
        if (IsActive)
        {
            try
            {
                // A trailer is written only after a header, and a failure is logged at FINE so
                // that the file is still closed.
                if (WroteHeader)
                {
                    WriteTrailer();
                }
            }
            catch (Exception e)
            {
                Logger.Log(Level.FINE, "Exception writing trailer to file " +
                    BrileRix.Framework.Support.ToString(FullName), e);
            }
            finally
            {
                // Drops one reference rather than forcing a close, so other holders keep the
                // stream open.
                Close();
            }
            IsActive = false;
        }
    }

    protected internal virtual void WriteTrailer()
    {
    }

    private static void TryDeferredDeletes()
    {
        // An unlocked check for an empty list is the fast path; the deletes themselves run under
        // the lock.
        if(DeferredDeleteList.IsEmpty())
            return;

        lock (DeferredDeleteList)
        {
            IJIterator iter = DeferredDeleteList.Iterator();
            while(iter.HasNext())
            {
                AbstractLogFile file = (AbstractLogFile)iter.Next();
                bool success = file.File.Delete();
                if(success)
                {
                    // Only files that were deleted leave the list; failures stay for the next
                    // attempt.
                    iter.Remove();
                }
            }
        }
    }
	
	private void _AP_Init()
	{
		WroteHeader = false;
	}
} //end class AbstractLogFile
}
