/*
 * Represents one log table entry by holding its id, type code, property map and where its payload
 * lies, while the payload bytes stay with the parent reader. GetData asks that reader for the
 * slice on every call, and the log time comes from the id.
 */
using BrileRix.Framework.Util;

namespace BrileRix.Util.Logging{
    /// <summary>
    /// A basic implementation of the <see cref="BrileRix.Util.Logging.LogEntry"/> interface.
    ///
    ///
    /// </summary>
    public class StandardLogEntry: LogEntry
    {
        private LogTableReader Parent;
        private LogEntryId Id;
        private IJMap Properties;
        /// <summary>
        /// Offset and length together locate this entry's payload in the parent's data and are
        /// passed unchanged to LogTableReader.GetData.
        /// </summary>
        private long DataOffset;
        private int DataLength;
        private int EntryType;

        internal StandardLogEntry (LogTableReader parent, LogEntryId id, int entryType, IJMap properties,
                                 long dataOffset, int dataLength)
        {
            this.Id = id;
            this.Parent = parent;
            this.EntryType = entryType;
            this.Properties = properties;
            this.DataOffset = dataOffset;
            this.DataLength = dataLength;
        }

        public virtual byte[] GetData ()
        {
            return Parent.GetData(DataOffset, DataLength);
        }

        public virtual IJMap GetProperties ()
        {
            return Properties;
        }
        
        public virtual string GetProperty(string propName)
        {
            // The cast throws InvalidCastException when the stored value is present but not a
            // string.
            return (string)Properties.Get(propName);
        }
        
        public virtual LogEntryId GetId ()
        {
            return Id;
        }

        public virtual int getType ()
        {
            return EntryType;
        }
        
        public virtual long GetLogTime ()
        {
            return Id.GetLogTime();
        }
        
        public virtual LogTableReader GetParent ()
        {
            return Parent;
        }

    }
}
