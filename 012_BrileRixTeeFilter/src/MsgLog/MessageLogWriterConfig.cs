/*
 * Carries a writer's log name, location and extension properties into the shared base
 * configuration.
 */
using System;
using BrileRix.Framework.Util;

namespace BrileRix.MsgLog {
    public class MessageLogWriterConfig : MessageLogConfigBase {
        public MessageLogWriterConfig(String logName, String logLocation, IJMap extProps)
            : base(logName, logLocation, extProps) {
        }
    }
}
