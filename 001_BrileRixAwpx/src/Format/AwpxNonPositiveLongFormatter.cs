/*
 * Passes JLong.MIN_VALUE and 0 as the two bounds to AwpxLongFormatter, mirroring the non-negative
 * variant's 0 and JLong.MAX_VALUE.
 */
namespace BrileRix.Awpx.Format {
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;

public class AwpxNonPositiveLongFormatter : AwpxLongFormatter {

public AwpxNonPositiveLongFormatter () : 
		base (new JLong (JLong.MIN_VALUE), new JLong (0))
{
}

} // end class

} // end namespace
