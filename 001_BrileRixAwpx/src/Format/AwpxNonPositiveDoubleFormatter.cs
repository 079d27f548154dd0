/*
 * Fills the AwpxDoubleFormatter constructor's four range slots with -Double.MaxValue in the first
 * and 0 in the fourth, leaving the middle two null.
 */
namespace BrileRix.Awpx.Format {
using System;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;

public class AwpxNonPositiveDoubleFormatter : AwpxDoubleFormatter {

public AwpxNonPositiveDoubleFormatter () : 
		base (new JDouble (-Double.MaxValue), null, null, new JDouble (0))
{
}

} // end class

} // end namespace
