/*
 * Holds the keystore module name as a shared compile-time constant.
 */
namespace BrileRix.Security.Util
{

	public abstract class Keystore_Constants
	{
		public const string KEYSTORE_MODULE_NAME = "com.brilerix.keystore";
	}
}
