using System;

namespace BrileRix.MsgLog {
    /// <summary>
    /// Entry types and property names shared by the message log writers and readers.
    /// </summary>
    public abstract class MessageLogConstants_Constants {
        public const String REQUEST_ENTRY_TYPE = "REQUEST";
        public const String RESPONSE_ENTRY_TYPE = "RESPONSE";
        /// <summary>
        /// A RESPONSE entry names the id of its REQUEST entry under this property.
        /// </summary>
        public const String REQUEST_ID_PROP = "ap:requestID";
        public const String HTTP_HEADER_PROP_PREFIX = "httpHeader:";
        public static readonly int HTTP_HEADER_PROP_PREFIX_LENGTH = HTTP_HEADER_PROP_PREFIX.Length;
        /// <summary>
        /// Log files are named &lt;logName&gt;.&lt;file number&gt;&lt;LOG_FILE_SUFFIX&gt;.
        /// </summary>
        public const String LOG_FILE_SUFFIX = ".msglog";
        /// <summary>
        /// Writer extension property: entries per file before the writer rotates to a new file.
        /// </summary>
        public const String MAX_ENTRIES_PER_FILE_PROP = "maxEntriesPerFile";
        public const int DEFAULT_MAX_ENTRIES_PER_FILE = 1000;
    }
}
