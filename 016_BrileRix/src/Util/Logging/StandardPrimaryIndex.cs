/*
 * Reads and writes a log index file made of a 12-byte header (a magic int, then a long start time)
 * and a run of fixed-size PrimaryIndexEntry records, each holding an entry id, an offset into the
 * secondary index and an entry type. A writer calls WriteHeader, or lets the first WriteEntry call
 * it, and then appends records while keeping First, Last and EntryCount in memory. A reader calls
 * Init, which rebuilds those fields from the file, and calls RefreshIndex to rerun Init when the
 * file has changed. Lookups seek straight to record i by arithmetic or binary-search by id, and
 * CreateLogEntry pairs each record with its secondary-index entry through Parent. Instances order
 * and compare by start time only.
 */
using System;
using System.IO;
using JDataOutputStream = BrileRix.Framework.IO.JDataOutputStream;
using JFile = BrileRix.Framework.IO.JFile;
using JFilenameFilter = BrileRix.Framework.IO.JFilenameFilter;
using JDataInputStream = BrileRix.Framework.IO.JDataInputStream;
using JLong = BrileRix.Framework.Lang.JLong;
using StringSupport = BrileRix.Framework.Lang.StringSupport;
using IJList = BrileRix.Framework.Util.IJList;

namespace BrileRix.Util.Logging {

using BrileRix.Framework; using BrileRix.Framework.IO; using BrileRix.Logging; using BrileRix.Framework.Lang; using BrileRix.Framework.Util;

internal class StandardPrimaryIndex : AbstractLogFile, System.IComparable {
    
		
	/// <summary>
	/// Written as the first int of the header; CheckMagic rejects any file whose first int differs.
	/// </summary>
	private const int MAGIC = 0x7EAFBEAD;
		
	private const string EXTENSION = ".idx1";
	
	/// <summary>
	/// Magic int (4 bytes) plus start time long (8 bytes); record i begins at HEADER_SIZE + i *
	/// BYTES_IN_STREAM, so index 3 begins at 12 + 3 * BYTES_IN_STREAM.
	/// </summary>
	private const int HEADER_SIZE = 4 + 8;
	
	private static readonly Logger Logger  = Logger.GetLogger("com.brilerix.util.logging.AbstractLogFile");

	/// <summary>
	/// Accepts a name only when it has a dot, ends in the index extension, has a number between its
	/// last '-' and that dot, and names a file longer than zero bytes.
	/// </summary>
	internal class PrimaryFilter : JFilenameFilter {
		
		private static PrimaryFilter Singleton = new PrimaryFilter();

		/** can't instantiate from outside */
		private PrimaryFilter() {
			
		}

		/** singleton method */
		public static PrimaryFilter GetInstance() {
			return Singleton;
		}

		/** filename filter method */
		public virtual bool Accept(JFile dir, string name) {
			
			// first, check for extension
			int pos = name.LastIndexOf('.');
			if (pos < 0)
				return false;

			// check for proper file name format
			if (StandardPrimaryIndex.CheckStartTime(name) < 0)
				return false;

			// finally, check file size
			if (StandardPrimaryIndex.CheckFileSize(dir, name) <= 0)
				return false;

			return true;
		}
	}

	/** the time started (initially when the entry was added) */
	private long StartTime;
	
	/** output stream used to write the index */
	private JDataOutputStream Output;
	
	/** the last modified time */
	protected internal long LastModifiedTime;
	
	/** the first entry */
	private PrimaryIndexEntry First;
	
	/** the last entry */
	private PrimaryIndexEntry Last;
	
	/** the number of entries in this index */
	private int EntryCount;
	
	/** may  be used in the future to detect a partially-written header */
	private int State;
	
	/// <summary>
	/// WriteHeader moves State from NO_HEADER to APPENDING_ACTIVE, SetInactive moves
	/// APPENDING_ACTIVE to APPENDING_COMPLETE, and CheckMagic sets the two failure states.
	/// </summary>
	internal const int STATE_NO_FILE = 0;
	internal const int STATE_NOT_A_PRIMARY_INDEX_FILE = -1;
	internal const int STATE_NO_HEADER = 1;
	internal const int STATE_APPENDING_ACTIVE = 2;
	internal const int STATE_APPENDING_COMPLETE = 3;
	
	internal StandardPrimaryIndex(long startTime, bool isActive, string simpleName, StandardLogTableReader parent) : this(startTime, isActive, simpleName, parent, null) {
	}
	
	internal StandardPrimaryIndex(long startTime, bool isActive, string simpleName, StandardLogTableReader parent, AbstractLogFile master) : base(isActive, simpleName + EXTENSION, parent, master) {
		StartTime = startTime;
		State = STATE_NO_FILE;
	}
	
	public virtual int CompareTo(object o) {
		StandardPrimaryIndex other = (StandardPrimaryIndex)o;
		if (StartTime == other.StartTime)
			return 0;
		else if (StartTime > other.StartTime) {
			return 1;
		} else
			return -1;
	}

	public override bool Equals(object o) {
		StandardPrimaryIndex other = (StandardPrimaryIndex)o;
		return StartTime == other.StartTime;
	}

	public override int GetHashCode() {
		// Uses only the low 32 bits of StartTime, which matches Equals comparing StartTime alone.
		return (int)StartTime;
	}
	
	internal virtual int GetState() {
		return State;
	}

	/**
		* Returns the timestamp of the first (oldest) entry in the index, or 0
		* if the index is empty.  This is really for debugging and
		* analysis purposes; don't use it when reading log records.
		*/
	internal virtual long GetOldestEntryTime() {
		if (First != null)
			return First.GetId().GetLogTime();
		else
			return 0;
	}
	
	/// <summary>
	/// Scans forward from index 0, reading one record per step, and returns the first record of a
	/// wanted type; it returns null if none matches.
	/// </summary>
	public virtual LogEntry GetOldestLogEntry(int[] types) {
		for (int i = 0; i < EntryCount; ++i) {
			PrimaryIndexEntry e = GetIndexEntry(i);
			if (Matches(types, e.GetEntryType()))
				return CreateLogEntry(e);
		}
		return null;
	}
	
	internal virtual long GetNewestEntryTime() {
		if (Last != null)
			return Last.GetId().GetLogTime();
		else
			return 0;
	}
	
	/// <summary>
	/// end is exclusive, so the scan starts at end - 1 and walks back to 0.
	/// </summary>
	public virtual LogEntry GetNewestLogEntry(int[] types, int end) {
		for (int i = end - 1; i >= 0; --i) {
			PrimaryIndexEntry e = GetIndexEntry(i);
			if (Matches(types, e.GetEntryType()))
				return CreateLogEntry(e);
		}
		return null;
	}
	
	public virtual PrimaryIndexEntry GetLastEntry() {
		return Last;
	}

	internal virtual void AppendInitialEntries(int max, IJList appendTo, int[] types) {
		// toGo is the room left in the list; with max 50 and 20 already in appendTo, up to 30 are
		// added, starting from index 0.
		int toGo = max - ((IJCollection)appendTo).Size();
		AppendEntries(0, toGo, true, appendTo, types);
	}

	internal virtual void AppendFollowingEntries(LogEntry entry, int max, IJList appendTo, int[] types) {
		// closeIsOK is false, so only an exact id match counts; if the id is not found, nothing is
		// appended.
		PrimaryIndexEntry pe = BinarySearch(entry.GetId(), 0, EntryCount-1, false);
		if (pe == null)
			return;
		int startIndex = pe.GetIndex() + 1;
		int toGo = max - ((IJCollection)appendTo).Size();
		AppendEntries(startIndex, toGo, true, appendTo, types);
	}

	internal virtual void AppendEndingEntries(int max, IJList appendTo, int lastIndex, int[] types) {
		// lastIndex is exclusive, so the backward walk starts at the record just before it.
		int startIndex = lastIndex - 1;
		int toGo = max - ((IJCollection)appendTo).Size();
		AppendEntries(startIndex, toGo, false, appendTo, types);
	}

	internal virtual void AppendPrecedingEntries(LogEntry entry, int max, IJList appendTo, int[] types) {
		PrimaryIndexEntry pe = BinarySearch(entry.GetId(), 0, EntryCount-1, false);
		if (pe == null)
			return;
		int startIndex = pe.GetIndex() - 1;
		int toGo = max - ((IJCollection)appendTo).Size();
		AppendEntries(startIndex, toGo, false, appendTo, types);
	}
	
	/// <summary>
	/// Walks from startIndex one step at a time, forward or back, and adds each record of a wanted
	/// type whose secondary entry resolves. A record that fails to resolve does not count toward
	/// numToGet.
	/// </summary>
	private void AppendEntries(int startIndex, int numToGet, bool forward, IJList appendTo, int[] types) {
		
		int toGo = numToGet;
		if (toGo <= 0 || EntryCount <= 0) {
			return;
		}
		int d = forward ? 1 : -1;
		int i;
		try {
			Open();
			try {
				// An out-of-range startIndex, such as -1 when lastIndex is 0, yields a null entry,
				// and the bounds check below then ends the loop.
				for (i = startIndex; toGo > 0; ) {
					PrimaryIndexEntry pe = GetIndexEntry(i);
					if (pe != null && Matches(types, pe.GetEntryType())) {
						LogEntry le = CreateLogEntry(pe);
						if (le != null) {
							((IJCollection)appendTo).Add(le);
							--toGo;
						}
					}
					i += d;
					// Checked after each step, so the walk stops at either end of the index even
					// when toGo is still above zero.
					if (i < 0 || i >= EntryCount)
						break;
				}
			} finally {
				Close();
			}
		} catch (IOException ex) {
			string s = (forward ? "following" : "preceding");
			// read is the number already appended before the failure. The loop below formats types
			// {3,5} as "types [3,5], ".
			int read = numToGet - toGo;
			string typeMessage = "any type, ";
			if (types != null) {
				typeMessage = "types ";
				char c = '[';
				for (i = 0; i < types.Length; ++i) {
					typeMessage = Support.ToString(typeMessage) + c + types[i];
					c = ',';
				}
				typeMessage += "], ";
			}
			Logger.Log(Level.WARNING,
					 "Exception reading primary index file while trying to read the " +
					 numToGet +
					 " entries, of " + Support.ToString(typeMessage) + Support.ToString(s) + " index #" + startIndex +
					 ".  Had already read " + read + ".  Filename: " + Support.ToString(FullName), ex);
		}
	}
	
	/// <summary>
	/// Opens the file, wraps its input and seeks to the record. It returns null for an out-of-range
	/// index or an IOException, and closes the wrapper and the file in finally.
	/// </summary>
	private PrimaryIndexEntry GetIndexEntry(int index) {
		if (index < 0 || index >= EntryCount)
			return null;
		JDataInputStream indexInput = null;
		SeekableInputStream input = null;
		try {
			Open();
			input = Stream.GetInputStream();

			indexInput = new JDataInputStream(input);
			// do this inside the try to be sure it is closed
			return GetIndexEntry(index, indexInput, input);
		} catch (IOException ex) {
			Logger.Log(Level.WARNING, "Exception reading primary index file trying to get index #" + index + ".  Filename: " + Support.ToString(FullName), ex);
			return null;
		} finally {
			try {
				if (indexInput != null)
					indexInput.Close();
			} catch (IOException ex) {
				Logger.Log(Level.WARNING, "Exception closing primary index file 'segment'.  Filename: " + Support.ToString(FullName), ex);
			}
			Close();
		}
	}
	
	private PrimaryIndexEntry GetIndexEntry(int index, JDataInputStream data, SeekableInputStream seeker) {
		
		if (index < 0 || index >= EntryCount)
			return null;
		
		// The product is computed in int and then widened to long.
		seeker.Seek((long)(HEADER_SIZE + (index * PrimaryIndexEntry.BYTES_IN_STREAM)));
		return PrimaryIndexEntry.ReadFromStream(data, index);
	}
	
	/// <summary>
	/// Writes the magic, then the start time, then flushes and syncs so the header is on disk
	/// before any record follows it. The same Output stream is kept for later WriteEntry calls.
	/// </summary>
	internal virtual void WriteHeader() {
		Open();
		State = STATE_NO_HEADER;
		Output = new JDataOutputStream(Stream);
		Output.WriteInt(MAGIC);
		Output.WriteLong(StartTime);
		State = STATE_APPENDING_ACTIVE;
		Output.Flush();
		Sync();
		LastModifiedTime = JSystem.CurrentTimeMillis();
		WroteHeader = true;
		
	}
	
	internal virtual long WriteEntry(StandardLogEntryId id, long offset, int entryType) {
		if (!WroteHeader)
			WriteHeader();
		// The new record's index is the count before the increment, so indexes run 0..n-1 and
		// match file positions.
		PrimaryIndexEntry entry = new PrimaryIndexEntry(id, offset, entryType, EntryCount);
		entry.WriteToStream(Output);
		LastModifiedTime = JSystem.CurrentTimeMillis();
		if (First == null)
			First = entry;
		Last = entry;
		EntryCount++;
		// Returns the secondary-index offset it was given, unchanged.
		return offset;
	}

	internal override void SetInactive() {
		base.SetInactive();
		if (State == STATE_APPENDING_ACTIVE)
			State = STATE_APPENDING_COMPLETE;
	}
	
	public virtual int GetEntryCount() {
		return EntryCount;
	}

	internal virtual LogEntry GetLogEntry(StandardLogEntryId id) {
		return GetLogEntry(id, null, false);
	}
	
	internal virtual LogEntry GetLogEntry(StandardLogEntryId id, int[] types, bool closeIsOK) {
		if (First == null)
			return null;
		// Ids outside the First..Last range are rejected without reading the file.
		if (id.CompareTo(First.GetId()) < 0 || id.CompareTo(Last.GetId()) > 0)
			return null;
		// With closeIsOK, a missing id resolves to the next larger entry; records of unwanted
		// types are then skipped forward one at a time until GetIndexEntry returns null past the
		// end.
		PrimaryIndexEntry pe = BinarySearch(id, 0, EntryCount-1, closeIsOK);
		// An entry of another type is passed over for the next one of a wanted type.
		while (pe != null && !Matches(types, pe.GetEntryType()))
			pe = GetIndexEntry(pe.GetIndex() + 1);
		if (pe == null)
			return null;
		return CreateLogEntry(pe);
	}
	
	/// <summary>
	/// Halves [start, end] by id. On a miss with closeIsOK it returns the first entry greater than
	/// id. For ids 10, 20, 30 and a search for 25: middle 1 (20 &lt; 25) sets start to 2, then
	/// middle 2 (30 &gt; 25) sets end to 1, so closeIndex is 2. A search for 35 gives closeIndex 3,
	/// which equals EntryCount, so the result is null.
	/// </summary>
	private PrimaryIndexEntry BinarySearch(LogEntryId id, int start, int end, bool closeIsOK) {
		
		try {
			Open();
			try {
				SeekableInputStream input = Stream.GetInputStream();
				JDataInputStream data = new JDataInputStream(input);
				int closeIndex = -1;
				while (start <= end) {
					int middle = (start + end) / 2;
					PrimaryIndexEntry pie = GetIndexEntry(middle, data, input);
					int comp = pie.GetId().CompareTo(id);
					if (comp == 0) {
						return pie;
					} else if (comp < 0) {
						start = middle + 1;
					} else { // comp > 0
						end = middle - 1;
					}
					if (start > end) {
						if (closeIsOK) {
							if (comp > 0)
								closeIndex = middle;
							else
								closeIndex = middle+1;
						}
						break;
					}
				}
				// closeIndex stays -1 unless closeIsOK was set and the search missed.
				if (closeIndex >= 0 && closeIndex < EntryCount) {
					return GetIndexEntry(closeIndex, data, input);
				} else {
					return null;
				}
			} finally {
				Close();
			}
		} catch (IOException ex) {
			// An IO failure is logged at FINE and treated as not found.
			Logger.Log(Level.FINE, "Exception reading primary index file while doing binary search.  Filename: " + Support.ToString(FullName), ex);
			return null;
		}
	}
	
	/// <summary>
	/// The offset stored in a primary record is a byte position in the secondary index file. A
	/// failed secondary read returns null.
	/// </summary>
	private LogEntry CreateLogEntry(PrimaryIndexEntry index) {
		
		// get the secondary index
		SecondaryIndexEntry set = Parent.GetSecondaryIndex().ReadEntry(index.GetOffset());
		if (set == null)
			return null;
		return new StandardLogEntry(Parent, index.GetId(), index.GetEntryType(),
				set.GetProperties(), set.GetDataOffset(), set.GetDataLength());
	}

	internal static JFile[] GetAllPrimaryIndexFiles(JFile dir) {
		JFile[] result = dir.ListFiles(PrimaryFilter.GetInstance());
		// Returns an empty array instead of null when ListFiles gives no result.
		return result == null ? new JFile[0] : result;
	}
	
	internal virtual long GetStartTime() {
		return StartTime;
	}
	
	/// <summary>
	/// For "log-1000.idx1" the suffix after the last '.' must equal the extension, the last '-'
	/// must come before that dot, and the digits between them give 1000. Every failure returns -1,
	/// and the filter also rejects a parsed negative number.
	/// </summary>
	internal static long CheckStartTime(string name) {
		int last = name.LastIndexOf('.');
		if (last < 0)
			return -1;
		int lastSlash = name.LastIndexOf('-');
		if (lastSlash < 0 || lastSlash > last)
			return -1;
		if (!BrileRix.System_Mappings.String.substring(name, last).Equals(EXTENSION))
			return -1;
		try {
			return JLong.ParseLong(StringSupport.Substring(name, lastSlash + 1, last));
		} catch (System.FormatException) {
			return -1;
		}
	}

	internal static long CheckFileSize(JFile dir, string name) {
		JFile file = new JFile(dir, name);
		// The filter rejects zero length, so a file that is created but still empty is not listed.
		return file.Length();
	}
	
	/// <summary>
	/// Validates the magic and reloads the start time, then derives the entry count from the bytes
	/// left after the header. Integer division drops a partly written trailing record, so 2.5
	/// records' worth of bytes count as 2. Only the first and last records are read.
	/// </summary>
	internal virtual bool Init() {
		
		try {
			Open();
			try {
				// Read before the contents; RefreshIndex later compares the file's time with this
				// stored value.
				long lastModified = File.LastModified();
				SeekableInputStream input = Stream.GetInputStream();
				JDataInputStream data = new JDataInputStream(input);
				if (!CheckMagic(data))
					return false;
				StartTime = data.ReadLong();
				long indexStart = input.GetFilePointer();
				EntryCount = data.Available() / PrimaryIndexEntry.BYTES_IN_STREAM;
				if (EntryCount > 0) {
					First = Last = PrimaryIndexEntry.ReadFromStream(data, 0);
					if (EntryCount > 1) {
						input.Seek(indexStart + ((EntryCount - 1) * PrimaryIndexEntry.BYTES_IN_STREAM));
						Last = PrimaryIndexEntry.ReadFromStream(data, EntryCount - 1);
					}
				}
				LastModifiedTime = lastModified;
				return true;
			} finally {
				Close();
			}
		} catch (System.Exception ex) {
			Logger.Log(Level.WARNING, "Exception initializing primary index file.  Filename: " + FullName, ex);
		}
		return false;
	}

	/// <summary>
	/// Returns false when the first int cannot be read or does not equal MAGIC, and records a
	/// failure state.
	/// </summary>
	private bool CheckMagic(JDataInputStream data) {
		bool good = false;
		try {
			int magic = data.ReadInt();
			good = (magic == MAGIC);
		} catch (IOException ex) {
			Logger.Log(Level.FINE, "Exception reading file while checking magic number of primary index file.  Filename: "
					 + FullName
					 + " ... probably means that this process is a reader, and while the file has been created, the header has not yet been written.", ex);
			State = STATE_NO_HEADER;
		}
		if (!good) {
			Logger.Log(Level.WARNING, "Magic number check FAILED for primary index file.  Filename: " + FullName);
			State = STATE_NOT_A_PRIMARY_INDEX_FILE;
		}
		return good;
	}
	
	/// <summary>
	/// Reads from offset 0 and skips the magic without checking it.
	/// </summary>
	internal virtual void ReadHeader() {
		Open();
		try {
			JDataInputStream input = new JDataInputStream(Stream.GetInputStream(0));
			input.ReadInt();
			StartTime = input.ReadLong();
		} finally {
			Close();
		}
	}
	
	
	/// <summary>
	/// A null types array matches every type.
	/// </summary>
	private static bool Matches(int[] types, int type) {
		if (types == null)
			return true;
		for (int i = 0; i < types.Length; ++i) {
			if (type == types[i])
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Reruns Init when the file's time is newer than the stored one, and reports true even if Init
	/// failed.
	/// </summary>
	public virtual bool RefreshIndex() {
		bool reloaded = false;
		if (File.LastModified() > LastModifiedTime) {
			Init();
			reloaded = true;
		}
		return reloaded;
	}

} // class StandardPrimaryIndex

} // namespace
