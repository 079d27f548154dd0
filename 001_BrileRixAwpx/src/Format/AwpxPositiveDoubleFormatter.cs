/*
 * Sets the second and third of AwpxDoubleFormatter's four range slots to 0 and Double.MaxValue and
 * leaves the first and fourth null, the reverse of the non-positive variant.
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

public class AwpxPositiveDoubleFormatter : AwpxDoubleFormatter {

public AwpxPositiveDoubleFormatter () : 
		base (null, new JDouble (0), new JDouble (Double.MaxValue), null)
{
}

} // end class

} // end namespace
