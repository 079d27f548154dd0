/*
 * Caches precompiled command objects in a JHashMap keyed by a type string, stored through
 * SetPreCompiledCommand and fetched through GetPreCompiledCommand.
 */
using BrileRix.Framework.Util;

namespace BrileRix.DataStore.Broker {
	
	public class StoreCommandCacheImpl {
		
		private JHashMap _precompiledCommand;

		public virtual void SetPreCompiledCommand( string type, object command ) {
			
			 _precompiledCommand.Put( type, command );
			
		}
		
		public virtual object GetPreCompiledCommand( string type ) {
			
			return _precompiledCommand.Get( type );
			
		}
		
        public StoreCommandCacheImpl() {
			
			// The map is created here, so both accessors can be used right after construction.
			_AP_Init();
			
		}
		
		private void _AP_Init() {
			
			_precompiledCommand = new JHashMap();
			
		}
		
	}
	
}
