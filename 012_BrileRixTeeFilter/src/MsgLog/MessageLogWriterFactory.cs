using System;
using BrileRix.Util;

namespace BrileRix.MsgLog {
    /// <summary>
    /// Creates the writer the configuration names: the built-in file log when no class is set,
    /// else that class, built with a constructor taking the configuration.
    /// </summary>
    public class MessageLogWriterFactory {
        public static MessageLogWriter Create(MessageLogWriterConfig cfg) {
            String implClass = cfg.GetImplClass();
            if (implClass == null || implClass.Length == 0) {
                return new MessageLogWriter(cfg);
            }
            try {
                return (MessageLogWriter) ObjectUtil.Instantiate(implClass, new Type[] {typeof(MessageLogWriterConfig)}, new object[] {cfg});
            } catch (Exception e) {
                throw new MessageLogRuntimeException("Cannot create the message log writer " + implClass + ": " + e.Message, e);
            }
        }
    }
}
