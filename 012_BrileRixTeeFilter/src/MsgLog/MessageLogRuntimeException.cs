using System;

namespace BrileRix.MsgLog {
    /// <summary>
    /// Unchecked failure of a message log: a reader or writer class that cannot be created, a
    /// position that cannot be used, or an entry that cannot be replayed.
    /// </summary>
    [Serializable]
    public class MessageLogRuntimeException : SystemException {
        public MessageLogRuntimeException(String msg) : base(msg) {
        }

        public MessageLogRuntimeException(String msg, Exception cause) : base(msg, cause) {
        }
    }
}
