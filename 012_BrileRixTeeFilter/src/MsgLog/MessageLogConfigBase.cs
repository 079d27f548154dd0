using System;
using System.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.MsgLog {
    /// <summary>
    /// What a message log reader and writer share: the log's name, the directory that holds its
    /// files, the implementation class (null for the built-in file log) and extension properties.
    /// </summary>
    public abstract class MessageLogConfigBase {
        private String LogName;
        private String LogLocation;
        private String ImplClass;
        private IJMap ExtProps;

        protected MessageLogConfigBase(String logName, String logLocation, IJMap extProps) {
            LogName = logName;
            LogLocation = logLocation;
            ExtProps = (extProps == null) ? new JHashMap() : extProps;
        }

        public virtual String GetLogName() {
            return LogName;
        }

        public virtual String GetLogLocation() {
            return LogLocation;
        }

        public virtual String GetImplClass() {
            return ImplClass;
        }

        public virtual void SetImplClass(String implClass) {
            ImplClass = implClass;
        }

        public virtual IJMap GetExtProps() {
            return ExtProps;
        }

        /// <summary>
        /// The integer extension property, or the default when it is absent or empty.
        /// </summary>
        public virtual int GetIntExtProp(String name, int defaultValue) {
            String val = (String) ExtProps.Get(name);
            return (val == null || val.Trim().Length == 0) ? defaultValue : JInteger.ParseInt(val.Trim());
        }

        /// <summary>
        /// The file holding the entries with the given file number.
        /// </summary>
        public virtual String GetLogFilePath(int fileNum) {
            return Path.Combine(LogLocation, LogName + "." + fileNum.ToString("D6") + MessageLogConstants_Constants.LOG_FILE_SUFFIX);
        }

        /// <summary>
        /// The numbers of this log's files in the log directory, in ascending order.
        /// </summary>
        public virtual int[] GetLogFileNumbers() {
            if (!Directory.Exists(LogLocation)) return new int[0];
            String prefix = LogName + ".";
            String[] files = Directory.GetFiles(LogLocation, prefix + "*" + MessageLogConstants_Constants.LOG_FILE_SUFFIX);
            JArrayList nums = new JArrayList();
            for (int i = 0; i < files.Length; i++) {
                String name = Path.GetFileName(files[i]);
                String num = name.Substring(prefix.Length, name.Length - prefix.Length - MessageLogConstants_Constants.LOG_FILE_SUFFIX.Length);
                int n;
                if (Int32.TryParse(num, out n)) nums.Add(n);
            }
            int[] result = new int[nums.Size()];
            for (int i = 0; i < result.Length; i++) result[i] = (int) nums.Get(i);
            Array.Sort(result);
            return result;
        }
    }
}
