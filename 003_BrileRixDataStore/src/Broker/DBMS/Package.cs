/*
 * Holds the shared error text manager for the DBMS broker package; the static constructor builds
 * it once, passing the broker package's error manager along with it.
 */
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Broker.DBMS {
    public class Package {
        #region Public Fields
        /// <summary>
        ///   BrileRix - DataStore - DBMS - Error
        /// </summary>
        public static TextManager Errors;

        /// <summary>
        ///   BrileRix - DataStore - DBMS
        /// </summary>
        public const string NAME = "com.brilerix.datastore.broker.dbms";
        #endregion Public Fields

        #region Static Constructor
        static Package() {
            // Any first read of Errors from another class runs this, so the field is set before
            // that read returns.
            Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.DataStore.Broker.Package.Errors, typeof(Package));
        }
        #endregion Static Constructor
    }
}
