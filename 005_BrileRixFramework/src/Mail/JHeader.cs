/*
 * Header whose GetName and GetValue both return null for every instance.
 */
namespace BrileRix.Framework.Mail
{
	public class JHeader
	{
		public JHeader()
		{
		}

        public string GetName() {
            return null;
        }

        public string GetValue() {
            return null;
        }
    }
}
