/*
 * Reader configuration: only the log name, directory and extension properties that
 * MessageLogConfigBase holds, with nothing added.
 */
using System;
using BrileRix.Framework.Util;

namespace BrileRix.MsgLog {
    public class MessageLogReaderConfig : MessageLogConfigBase {
        public MessageLogReaderConfig(String logName, String logLocation, IJMap extProps)
            : base(logName, logLocation, extProps) {
        }
    }
}
