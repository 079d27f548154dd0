using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
namespace BrileRix.Timerutil
{
	/// <summary>
	/// Appends dates, formatted by an XMLDateTimeFormat, to a string buffer.
	/// </summary>
	public class XMLDateTimeHelper
	{
		private XMLDateTimeHelper() {}
	

		/// <summary>
		/// Writes the date as formatted by df and returns the same buffer it was given, so calls
		/// can be chained.
		/// </summary>
		internal static System.Text.StringBuilder Format(XMLDateTimeFormat df, JDate date, System.Text.StringBuilder sbuf)
		{
			string val = df.Format(date);
			
			sbuf.Append(val);
			return(sbuf);
		}
	}
}
