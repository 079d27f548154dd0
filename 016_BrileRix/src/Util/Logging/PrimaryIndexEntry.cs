/*
 * Holds one fixed-size index record that ties a log entry id to a long offset and an entry type,
 * and writes it as id, then offset, then type. The index is not written: ReadFromStream takes it
 * from its caller, so a record read back knows its position only if the caller passes it.
 */
using BrileRix.Framework.IO;
namespace BrileRix.Util.Logging {
    internal class PrimaryIndexEntry {
        private const int LONG_BYTES = sizeof(long);
        private const int INT_BYTES = sizeof(int);
        /// <summary>
        /// 24 is the sum of the written fields: a 12-byte StandardLogEntryId, an 8-byte offset and
        /// a 4-byte type. Any change to WriteToStream must change this too.
        /// </summary>
        internal const int BYTES_IN_STREAM = 24;
        private StandardLogEntryId MessageId;
        private long Offset;
        private int Index;
        private int EntryType;
        internal PrimaryIndexEntry(StandardLogEntryId id, long offst, int type, int indx) {
            MessageId = id;
            Offset = offst;
            Index = indx;
            EntryType = type;
        }
        private PrimaryIndexEntry() {
        }

        internal static int StreamSize() {
            return BYTES_IN_STREAM;
        }

        public virtual LogEntryId GetId() {
            return MessageId;
        }

        public virtual long GetOffset() {
            return Offset;
        }

        public virtual int GetIndex() {
            return Index;
        }

        public virtual int GetEntryType() {
            return EntryType;
        }

        public virtual void WriteToStream(IJDataOutput stream) {
            MessageId.WriteToStream(stream);
            stream.WriteLong(Offset);
            stream.WriteInt(EntryType);
        }

        public static PrimaryIndexEntry ReadFromStream(IJDataInput stream, int indx) {
            PrimaryIndexEntry entry = new PrimaryIndexEntry();
            entry.MessageId = StandardLogEntryId.ReadFromStream(stream);
            entry.Offset = stream.ReadLong();
            entry.EntryType = stream.ReadInt();
            entry.Index = indx;
            return entry;
        }
    }
}
