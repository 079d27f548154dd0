using System;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Util.Logging
{
	/// <summary> A table in the log bundle being read-only.</summary>
	class StandardLogTableReader : LogTableReader, System.IComparable
	{
		/// <summary>
		/// Resolved through the parent bundle on each call, so every table in one bundle reports
		/// the same log name.
		/// </summary>
		virtual public System.String GetLogName()
		{
			return Parent.GetLogName();
		}
		
		virtual public long GetStartTime()
		{
			// Locked to match the locking used by other StartTime readers; StartTime is set once
			// the table's files are attached.
			lock (this)
			{
				return StartTime;
			}
		}
		
		virtual public long GetLastEntryTime()
		{
			lock (this)
			{
				// Refreshes before reading the cached time, so a table still growing on disk
				// reports its newest entry instead of the value cached when the session was built.
				RefreshTable();
				return Session.GetLastEntryTime();
			}
		}
		
		/// <summary>
		/// The return values of IsActive; a plain reader always reports INACTIVE.
		/// </summary>
		protected internal const bool ACTIVE = true;
		protected internal const bool INACTIVE = false;
		
		
		protected internal StandardLogBundleBase Parent;
		protected internal StandardPrimaryIndex Primary;
		protected internal StandardSecondaryIndex Secondary;
		protected internal StandardDataFile Data;
		protected internal long StartTime;
		protected internal System.String BaseName;
		protected internal System.String SimpleName;
		/// <summary>
		/// One logger shared by every table, under the name used by the writable subclass, so
		/// reader and writer messages land together.
		/// </summary>
		protected internal static readonly Logger Logger = Logger.GetLogger("com.brilerix.util.logging.StandardLogTable");
		
		/// <summary>
		/// Null until SetFilesForReading or the writable subclass assigns it; methods that use it
		/// must not be called before then.
		/// </summary>
		protected internal TableSession Session;
		
		/// <summary>Counter for number of concurrent active sessions.  IMPORTANT: every
		/// access to this field must be synchronized on the StandardLogTable itself. 
		/// </summary>
		protected internal int SessionCount;
		
		/// <summary> Constructs a <code>StandardLogTable</code> object with the
		/// given parent bundle and root name of the table's file (without
		/// file extension).
		/// </summary>
		internal StandardLogTableReader(StandardLogBundleBase parent, System.String baseName)
		{
			this.Parent = parent;
			this.BaseName = baseName;
			this.SimpleName = new JFile(baseName).GetName();
		}
		
		/// <summary>Return whether this is an active log table.</summary>
		virtual public bool IsActive()
		{
			// A plain reader never writes, so it is never active; the writable subclass overrides
			// this.
			return INACTIVE;
		}
		
		/// <summary>Get the directory where this table and its parent bundle are 
		/// stored. Returns the string {@link StandardLogBundleBase#getDirectoryName}.
		/// </summary>
		virtual public System.String GetDirectoryName()
		{
			return Parent.GetDirectoryName();
		}
		
		/// <summary>Get the property map for this table.</summary>
		virtual public IJMap GetProperties()
		{
			// Counts the caller as a reader for the whole call, so a pending delete in the
			// writable subclass waits until EndSession.
			BeginSession();
			try
			{
				return Session.GetProperties();
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Get the oldest entry in this table. Call GetLastEntry() on the 
		/// result to get the last entry to query before this time.
		/// </summary>
		/// <param name="types">If not null, only return entries of these types (from the 
		/// names in LogReader)
		/// </param>
		/// <returns> The oldest LogEntry
		/// </returns>
		virtual public LogEntry GetOldestEntry(int[] types)
		{
			lock (this)
			{
				// BeginSession runs inside the lock, and RefreshTable runs before the try, so a
				// refresh failure skips EndSession and SessionCount stays one too high.
				BeginSession();
				RefreshTable();
				try
				{
					return Primary.GetOldestLogEntry(types);
				}
				finally
				{
					EndSession();
				}
			}
		}
		
		/// <summary>Get the newest entry in this table. Call GetFirstEntry() on the 
		/// result to get the first entry to query after this time.
		/// </summary>
		/// <param name="types">If not null, only return entries of these types (from the 
		/// names in LogReader)
		/// </param>
		/// <returns> The newest LogEntry
		/// </returns>
		virtual public LogEntry GetNewestEntry(int[] types)
		{
			BeginSession();
			// The refresh happens outside the try, so if it throws, EndSession is never reached
			// and the session count stays raised.
			RefreshTable();
			try
			{
				return Session.GetNewestEntry(types);
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Get the log entries following a given entry. 
		/// </summary>
		/// <param name="start">The entry to search after
		/// </param>
		/// <param name="maxToGet">The maximum number of entries to return
		/// </param>
		/// <param name="types">If not null, only return entries of these types (from the 
		/// names in LogReader)
		/// </param>
		/// <returns> A list of (up to maxToGet) LogEntrys
		/// </returns>
		virtual public IJList GetFollowingEntries(LogEntry start, int maxToGet, int[] types)
		{
			// A fresh list on every call, so callers never share the result; it stays empty when
			// nothing follows start.
			IJList list = new JArrayList();
			BeginSession();
			RefreshTable();
			try
			{
				Session.AppendFollowingEntries(start, maxToGet, list, types);
				return list;
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Get the log entries preceding a given entry. 
		/// </summary>
		/// <param name="start">The entry to search before
		/// </param>
		/// <param name="maxToGet">The maximum number of entries to return
		/// </param>
		/// <param name="types">If not null, only return entries of these types (from the 
		/// names in LogReader)
		/// </param>
		/// <returns> A list of (up to maxToGet) LogEntrys
		/// </returns>
		virtual public IJList GetPrecedingEntries(LogEntry start, int maxToGet, int[] types)
		{
			IJList list = new JArrayList();
			BeginSession();
			RefreshTable();
			try
			{
				Session.AppendPrecedingEntries(start, maxToGet, list, types);
				return list;
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Get the actual content of a log entry.</summary>
		virtual public byte[] GetData(long offset, int length)
		{
			BeginSession();
			try
			{
				// No refresh is needed here because the offset and length come from an index entry
				// already read.
				return Data.GetData(offset, length);
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary> Append the initial entries to the list in order.
		/// 
		/// </summary>
		/// <param name="maxToGet">Max entries to retrieve. Use -1 for all.
		/// </param>
		/// <param name="list">List to append entries to.
		/// </param>
		/// <param name="types">If not null, only return entries of these types (from the 
		/// names in LogReader)
		/// </param>
		virtual protected internal void  AppendInitialEntries(int maxToGet, IJList list, int[] types)
		{
			BeginSession();
			RefreshTable();
			try
			{
				Session.AppendInitialEntries(maxToGet, list, types);
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Append the ending entries, in order, to the list.
		/// </summary>
		/// <param name="maxToGet">Max entries to retrieve. Use -1 for all.
		/// </param>
		/// <param name="list">List to append entries to.
		/// </param>
		/// <param name="types">If not null, only return entries of these types (from the 
		/// names in LogReader)
		/// </param>
		virtual protected internal void  AppendEndingEntries(int maxToGet, IJList list, int[] types)
		{
			BeginSession();
			RefreshTable();
			try
			{
				Session.AppendEndingEntries(maxToGet, list, types);
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>An exact search for a log entry. 
		/// 
		/// </summary>
		/// <param name="id">Exact id to find
		/// </param>
		/// <returns> The entry at that exact time, or null if none
		/// </returns>
		virtual protected internal LogEntry GetLogEntry(LogEntryId id)
		{
			BeginSession();
			RefreshTable();
			try
			{
				return Primary.GetLogEntry((StandardLogEntryId) id);
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>An inexact search for a log entry that searches forward from the id matching it.
		/// </summary>
		/// <param name="time">The time of the entry to search for
		/// </param>
		/// <param name="types">Log entry type to limit search to. Use UNSET_TYPE for all types
		/// </param>
		/// <returns> The entry at or after that time or null if none was found
		/// </returns>
		virtual protected internal LogEntry GetLogEntryNear(long time, int[] types)
		{
			BeginSession();
			RefreshTable();
			try
			{
				// Sequence 0 is used so the search starts at the lowest id for that time, and the
				// last argument selects the inexact search that returns the first entry of a wanted
				// type at or after it.
				return Primary.GetLogEntry(new StandardLogEntryId(time, 0), types, true);
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Get the last index of this index. The first index is zero. 
		/// This index is the count of entries +1, or the next one. 
		/// This index is a whole record past the last valid primary entry.
		/// </summary>
		/// <returns> The index of the first record beyond the last in this index
		/// </returns>
		virtual protected internal int GetEntryCount()
		{
			BeginSession();
			RefreshTable();
			try
			{
				return Primary.GetEntryCount();
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Get the date of the oldest entry in the primary index.
		/// This refreshes the index first.
		/// </summary>
		/// <returns> The oldest entry's time
		/// </returns>
		protected internal virtual long GetOldestEntryTime()
		{
			// No session is opened here, so a pending delete in the writable subclass does not
			// wait for this call.
			RefreshTable();
			return Primary.GetOldestEntryTime();
		}
		
		/// <summary>Get the date of the newest entry in the primary index.
		/// This refreshes the index first.
		/// </summary>
		/// <returns> The newest entry's time
		/// </returns>
		protected internal virtual long GetNewestEntryTime()
		{
			RefreshTable();
			return Primary.GetNewestEntryTime();
		}
		
		/// <summary>Get the total size of this table, in bytes.
		/// 
		/// </summary>
		virtual protected internal long GetTotalSize()
		{
			BeginSession();
			RefreshTable();
			try
			{
				return Data.GetSize();
			}
			finally
			{
				EndSession();
			}
		}
		
		/// <summary>Get this tables secondary index. This methods is non-public API.
		/// </summary>
		virtual protected internal StandardSecondaryIndex GetSecondaryIndex()
		{
			return Secondary;
		}
		
		/// <summary> Get all the log tables in a bundle.
		/// 
		/// </summary>
		/// <param name="bundle">Bundle to get tables from
		/// </param>
		/// <returns> A list of StandardLogTables
		/// </returns>
		internal static IJList AllTables(StandardLogBundleBase bundle)
		{
			JFile dir = bundle.GetDirectory();
			JFile[] files = StandardPrimaryIndex.GetAllPrimaryIndexFiles(dir);
			// A missing directory gives a null file list, which yields an empty result instead of
			// an exception.
			IJList sorted = new JArrayList(files == null ? 0 : files.Length);
			
			if (files != null)
			{
				// create a StandardLogTable array from the primary indexes
				for (int i = 0; i < files.Length; i++)
				{
					System.String name = files[i].GetName();
					// Strips only the last extension, so a name like "a.b.idx" becomes the base
					// name "a.b".
					name = name.Substring(0, (System.Int32) (name.LastIndexOf('.')));
					try
					{
						StandardLogTableReader tab = bundle.NewLogTable(name);
						// A probe index with start time 0; when Init returns false the file is
						// skipped and no table is built.
						StandardPrimaryIndex primary = new StandardPrimaryIndex(0, false, name, tab);
						if (primary.Init())
						{
							StandardSecondaryIndex secondary = new StandardSecondaryIndex(false, name, tab);
							StandardDataFile data = new StandardDataFile(false, name, tab);
							// Only tables whose primary index initialised get their files and
							// session; skipped names leave no table behind.
							tab.SetFilesForReading(primary, secondary, data);
							
							// The primary indexes are collected, not the tables, so sorting uses
							// the index's own ordering; each table is read back through Parent
							// afterwards.
							sorted.Add(primary);
						}
					}
					catch (System.IO.IOException ioe)
					{
						// One unreadable table is logged and skipped, so the rest of the bundle is
						// still listed.
						Logger.Log(Level.WARNING, "Exception creating all log tables while processing filename: "+name, ioe);
					}
				}
			}
			
			// sort primaries by time
			JCollections.Sort(sorted);
			
			IJList order = new JArrayList();
			IJIterator iter = sorted.Iterator();
			while (iter.HasNext())
			{
				StandardPrimaryIndex si = (StandardPrimaryIndex) iter.Next();
				order.Add(si.Parent);
			}
			return order;
		}
		
		private void  SetFilesForReading(StandardPrimaryIndex p, StandardSecondaryIndex s, StandardDataFile d)
		{
			Primary = p;
			Secondary = s;
			Data = d;
			// The start time is copied once here, and CompareTo, Equals and GetHashCode depend on
			// it from then on.
			StartTime = Primary.GetStartTime();
			// The session is created last because its constructor reads the primary index that was
			// just attached.
			Session = new TableSession(this);
		}
		
		protected internal virtual void  BeginSession()
		{
			lock (this)
			{
				SessionCount++;
			}
		}
		
		protected internal virtual void  EndSession()
		{
			lock (this)
			{
				SessionCount--;
			}
		}
		
		protected internal virtual bool RefreshTable()
		{
		    // The cached last index and time are rebuilt only when the primary index reports a
		    // change on disk.
		    if (Primary.RefreshIndex())
			{
			    // Session is still null on a table whose files were never attached.
			    if (Session != null)
				{
					Session.InitLast();
				}
				return true;
			}
		    return false;
		}
		
		/// <summary>Table sessions are used to provide reading access to the table
		/// by a session through a coherent unit of work. When the underlying
		/// data changes, a new session can be retrieved to access it.
		/// </summary>
		internal class TableSession
		{
			private StandardLogTableReader _AP_this;
			
			/// <summary>The LogStat<sup>#</sup> index of the last entry in this session
			/// </summary>
			internal int LastIndex;
			
			/// <summary>The last entry's time
			/// </summary>
			internal long LastEntryTime;
			
			private IJMap Properties;

			internal TableSession(StandardLogTableReader _AP_this)
			{
				this._AP_this = _AP_this;
				InitLast();
			}
			
			internal virtual IJMap GetProperties()
			{
				lock (this)
				{
					// Loaded lazily once per session; a read failure caches an empty map, so later
					// calls do not retry the read.
					if (Properties == null)
					{
						try
						{
							Properties = _AP_this.Secondary.GetProperties();
						}
						catch (System.IO.IOException)
						{
							Properties = new JHashMap();
						}
					}
					return Properties;
				}
			}
			
			/// <summary>Gets the newest entry quick. This is quick because
			/// the most recent entry is tracked in the session.
			/// </summary>
			internal virtual LogEntry GetNewestEntry(int[] types)
			{
				lock (this)
				{
					// Bounded by LastIndex, so entries written after the last refresh are not
					// returned.
					return _AP_this.Primary.GetNewestLogEntry(types, LastIndex);
				}
			}
			
			/// <summary> Append the following entries, in order, to the list. 
			/// 
			/// </summary>
			/// <param name="entry">The entry to query after
			/// </param>
			/// <param name="max">Max entries to retrieve. Use -1 for all.
			/// </param>
			/// <param name="appendTo">List to append entries to.
			/// </param>
			/// <param name="types">If not null, only return entries of these types (from the 
			/// names in LogReader)
			/// </param>
			internal virtual void  AppendFollowingEntries(LogEntry entry, int max, IJList appendTo, int[] types)
			{
				_AP_this.Primary.AppendFollowingEntries(entry, max, appendTo, types);
			}
			
			/// <summary> Append the initial entries, in order, to the list. 
			/// 
			/// </summary>
			/// <param name="max">Max entries to retrieve. Use -1 for all.
			/// </param>
			/// <param name="appendTo">List to append entries to.
			/// </param>
			/// <param name="types">If not null, only return entries of these types (from the 
			/// names in LogReader)
			/// </param>
			internal virtual void  AppendInitialEntries(int max, IJList appendTo, int[] types)
			{
				_AP_this.Primary.AppendInitialEntries(max, appendTo, types);
			}
			
			/// <summary> Append the previous entries, in order, to the list. 
			/// 
			/// </summary>
			/// <param name="entry">The entry to query before
			/// </param>
			/// <param name="max">Max entries to retrieve. Use -1 for all.
			/// </param>
			/// <param name="appendTo">List to put entries in. Call 'reverse' on the list after.
			/// </param>
			/// <param name="types">If not null, only return entries of these types (from the 
			/// names in LogReader)
			/// </param>
			internal virtual void  AppendPrecedingEntries(LogEntry entry, int max, IJList appendTo, int[] types)
			{
				_AP_this.Primary.AppendPrecedingEntries(entry, max, appendTo, types);
			}
			
			/// <summary> Append the ending entries, in order, to the list.
			/// 
			/// </summary>
			/// <param name="max">Max entries to retrieve. Use -1 for all.
			/// </param>
			/// <param name="appendTo">List to put entries in. Call 'reverse' on the list after.
			/// </param>
			/// <param name="types">If not null, only return entries of these types (from the 
			/// names in LogReader)
			/// </param>
			internal virtual void  AppendEndingEntries(int max, IJList appendTo, int[] types)
			{
				// Bounded by the cached LastIndex, like GetNewestEntry, so the end of the listing
				// matches the session's view.
				_AP_this.Primary.AppendEndingEntries(max, appendTo, LastIndex, types);
			}
			
			/// <summary>Get the last entry's time in this table
			/// </summary>
			internal virtual long GetLastEntryTime()
			{
				return LastEntryTime;
			}

			/// <summary>Initialize the cached LastEntryTime 
			/// </summary>
			protected internal virtual void  InitLast()
			{
				// The entry count is used as an exclusive bound: with 5 entries, indexes 0 to 4
				// are valid and LastIndex is 5.
				LastIndex = _AP_this.Primary.GetEntryCount();
				
				PrimaryIndexEntry last = _AP_this.Primary.GetLastEntry();
				// On an empty table LastEntryTime keeps its previous value, which is 0 for a new
				// session.
				if (last != null)
				{
					LastEntryTime = last.GetId().GetLogTime();
				}
			}


		}
		
		/// <summary>Compares two tables and return 0 if the tables are the same, 1 if this table comes after, or
		/// -1 if this table comes before.
		/// </summary>
		public virtual int CompareTo(System.Object o)
		{
			// Ordering uses StartTime alone, so two tables with the same start time compare as
			// equal.
			StandardLogTableReader table2 = (StandardLogTableReader) o;
			if (StartTime == table2.StartTime)
				return 0;
			if (StartTime > table2.StartTime)
				return 1;
			return - 1;
		}
		
		/// <summary>Compares two tables and return true iff compareTo == 0.</summary>
		public override bool Equals(System.Object o)
		{
			// The cast throws on an object of another type, and a null argument throws on the
			// field access.
			StandardLogTableReader table2 = (StandardLogTableReader) o;
			return (StartTime == table2.StartTime);
		}
		
		public override int GetHashCode()
		{
			// Keeps only the low 32 bits of the start time; tables equal under Equals always hash
			// the same.
			return (int) (StartTime & 0xFFFFFFFFL);
		}
	}
}
