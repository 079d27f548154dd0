/*
 * Static access point to the application logger, which is fetched afresh by a fixed name through
 * AwpxLoggerUtil on each call. Level checks delegate to that logger, and GetMemoryLogHandler finds
 * the in-memory handler among the handlers attached to it.
 */
using System;

using BrileRix.Awpx.Utils;
using BrileRix.Logging;

namespace BrileRix.Products.Deved.Ui.Util
{
    [Serializable]
    public class DevedLogger
    {
        /// <summary>
        /// Private so that the class is used only through its static members.
        /// </summary>
        private DevedLogger() {
        }

        public static bool IsFine() {
            return IsLoggable(Level.FINE);
        }

        public static bool IsFiner() {
            return IsLoggable(Level.FINE);
        }

        public static bool IsFinest() {
            return IsLoggable(Level.FINE);
        }

        /**
        * Returns the application logger
        */
        public static Logger GetLogger() {
            return AwpxLoggerUtil.GetApplicationLogger("apexpress");
        }

        public static DevedInMemoryLogHandler GetMemoryLogHandler() {
            Logger logger = GetLogger();
            Handler[] handlers = logger.GetHandlers();

            // Returns the first attached DevedInMemoryLogHandler, or null when none is attached.
            for (int i=0; i < handlers.Length; i++)
                if (handlers[i] is DevedInMemoryLogHandler)
                    return (DevedInMemoryLogHandler)handlers[i];

            return null;
        }

        /**
         * Determine if the specified level is currently loggable
         */
        public static bool IsLoggable(Level level) {
            return GetLogger().IsLoggable(level);
        }
    }
}
