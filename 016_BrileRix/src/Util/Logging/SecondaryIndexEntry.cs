/*
 * Holds a per-entry record made of an id, a property map, and the offset and length of the entry's
 * data bytes, written as id, offset, length, then properties. The property map has no fixed size,
 * so these records vary in length, unlike PrimaryIndexEntry.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;

namespace BrileRix.Util.Logging {
    internal class SecondaryIndexEntry {
        private StandardLogEntryId MessageId;
        private IJMap Properties;
        private long DataOffset;
        private int DataLength;
        internal SecondaryIndexEntry(StandardLogEntryId id, IJMap props, long offst, int len) {
            MessageId = id;
            Properties = props;
            DataOffset = offst;
            DataLength = len;
        }
        private SecondaryIndexEntry() {
        }

        public virtual void WriteToStream(IJDataOutput stream) {
            MessageId.WriteToStream(stream);
            stream.WriteLong(DataOffset);
            stream.WriteInt(DataLength);
            Utilities.WriteProperties(stream, Properties);
        }

        /// <summary>
        /// Reads the fields in the same order WriteToStream wrote them; a different order would
        /// misread every field after the first mismatch.
        /// </summary>
        public static SecondaryIndexEntry ReadFromStream(IJDataInput stream) {
            SecondaryIndexEntry entry = new SecondaryIndexEntry();
            entry.MessageId = StandardLogEntryId.ReadFromStream(stream);
            entry.DataOffset = stream.ReadLong();
            entry.DataLength = stream.ReadInt();
            entry.Properties = Utilities.ReadProperties(stream);
            return entry;
        }

        public virtual LogEntryId GetId() {
            return MessageId;
        }

        public virtual IJMap GetProperties() {
            return Properties;
        }

        public virtual long GetDataOffset() {
            return DataOffset;
        }

        public virtual int GetDataLength() {
            return DataLength;
        }
    }
}
