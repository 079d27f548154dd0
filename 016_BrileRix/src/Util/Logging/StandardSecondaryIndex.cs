/*
 * Reads and writes a log index file that holds a header (a magic int, then a property map)
 * followed by variable-length SecondaryIndexEntry records. WriteEntry writes the header on its
 * first call and returns the byte offset where each record starts. The primary index stores that
 * offset and later hands it to ReadEntry, which seeks straight to the record. While the file is
 * active its properties come from Parent; otherwise they are read from the header once and cached.
 */
using System;
using System.IO;
using JDataOutputStream = BrileRix.Framework.IO.JDataOutputStream;
using JMap_Entry = BrileRix.Framework.Util.IJMap_Entry;
using IJMap = BrileRix.Framework.Util.IJMap;
using JIterator = BrileRix.Framework.Util.IJIterator;
using JHashMap = BrileRix.Framework.Util.JHashMap;
using IJDataOutput = BrileRix.Framework.IO.IJDataOutput;
using JDataInputStream = BrileRix.Framework.IO.JDataInputStream;
using IJDataInput = BrileRix.Framework.IO.IJDataInput;

namespace BrileRix.Util.Logging {

using BrileRix.Framework; using BrileRix.Framework.IO; using BrileRix.Logging; using BrileRix.Framework.Lang; using BrileRix.Framework.Util; using BrileRix.Xmlaccess.Xml;

/**
 * corresponds to the *.idx2 files
 */
internal class StandardSecondaryIndex : AbstractLogFile {
    
  private const int MAGIC = 0x7EEFDEED;
  private const string EXTENSION = ".idx2";
  private JDataOutputStream Output;
  private IJMap Properties;
  private Logger Logger;

  internal StandardSecondaryIndex(bool isActive, string simpleName, StandardLogTableReader parent) : this(isActive, simpleName, parent, null) {
  }


	internal StandardSecondaryIndex(bool isActive, string simpleName, StandardLogTableReader parent, AbstractLogFile master) : base(isActive, simpleName + EXTENSION, parent, master) {
		
      Logger = Logger.GetLogger("com.brilerix.util.logging.AbstractLogFile");
	}

	/** return the properties in the header as a new IJMap */
	internal virtual IJMap GetProperties() {
		// An active file returns the parent's map each time without caching it.
		if (IsActive)
			return Parent.GetProperties();
		if (Properties == null)
			ReadHeader();
		return Properties;
	}
	
	/** read the file's header */
	internal virtual void ReadHeader() {
		Open();
		try {
			JDataInputStream input = new JDataInputStream(Stream.GetInputStream(0));
			input.ReadInt();
			Properties = Utilities.ReadProperties(input);
		} finally {
			Close();
		}
	}
	
	/** write the header to the index file */
	internal virtual void WriteHeader() {
		Open();
		Output = new JDataOutputStream(Stream);
		Output.WriteInt(MAGIC);
		// The properties go through Utilities, so a null map is written as a count of -1.
		Utilities.WriteProperties(Output, GetProperties());
		Output.Flush();
		Sync();
		Properties = Properties;
		WroteHeader = true;
	}

	internal virtual long WriteEntry(StandardLogEntryId id, int entryType, long dataOffset, int dataLength, IJMap properties) {
		if (!WroteHeader)
			WriteHeader();
		// Captured before the write, so the offset points at the start of this record.
		long offset = Stream.GetFilePointer();
		SecondaryIndexEntry entry = new SecondaryIndexEntry(id, properties, dataOffset, dataLength);
		entry.WriteToStream(Output);
		return offset;
	}
	
	internal virtual SecondaryIndexEntry ReadEntry(long offset) {
		try {
			Open();
			try {
				SeekableInputStream input = Stream.GetInputStream();
				input.Seek(offset);
				JDataInputStream data = new JDataInputStream(input);
				return SecondaryIndexEntry.ReadFromStream(data);
			} finally {
				Close();
			}
		} catch (IOException ex) {
			// A failed read is logged at FINE, and the null it returns makes CreateLogEntry skip
			// the entry.
			Logger.Log(Level.FINE, "Exception reading from file " + FullName, ex);
			return null;
		}
	}
	
} // class

} // namespace
