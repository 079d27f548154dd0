/*
 * Converts a value to a requested target type, trying string, JInteger, JLong and JDate in that
 * order and otherwise returning the value unchanged.
 */
using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using BrileRix.DataStore.Util;
using BrileRix.Logging;

namespace BrileRix.DataStore.Data {
	public class DataTypes {
		#region 1.4 Fields
		private static readonly String
			CLASS_NAME = BrileRix.DataStore.Data.Package.NAME + ".DataTypes";
		private static readonly TextManager
			TxtMgr = BrileRix.DataStore.Data.Package.Errors;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		#endregion
		public static object Convert(Type clazz, object value) {
			// The test asks whether clazz can hold the candidate type, so a broad clazz such as
			// object matches here and yields a string. value must not be null in these branches.
			if (clazz.IsAssignableFrom(typeof(String)))   return value.ToString();
			if (clazz.IsAssignableFrom(typeof(JInteger))) return new JInteger(value.ToString());
			if (clazz.IsAssignableFrom(typeof(JLong)))    return new JLong   (value.ToString());
			if (clazz.IsAssignableFrom(typeof(JDate))) {
				if (value is JDate) return value;
				else {
					// A non-date value is read as a long from its text; for example, "1000"
					// becomes new JDate(1000).
					long val = new JLong(value.ToString()).LongValue();
					return new JDate(val);
				}
			}
			return value;
		}
	}
}
