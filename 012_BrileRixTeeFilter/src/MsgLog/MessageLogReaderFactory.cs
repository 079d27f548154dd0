using System;
using BrileRix.Util;

namespace BrileRix.MsgLog {
    /// <summary>
    /// Creates the reader the configuration names: the built-in file log reader when no class is
    /// set, else that class, built with a constructor taking the configuration.
    /// </summary>
    public class MessageLogReaderFactory {
        public static MessageLogReader Create(MessageLogReaderConfig cfg) {
            String implClass = cfg.GetImplClass();
            if (implClass == null || implClass.Length == 0) {
                return new MessageLogReader(cfg);
            }
            try {
                return (MessageLogReader) ObjectUtil.Instantiate(implClass, new Type[] {typeof(MessageLogReaderConfig)}, new object[] {cfg});
            } catch (Exception e) {
                throw new MessageLogRuntimeException("Cannot create the message log reader " + implClass + ": " + e.Message, e);
            }
        }
    }
}
