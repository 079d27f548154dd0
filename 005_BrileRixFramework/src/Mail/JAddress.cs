/*
 * Holds one address string, which ToString returns unchanged; it is null when built with the
 * protected constructor.
 */
namespace BrileRix.Framework.Mail
{
	public class JAddress
	{
        private string theAddress = null;
		
		protected JAddress ()
		{
		}
		
        public JAddress (string addr) {
            theAddress = addr;
        }

        public override string ToString () {
            return theAddress;
        }
	}
}
