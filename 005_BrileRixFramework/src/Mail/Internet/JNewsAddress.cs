/*
 * News address type whose Parse returns null for every input.
 */
namespace BrileRix.Framework.Mail.Internet
{
	public class JNewsAddress : JAddress
	{
		protected JNewsAddress() : base() {
		}

        public static JNewsAddress [] Parse(string s) {
            return null;
        }
	}
}
