/*
 * Builds the message log writer for a configuration and formats the startup and
 * configuration-change banners. The writer is created from the configuration's log settings and
 * started before it is returned. The two banners differ only in their wording ("started" or
 * "updated"). Both print a fixed build line and then the configuration, indented by eight spaces.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

using BrileRix.Framework.Lang;
using BrileRix.MsgLog;


namespace BrileRix.TeeFilter {
    public class TeeFilterStartupHelper {
        /// <summary>
        /// Set once by the static constructor from the "line.separator" property. It ends every
        /// banner line.
        /// </summary>
        protected internal static readonly String NL;

        /**
         * NOSTAT - could defer creation till a post, but then the log wouldn't complete
         * after a warm start unless the requests continued in integer multiples
         * of MAX_ENTRIES to enqueue.
         */
        public static MessageLogWriter InitMsgLogWriter(TeeConfig teeConfig) {
            MessageLogWriter tLog = null;
            MessageLogWriterConfig logCfg = teeConfig.GetMsgLogWriterConfig();

            // Both creating and starting the writer can throw IOException. It is rethrown as
            // HttpException with the same message and the original as the inner exception.
            try {
                tLog = MessageLogWriterFactory.Create(logCfg);
                tLog.Start();
            } catch (IOException e) {
                throw new HttpException(e.Message, e);
            }
            return tLog;
        }

        public static String FormatStartMsg(String appName, TeeConfig teeConfig) {
            StringBuilder buf = new StringBuilder();

            buf.Append("BrileRix \"T\"-Filter").Append(" \"").Append(appName).Append("\" started:").Append(NL);
            buf.Append("    build ").Append("3266").Append(" of ").Append("express-vs2005")
                .Append(" (").Append("express_whidbey_beta_1").Append("/").Append("47187")
                .Append(") on ").Append("2005-08-10").Append(NL);
            buf.Append("    The T-Filter has started with the following configuration:").Append(NL);

            // Each configuration line is prefixed with eight spaces, so it nests under the banner
            // header.
            teeConfig.Format(buf, "        ");

            return buf.ToString();
        }

        public static String FormatConfigChangeMsg(String appName, TeeConfig teeConfig) {
            StringBuilder buf = new StringBuilder();

            buf.Append("BrileRix \"T\"-Filter").Append(" \"").Append(appName).Append("\" updated:").Append(NL);
            buf.Append("    build ").Append("3266").Append(" of ").Append("express-vs2005")
                .Append(" (").Append("express_whidbey_beta_1").Append("/").Append("47187")
                .Append(") on ").Append("2005-08-10").Append(NL);
            buf.Append("    The T-Filter is now using the following configuration:").Append(NL);

            teeConfig.Format(buf, "        ");

            return buf.ToString();
        }

        static TeeFilterStartupHelper() {
            NL = JSystem.GetProperty("line.separator");
        }
    }
}
