using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BrileRix.Framework.Util;

namespace BrileRix.MsgLog {
    /// <summary>
    /// Reads a message log written by MessageLogWriter, entry by entry, following the writer as it
    /// adds entries and files. An entry still being written is left until it is complete; a file
    /// is left for the next one only when the next one exists, since the writer closes a file
    /// before it begins the next.
    /// </summary>
    public class MessageLogReader {
        private static readonly Regex ID_PATTERN = new Regex("^([0-9]+)\\.([0-9]+)$");
        private const int POLL_MILLIS = 100;

        private MessageLogReaderConfig Config;
        private int FileNum;
        private long Offset;
        /// <summary>
        /// Entries up to and including this file and entry number have been read already.
        /// </summary>
        private int SkipFileNum;
        private int SkipEntryNum;

        public MessageLogReader(MessageLogReaderConfig cfg) {
            Config = cfg;
        }

        public virtual MessageLogReaderConfig GetConfig() {
            return Config;
        }

        public virtual void Start() {
            PositionBeforeFirstEntry();
        }

        public virtual void End() {
        }

        public virtual bool IsWellFormedId(String id) {
            return id != null && ID_PATTERN.IsMatch(id);
        }

        /// <summary>
        /// Orders two well-formed ids as their entries stand in the log: below 0 when a comes first.
        /// </summary>
        public virtual int CompareIds(String a, String b) {
            return new Version(a).CompareTo(new Version(b));
        }

        public virtual void PositionBeforeFirstEntry() {
            int[] nums = Config.GetLogFileNumbers();
            FileNum = (nums.Length == 0) ? 0 : nums[0];
            Offset = 0;
            SkipFileNum = 0;
            SkipEntryNum = 0;
        }

        /// <summary>
        /// Reading goes on after the last complete entry now in the log.
        /// </summary>
        public virtual void PositionAfterLastEntry() {
            int[] nums = Config.GetLogFileNumbers();
            if (nums.Length == 0) {
                PositionBeforeFirstEntry();
                return;
            }
            FileNum = nums[nums.Length - 1];
            Offset = 0;
            while (ReadRecord() != null) {
            }
            SkipFileNum = 0;
            SkipEntryNum = 0;
        }

        /// <summary>
        /// Reading goes on after the entry with the given id, as a bookmark names the last entry
        /// handed on.
        /// </summary>
        public virtual void Position(String id) {
            Match m = ID_PATTERN.Match(id == null ? "" : id);
            if (!m.Success) {
                throw new MessageLogRuntimeException("\"" + id + "\" is not a message log entry id.");
            }
            SkipFileNum = Int32.Parse(m.Groups[1].Value);
            SkipEntryNum = Int32.Parse(m.Groups[2].Value);
            FileNum = SkipFileNum;
            Offset = 0;
        }

        public virtual bool IsUpdatableWith(IJMap extProps) {
            return true;
        }

        public virtual void UpdateWith(IJMap extProps) {
            if (extProps != Config.GetExtProps()) {
                Config.GetExtProps().Clear();
                Config.GetExtProps().PutAll(extProps);
            }
        }

        /// <summary>
        /// Returns the next entry, waiting up to waitMillis for one to be written; null when none
        /// came in that time or the thread was interrupted.
        /// </summary>
        public virtual MessageLogEntry ReadNextEntry(int waitMillis) {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(waitMillis);
            try {
                while (true) {
                    MessageLogEntry ent = ReadRecord();
                    if (ent == null && NextFileNum() > FileNum) {
                        // The file has a successor, so it is complete: read what is left, then move on.
                        ent = ReadRecord();
                        if (ent == null) {
                            FileNum = NextFileNum();
                            Offset = 0;
                            continue;
                        }
                    }
                    if (ent != null) {
                        if (IsSkipped(ent.GetId())) continue;
                        return ent;
                    }
                    int left = (int) (deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0) return null;
                    Thread.Sleep(Math.Min(left, POLL_MILLIS));
                }
            } catch (ThreadInterruptedException) {
                return null;
            }
        }

        private bool IsSkipped(String id) {
            Match m = ID_PATTERN.Match(id);
            int f = Int32.Parse(m.Groups[1].Value);
            int e = Int32.Parse(m.Groups[2].Value);
            return f < SkipFileNum || (f == SkipFileNum && e <= SkipEntryNum);
        }

        /// <summary>
        /// The number of the first file after the current one, or -1.
        /// </summary>
        private int NextFileNum() {
            int[] nums = Config.GetLogFileNumbers();
            for (int i = 0; i < nums.Length; i++) {
                if (nums[i] > FileNum) return nums[i];
            }
            return -1;
        }

        /// <summary>
        /// Reads the complete entry at the current place and moves past it; null, without moving,
        /// when there is no complete entry there yet.
        /// </summary>
        private MessageLogEntry ReadRecord() {
            String path = Config.GetLogFilePath(FileNum);
            if (!File.Exists(path)) return null;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
                fs.Position = Offset;
                StringBuilder head = new StringBuilder();
                int b;
                while ((b = fs.ReadByte()) != '\n') {
                    if (b < 0) return null;
                    head.Append((char) b);
                }
                String[] parts = head.ToString().Split(' ');
                if (parts.Length != 4) {
                    throw new IOException("Bad message log entry at " + Offset + " in " + path);
                }
                int propsLen = Int32.Parse(parts[2]);
                int dataLen = Int32.Parse(parts[3]);
                byte[] rest = new byte[propsLen + Math.Max(dataLen, 0) + 1];
                int got = 0, n;
                while (got < rest.Length && (n = fs.Read(rest, got, rest.Length - got)) > 0) got += n;
                if (got < rest.Length) return null;
                byte[] propBytes = new byte[propsLen];
                Buffer.BlockCopy(rest, 0, propBytes, 0, propsLen);
                byte[] data = null;
                if (dataLen >= 0) {
                    data = new byte[dataLen];
                    Buffer.BlockCopy(rest, propsLen, data, 0, dataLen);
                }
                Offset = fs.Position;
                return new MessageLogEntry(parts[0], parts[1], MessageLogEntry.ParseProps(propBytes), data);
            }
        }
    }
}
