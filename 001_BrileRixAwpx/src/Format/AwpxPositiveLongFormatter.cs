/*
 * Passes 1 and JLong.MAX_VALUE as the bounds to AwpxLongFormatter, so the lower end starts one
 * above the non-negative variant's 0.
 */
namespace BrileRix.Awpx.Format {
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;

public class AwpxPositiveLongFormatter : AwpxLongFormatter {

public AwpxPositiveLongFormatter () : 
		base (new JLong (1), new JLong (JLong.MAX_VALUE))
{
}

} // end class

} // end namespace
