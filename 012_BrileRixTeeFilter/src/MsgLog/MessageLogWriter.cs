using System;
using System.IO;
using BrileRix.Framework.Util;

namespace BrileRix.MsgLog {
    /// <summary>
    /// Appends entries to a message log kept as numbered files in the log directory. Each start
    /// begins a new file after the highest one present, and a file that holds maxEntriesPerFile
    /// entries is closed and the next one begun, so a file that has a successor is complete.
    /// Entry ids are "fileNumber.entryNumber".
    /// </summary>
    public class MessageLogWriter {
        private MessageLogWriterConfig Config;
        private int MaxEntriesPerFile;
        private FileStream Out;
        private int FileNum;
        private int EntryNum;

        public MessageLogWriter(MessageLogWriterConfig cfg) {
            Config = cfg;
            MaxEntriesPerFile = cfg.GetIntExtProp(MessageLogConstants_Constants.MAX_ENTRIES_PER_FILE_PROP,
                                                  MessageLogConstants_Constants.DEFAULT_MAX_ENTRIES_PER_FILE);
            if (MaxEntriesPerFile <= 0) MaxEntriesPerFile = MessageLogConstants_Constants.DEFAULT_MAX_ENTRIES_PER_FILE;
        }

        public virtual MessageLogWriterConfig GetConfig() {
            return Config;
        }

        public virtual void Start() {
            lock (this) {
                Directory.CreateDirectory(Config.GetLogLocation());
                int[] nums = Config.GetLogFileNumbers();
                FileNum = (nums.Length == 0) ? 0 : nums[nums.Length - 1];
                OpenNextFile();
            }
        }

        private void OpenNextFile() {
            FileNum++;
            EntryNum = 0;
            Out = new FileStream(Config.GetLogFilePath(FileNum), FileMode.CreateNew, FileAccess.Write, FileShare.Read);
        }

        /// <summary>
        /// Writes one entry and returns its id. The entry reaches the file before this returns, so
        /// a reader sees it at once.
        /// </summary>
        public virtual String AddEntry(String type, IJMap props, byte[] data) {
            lock (this) {
                if (Out == null) throw new IOException("The message log " + Config.GetLogName() + " is not started.");
                if (EntryNum >= MaxEntriesPerFile) {
                    Out.Close();
                    OpenNextFile();
                }
                EntryNum++;
                String id = FileNum + "." + EntryNum;
                byte[] rec = new MessageLogEntry(id, type, props, data).ToRecord();
                Out.Write(rec, 0, rec.Length);
                Out.Flush();
                return id;
            }
        }

        /// <summary>
        /// Forces what has been written onto the disk.
        /// </summary>
        public virtual void FlushAndSync() {
            lock (this) {
                if (Out != null) Out.Flush(true);
            }
        }

        public virtual void End() {
            lock (this) {
                if (Out != null) {
                    Out.Flush(true);
                    Out.Close();
                    Out = null;
                }
            }
        }
    }
}
