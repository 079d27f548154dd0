/*
 * Names this namespace and creates its error-text manager, chained to the parent broker package's
 * Errors.
 */
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Broker.XML {
	
	public class Package {
		
		public const string NAME = "com.brilerix.datastore.broker.xml";

        public static TextManager Errors = TextManager.GetTextManager( NAME, "Error", BrileRix.DataStore.Broker.Package.Errors, typeof( Package ) );
		
	}
}
