/*
 * Key subtype with no state of its own; all of its getters return null.
 */
namespace BrileRix.Framework.Security
{
    public class JSecretKey : JKey
	{
		public JSecretKey()
		{
		}

	}
}
