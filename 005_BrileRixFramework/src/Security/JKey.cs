/*
 * Base key type: encoding and format always return null, and algorithm is null unless overridden.
 */
namespace BrileRix.Framework.Security
{
    public class JKey 
	{
		public JKey()
		{

		}

		public byte[] GetEncoded() 
		{
			return null;
		}

		public string GetFormat()
		{
			return null;
		}

		public virtual string GetAlgorithm()
		{
			return null;
		}
	}
}
