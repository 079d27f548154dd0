namespace BrileRix.Awpx.Format {
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Navigation;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.Framework.XML;
using BrileRix.Xmlaccess.Api;

public class AwpxNonPositiveLongFormatter : AwpxLongFormatter {

public AwpxNonPositiveLongFormatter () : 
		base (new JLong (JLong.MIN_VALUE), new JLong (0))
{
}

} // end class

} // end namespace
