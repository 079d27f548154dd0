using BrileRix.Logging;
using BrileRix.Products.Deved.Ui.Util;

namespace BrileRix.Products.Deved.Model.Impl
{
    /// <summary>
    /// <para>The DevedLog provides static wrappers on standard Logging APIs with the Dict of the
    /// logger which is equal to the package name.</para>
    /// </summary>
    [System.Serializable]
    public class KomLogger
    {
        /// <summary>
        /// Access current Logging level
        /// </summary>
        public static bool IsFine()
        {
            // Forwards to DevedLogger, so level checks here always match that logger's
            // configuration.
            return DevedLogger.IsFine();
        }

        /// <summary>
        /// Access current Logging level
        /// </summary>
        public static bool IsFiner()
        {
            return DevedLogger.IsFiner();
        }

        /// <summary>
        /// Access current Logging level
        /// </summary>
        public static bool IsFinest()
        {
            return DevedLogger.IsFinest();
        }

        /// <summary>
        /// Gets the AP Logging Dict for DevedLog
        /// </summary>
        public static Logger GetLogger()
        {
            // Returns the same logger DevedLogger uses, so output from both classes goes to one
            // place.
            return DevedLogger.GetLogger();
        }

        /// <summary>
        /// Used internally to determine if Logging object is loggable
        /// </summary>
        /// <param name="level">Level to query</param>
        /// <returns>true if logging for the passed in level is active</returns>
        private static bool IsLoggable(Level level)
        {
            // Private and unused within this class; it only forwards the level query to
            // DevedLogger.
            return DevedLogger.IsLoggable(level);
        }

        /// <summary>
        /// Private constructor: every member is static, so instances are never created.
        /// </summary>
        private KomLogger()
        {
        }
    }
}
