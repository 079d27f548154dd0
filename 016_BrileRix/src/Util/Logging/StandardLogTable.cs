using System;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Util.Logging
{
	/// <summary> A table in the log bundle.  An active or inactive table
	/// </summary>
	class StandardLogTable:StandardLogTableReader, RotatingLogTable
	{
		/// <summary>A thread safe holder for the active session object
		/// </summary>
		protected internal ActiveTableSession ActiveSession;
		
		/// <summary>Should this file be deleted ?
		/// </summary>
		protected internal bool MarkForDelete;
		
		/// <summary>The amount of time writes are buffered before flushing files. 0-2 seconds is a reasonable choice.
		/// <br>-1 Buffer until closed. Do not open to write unless guaranteed to close<br>
		/// 0 Sync files after each write<br>
		/// # Sync files after every # milliseconds
		/// </summary>
		protected internal long MaxSyncDelay;
		
		/// <summary>Time the last sync completed - based on System.currentTimeMillis() before the sync.
		/// </summary>
		protected internal long LastSyncMillis;
		
		/// <summary> Constructs a new StandardLogTable for read only access. The root name
		/// of the file is provided (not the full filename.)
		/// </summary>
		internal StandardLogTable(StandardLogBundleBase parent, System.String baseName):this(parent, baseName, false, - 1)
		{
		}
		
		/// <summary> Constructs a <code>StandardLogTable</code> object with the
		/// given parent bundle and root name of the table's file (without
		/// file extension). The maximum buffering time in ms is given.
		/// </summary>
		internal StandardLogTable(StandardLogBundleBase parent, System.String baseName, bool createFiles, long maxSyncDelay):base(parent, baseName)
		{
			
			// MaxSyncDelay is stored before CreateFiles runs, because SetActive passes it to the
			// new session.
			this.MarkForDelete = false;
			this.MaxSyncDelay = maxSyncDelay;
			
			if (createFiles)
			{
				this.CreateFiles();
			}
		}
		
		/// <summary>Create the files for this table.<br>NOTE: This method is called on construction only if the constructor parameter createFiles is called.
		/// This method is not called if the table already exists.
		/// </summary>
		private void  CreateFiles()
		{
			long now = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
			
			// The files are built in this order because the secondary index takes the data file
			// and the primary index takes the secondary index.
			Data = new StandardDataFile(true, BaseName, this);
			Secondary = new StandardSecondaryIndex(true, BaseName, this, Data);
			Primary = new StandardPrimaryIndex(now, true, BaseName, this, Secondary);
			StartTime = Primary.GetStartTime();
			// Starts the sync clock now, so the first background sync is not counted as overdue.
			LastSyncMillis = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
			
			SetActive();
		}
		
		/// <summary>Actually log.</summary>
		public virtual void  Log(LogEntryId id, int entryType, byte[] buffer, IJMap properties)
		{
			
			// Locked on the table as SetInactive is, so no write runs between the closing of the
			// files and the clearing of ActiveSession, and both take the table lock before the
			// session's (the first write takes the table lock again for the file headers).
			lock (this)
			{
				if (ActiveSession == null)
				{
					throw new System.InvalidOperationException("Table is not active");
				}
				
				ActiveSession.Log(id, entryType, buffer, properties);
			}
		}
		
		/// <summary> Not implemented.
		/// </summary>
		/// <param name="entry">The entry to remove
		/// </param>
		public virtual void  DeleteEntry(LogEntry entry)
		{
			// not implemented
			throw new System.SystemException("not implemented");
		}
		
		/// <summary> Not implemented.
		/// 
		/// </summary>
		public virtual void  DeleteAll()
		{
			// not implemented
			throw new System.SystemException("not implemented");
		}
		
		/// <summary>Flushes all table contents to underlying disk.
		/// </summary>
		virtual internal bool Sync()
		{
			try
			{
				// Files are flushed in the order they are written, data first, so a synced index
				// never points past synced data.
				Data.Sync();
				Secondary.Sync();
				Primary.Sync();
				// Updated only after all three flushes succeed, so a failed sync makes the
				// background thread treat the next sync as overdue.
				LastSyncMillis = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
			}
			catch (System.IO.IOException e)
			{
				Logger.Log(Level.FINE, "Exception syncing files for table "+BaseName, e);
				return false;
			}
			return true;
		}
		
		/// <summary>Marks the table for deletion. When there are no more sessions
		/// the table will delete itself.
		/// </summary>
		virtual internal void  DeleteFiles()
		{
			lock (this)
			{
				// Deletes at once only when no session is open; otherwise the delete runs from
				// EndSession once the count reaches zero.
				if (SessionCount == 0)
				{
					if (Primary != null)
					{
						Primary.Delete();
					}
					if (Secondary != null)
					{
						Secondary.Delete();
					}
					if (Data != null)
					{
						Data.Delete();
					}
				}
				else
				{
					MarkForDelete = true;
				}
			}
		}
		
		protected internal override void  EndSession()
		{
			lock (this)
			{
				// Both the decrement and the deferred delete happen under one lock, so no new
				// session can start between them.
				base.EndSession();
				if (SessionCount <= 0)
				{
					CheckDeferredCleanup();
				}
			}
		}
		private void  CheckDeferredCleanup()
		{
			if (MarkForDelete)
			{
				DeleteFiles();
				// Cleared after DeleteFiles runs; with SessionCount at zero, that call always
				// deletes and never sets the flag again.
				MarkForDelete = false;
			}
		}
		
		/// <summary>Tests if the table is active  for writing to.</summary>
		public override bool IsActive()
		{
			return !(ActiveSession == null);
		}
		
		/// <summary>Attempts to set the log table active. If it fails, i.e. another 
		/// session is active, an InvalidOperationException is thrown. 
		/// 
		/// </summary>
		/// <exception cref="System.InvalidOperationException"> Two or more active sessions are not allowed.
		/// </exception>
		protected internal virtual void  SetActive()
		{
			lock (this)
			{
				if (ActiveSession != null)
				{
					throw new System.InvalidOperationException("LogTable is already active.");
				}
				ActiveSession = new ActiveTableSession(this, MaxSyncDelay);
				// The active session becomes the read session too, and counts as one open session,
				// so DeleteFiles defers while the table is writable.
				Session = ActiveSession;
				SessionCount++;
			}
		}
		
		/// <summary>Marks this table as inactive. This method blocks until the
		/// table is flushed entirely on disk and the current session is over.
		/// </summary>
		
		protected internal virtual void SetInactive()
		{
			lock (this)
			{
				if (ActiveSession != null)
				{
					// Stops syncing and closes the writable files before the read-only session
					// reads the index.
					ActiveSession.SetInactive();
					
					// Prepare a read-only session
					Session = new TableSession(this);
					
					ActiveSession = null;
					// Releases the session count taken in SetActive; a delete asked for while the
					// table was active runs now if no reader holds it.
					SessionCount--;
					if (SessionCount <= 0)
					{
						CheckDeferredCleanup();
					}
				}
			}
		}
		
		protected internal override bool RefreshTable()
		{
			// Never refreshes from disk, because this table either wrote its own entries or was
			// built without reading them.
			return false;
		}
		
		
		/// <summary>Read only access to the table is achieved through the Session
		/// concept. In a session one has read only access into the
		/// underlying data.
		/// </summary>
		internal class ActiveTableSession:TableSession
		{
			private StandardLogTable _AP_this;
			
			protected internal long MaxSyncDelay;
			
			/// <summary> A non-NULL reference to a Thread iff maxSyncDelay is >0; 
			/// </summary>
			protected internal SyncSupport Syncer;
			
			/// <summary>If the maxSyncDelay is >0, this Thread is managed, otherwise null.
			/// </summary>
			protected internal System.Threading.Thread SyncThread;
			
			internal ActiveTableSession(StandardLogTable _AP_this): this(_AP_this, - 1)
			{
			}
			
			internal ActiveTableSession(StandardLogTable _AP_this, long maxSyncDelay):base(_AP_this)
			{
				this._AP_this = _AP_this;
				this.MaxSyncDelay = maxSyncDelay;
				
				// A delay of 0 syncs inside Log, and -1 waits for SetInactive, so only a positive
				// delay starts a thread.
				if (MaxSyncDelay > 0)
				{
					System.String name = "StandardLogTable Sync Thread (" + MaxSyncDelay + "ms)";
					StandardLogTable logTab =  _AP_this;
					Syncer = new SyncSupport(this, logTab, MaxSyncDelay);
					SyncThread = BrileRix.Framework.Lang.ThreadSupport.newRunnableThread(Syncer, name);
					Logger.Fine(">>>>>>>>>>>>>>>>>>>>> ActiveTableSession starting Syncer Thread ...");
					SyncThread.Start();
				}
			}

			internal override IJMap GetProperties()
			{
				lock (this)
				{
					if (_AP_this.Parent is StandardLogBundle)
					{
						return ((StandardLogBundle) _AP_this.Parent).GetFixedProperties();
					}
					else
					{
						return new JHashMap();
					}
				}
			}
			
			/// <summary> Writes data for a log entry.
			/// 
			/// </summary>
			/// <param name="id">The entry's id 
			/// </param>
			/// <param name="entryType">The entry's type. Must be below 32,768
			/// 
			/// </param>
			/// <param name="buffer">The entry's data
			/// <br>IMPORTANT: Do not change the contents of the buffer once
			/// written, because the for performance, the byte array is not copied.
			/// </param>
			internal virtual void  Log(LogEntryId id, int entryType, byte[] buffer, IJMap properties)
			{
				
				lock (this)
				{
					// Checked under the session lock, so a deactivated table rejects the write.
					if (_AP_this.ActiveSession == null)
					{
						throw new System.InvalidOperationException("Table is not active");
					}
					
					StandardLogEntryId slId = (StandardLogEntryId) id;
					// Write order matters: each step needs the position returned by the step
					// before it (data offset into the secondary index, secondary position into the
					// primary index).
					long dataFilePointer = _AP_this.Data.WriteEntry(id, entryType, properties, buffer);
					long secondaryIndex = _AP_this.Secondary.WriteEntry(slId, entryType, dataFilePointer, buffer.Length, properties);
					_AP_this.Primary.WriteEntry(slId, secondaryIndex, entryType);
					
					LastEntryTime = id.GetLogTime();
					// Advanced here without reading the index, which keeps GetNewestEntry and
					// AppendEndingEntries in step with writes.
					LastIndex++;
					
					if (MaxSyncDelay == 0)
					{
						_AP_this.Sync();
					}
				}
			}
			
			/// <summary> Deactivates this read-write session by shutting down the file
			/// 
			/// </summary>
			internal virtual void  SetInactive()
			{
				lock (this)
				{
					// shut down the sync thread
					if (Syncer != null)
					{
						Syncer.Stop();
						// The interrupt wakes the sleeping thread, and Run exits on
						// ThreadInterruptedException without waiting out the delay.
						SyncThread.Interrupt();
						Syncer = null;
						SyncThread = null;
						Logger.Fine(">>>>>>>>>>>>>>>>>>>>> ActiveTableSession stopped Syncer Thread ...");
					}
					
					// shut down the files
					if (_AP_this.Primary != null)
					{
						_AP_this.Primary.SetInactive();
					}
					if (_AP_this.Secondary != null)
					{
						_AP_this.Secondary.SetInactive();
					}
					if (_AP_this.Data != null)
					{
						_AP_this.Data.SetInactive();
					}
				}
			}
			
			internal override long GetLastEntryTime()
			{
				lock (this)
				{
					return LastEntryTime;
				}
			}
			
			protected internal override void  InitLast()
			{
				// A new writable table starts empty, so nothing is read from the index.
				LastIndex = 0;
				LastEntryTime = 0;
			}

			/// <summary> This inner class is a volatile thread that syncs the log table on a given
			/// interval to its underlying file.
			/// 
			/// </summary>
			internal class SyncSupport : BrileRix.Framework.Lang.IRunnable
			{
				private ActiveTableSession _AP_this;
				/// <summary>The log table to sync
				/// </summary>
				private StandardLogTable logTab;
				
				/// <summary>Sync the table with this interval in ms
				/// </summary>
				private long maxSyncDelay;
				
				/// <summary>Flag to shutdown this thread. This should be set by some external thread to
				/// true to shut this table down. Although methods are synchronized on the parent table,
				/// this flag is not since the flagging thread cannot be expected to obtain that lock.
				/// </summary>
				private volatile bool keepGoing;

				internal SyncSupport(ActiveTableSession _AP_this, StandardLogTable logTab, long maxSyncDelay)
				{
					InitBlock(_AP_this);
					
					this.logTab = logTab;
					this.maxSyncDelay = maxSyncDelay;
					// Set before the thread starts, so Run enters its loop.
					keepGoing = true;
				}
				private void  InitBlock(ActiveTableSession _AP_this)
				{
					this._AP_this = _AP_this;
				}
				
				/// <summary>Shuts down this sync thread.
				/// </summary>
				public virtual void Stop()
				{
					keepGoing = false;
				}
				
				/// <summary> This is where the work is done to sync the log table. The algorithm is this:
				/// <ul>
				/// <li>If keepGoing == false, quit.
				/// <li>Sleep for maxSyncDelay milliseconds.  
				/// If interrupted, quit.
				/// <li><code>overdue </code>= how much longer have we been inbetween syncs than the goal.
				/// Typically this time should be zero unless activity suddenly bursts.
				/// <li>If overdue &lt; 0, sleep for NEGATIVE overdue ms before checking again.
				/// <li>If overdue >= 0, the log table is synced.
				/// </ul>
				/// </summary>
				public virtual void  Run()
				{
					// SetInactive's interrupt can come anywhere in here, not only in the sleep (Mono raises
					// it at the next wait or poll of this thread), and ends the thread wherever it comes.
					try
					{
						Logger.Fine(">>>>>>>>>>>>>>>>>>>>> Syncer Thread running ...");
					
						long nextLongDelay = maxSyncDelay;
						while (keepGoing)
						{
							try
							{
								// The cast to Int32 limits the delay to about 24.8 days.
								System.Threading.Thread.Sleep((System.Int32) nextLongDelay);
							}
							catch (System.Threading.ThreadAbortException)
							{
								// ignore - do the work below
							}
							catch (System.Threading.ThreadInterruptedException)
							{
								// we can be stopped by closing/inactivating the log or table  
								break;
							}
							long now = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
						
							// For example, with a 1000 ms delay, a last sync 700 ms ago and a call to
							// Sync from Log, overdue is -300, so the thread sleeps 300 ms and checks
							// again.
							long overdue = (now - logTab.LastSyncMillis) - maxSyncDelay;
							// A sync that happened recently pushes the next check later instead of
							// syncing twice in a row.
							if (overdue < 0) 
							{
								// don't sync, but try again faster since there is a sync burst
								nextLongDelay = - (System.Int32) overdue;
							}
							else
							{
								if (Logger.IsLoggable(Level.FINE))
								{
									Logger.Fine("Syncer thread is syncing log table (sync overdue by " + overdue + " ms) ...");
								}
								// do the sync
							
								logTab.Sync();
								// reset it
								nextLongDelay = maxSyncDelay;
							}
						}
						Logger.Fine(">>>>>>>>>>>>>>>>>>>>> Syncer Thread stopping ...");
					}
					catch (System.Threading.ThreadInterruptedException)
					{
					}
				}
			}
		}
	}
}
