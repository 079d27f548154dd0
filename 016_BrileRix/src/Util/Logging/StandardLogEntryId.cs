/*
 * Identifies a log entry by its millisecond log time and a serial number, and orders ids by time
 * and then by serial. Its binary form is 12 bytes, a long followed by an int, and its text form is
 * time:serial, which the string constructor parses back.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.System_Mappings;

namespace BrileRix.Util.Logging {
    internal class StandardLogEntryId : LogEntryId, System.IComparable {
        private const int LONG_BYTES = sizeof(long);
        private const int INT_BYTES = sizeof(int);
        internal const int BYTES_IN_STREAM = 12;
        private long LogTime;
        private int SerialNumber;
        internal StandardLogEntryId(long time, int serial) {
            LogTime = time;
            SerialNumber = serial;
        }

        /// <summary>
        /// Splits at the first colon, the form that ToString produces; with no colon, IndexOf gives
        /// -1 and Substring throws.
        /// </summary>
        internal StandardLogEntryId(string str) {
            int pos = str.IndexOf(':');
            LogTime = JLong.ParseLong(str.Substring(0, pos));
            SerialNumber = JInteger.ParseInt(str.Substring(pos + 1));
        }

        private StandardLogEntryId() {
        }

        public override string ToString() {
            return JLong.ToString(LogTime) + ":" + SerialNumber;
        }

        public virtual long GetLogTime() {
            return LogTime;
        }

        /// <summary>
        /// Equal ids have equal time and serial, so they hash alike; the time is cut to its low 32
        /// bits before the serial is added.
        /// </summary>
        public override int GetHashCode() {
            return ((int)LogTime) + SerialNumber;
        }

        public override bool Equals(object o) {
            if (!(o is StandardLogEntryId))
                return false;
            return CompareTo(o) == 0;
        }

        /// <summary>
        /// Example: 1000:2 compared with 1000:5 returns -3, while any id with a later time compares
        /// greater whatever the serials. An object of another type makes the cast throw, which is
        /// why Equals checks the type first.
        /// </summary>
        public virtual int CompareTo(object o) {
            StandardLogEntryId eid = (StandardLogEntryId)o;
            if (LogTime > eid.LogTime) {
                return 1;
            }
            if (LogTime < eid.LogTime) {
                return -1;
            }
            return SerialNumber - eid.SerialNumber;
        }

        internal static int StreamSize() {
            return BYTES_IN_STREAM;
        }

        public virtual void WriteToStream(IJDataOutput stream) {
            stream.WriteLong(LogTime);
            stream.WriteInt(SerialNumber);
        }

        public static StandardLogEntryId ReadFromStream(IJDataInput stream) {
            StandardLogEntryId entry = new StandardLogEntryId();
            entry.LogTime = stream.ReadLong();
            entry.SerialNumber = stream.ReadInt();
            return entry;
        }
    }
}
