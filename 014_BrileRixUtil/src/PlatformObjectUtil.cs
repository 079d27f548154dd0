using System;

namespace BrileRix.Util
{
	/// <summary>
	/// class javacompat to provide native platform support for standard java lang classes.
	/// Generally, the mapping is provided implicitly by the underlying implementation;
	/// the helpers here provide explicit boxing, unboxing and exception formatting.
	/// </summary>
	public class PlatformObjectUtil
	{
		 //-- BOX/UNBOX Semantics

		public static object Box(object o) {                                    return o;}
		/// <summary>
		/// These casts unbox only the exact boxed type: a boxed int passed to UnboxLong throws
		/// InvalidCastException. A null argument throws NullReferenceException.
		/// </summary>
		public static bool   UnboxBoolean(object o) {   return   (bool) o;
		}
		public static byte   UnboxByte(object o) {              return   (byte) o;      }
		public static char   UnboxChar(object o) {              return   (char) o;      }
		public static double UnboxDouble(object o) {    return (double) o;      }
		public static float  UnboxFloat(object o) {             return   (float) o;     }
		public static int    UnboxInt(object o) {               return    (int) o;                }
		public static long   UnboxLong(object o) {              return   (long) o;      }
		public static short  UnboxShort(object o) {             return  (short) o;      }

		/// <summary>
		/// Print Throwable t's class name and message, if any.
		/// @since 5.0
		/// </summary>
		public static string ToString(Exception t) {
			// t must not be null. For example, an InvalidOperationException("bad") gives
			// "System.InvalidOperationException: bad".
			return t.GetType().FullName + ": " + t.Message;
		}
	}
}
