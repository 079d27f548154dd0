namespace BrileRix.AgentSec.Keystore {
		/// <summary> An {@link XKeystore} which represents an empty
		/// <code>KeystoreManager</code> instance.
		/// 
		/// </summary>
	public class EmptyKeystore:KeystoreBase {
        /// <summary>
        /// Internal constructor: only code in this assembly can create empty keystores.
        /// </summary>
        internal EmptyKeystore()
        {
		}
	} // EmptyKeystore
}
