/*
 * Static helpers that give Java semantics to this code: byte and char array casts, the unsigned
 * right shift (Java >>>) for int and long with its compound-assignment forms, and Java-style text
 * for bool and null. The private constructor keeps the class from being instantiated.
 */
namespace BrileRix.Framework {
	/// <summary>
	/// Description of Support.
	/// </summary>
	public sealed class Support {
		private Support() {
		}  

    #region Casting Methods
		/// <summary>
		/// Each char keeps only its low 8 bits, with no encoding: 'A' (0x41) stays 0x41 and U+0100
		/// becomes 0. CharArray widens bytes back the same way, and null gives null.
		/// </summary>
		public static byte[] ByteArray(char[] source) {
			if(source == null) return null;
			byte[] newArr = new byte[source.Length];
			for(int i = 0; i < source.Length; i++)
				newArr[i] = (byte)source[i];
			return newArr;
		}

		public static char[] CharArray(byte[] source) {
			if(source == null) return null;
			char[] newArr = new char[source.Length];
			for(int i = 0; i < source.Length; i++)
				newArr[i] = (char)source[i];
			return newArr;
		}
    #endregion

    #region Operators
		public static int UnsignedRightShift(int left, int right)
		{
			if(left >= 0) return left >> right;
			// For a negative left, adding 2 << ~right clears the sign-extended top bits. C# masks
			// an int shift count to 5 bits, so ~right acts as 31 - right and the term is 2^(32 -
			// right), wrapping. For example, -8 shifted by 1 gives -4 + int.MinValue = 2147483644
			// (0x7FFFFFFC), and a shift of 0 adds 0.
			return (left >> right) + (2 << ~right);
		}

		public static int UnsignedRightShift(int left, long right)
		{
			return UnsignedRightShift(left, (int)right);
		}

		public static long UnsignedRightShift(long left, int right)
		{
			if(left >= 0L) return left >> right;
			return (left >> right) + (2L << ~right);
		}

		public static long UnsignedRightShift(long left, long right)
		{
			return UnsignedRightShift(left, (int)right);
		}

		public static int AssignUnsignedRightShift(ref byte left, int right)
		{
			int res = UnsignedRightShift(left, right);
			left = (byte)res;
			return res;
		}

		public static int AssignUnsignedRightShift(ref byte left, long right)
		{
			int res = UnsignedRightShift(left, (int)right);
			left = (byte)res;
			return res;
		}

		public static int AssignUnsignedRightShift(ref short left, int right)
		{
			// A short is widened to int with its sign, so the shift is 32-bit and the cast back
			// keeps the low 16 bits. For example, -1 shifted by 4 returns 0x0FFFFFFF but leaves
			// left at -1, as in Java.
			int res = UnsignedRightShift(left, right);
			left = (short)res;
			return res;
		}

		public static int AssignUnsignedRightShift(ref short left, long right)
		{
			int res = UnsignedRightShift(left, (int)right);
			left = (short)res;
			return res;
		}

		public static int AssignUnsignedRightShift(ref char left, int right)
		{
			int res = UnsignedRightShift(left, right);
			left = (char)res;
			return res;
		}

		public static int AssignUnsignedRightShift(ref char left, long right)
		{
			int res = UnsignedRightShift(left, (int)right);
			left = (char)res;
			return res;
		}

		public static int AssignUnsignedRightShift(ref int left, int right)
		{
			left = UnsignedRightShift(left, right);
			return left;
		}

		public static int AssignUnsignedRightShift(ref int left, long right)
		{
			left = UnsignedRightShift(left, (int)right);
			return left;
		}

		public static long AssignUnsignedRightShift(ref long left, int right)
		{
			left = UnsignedRightShift(left, right);
			return left;
		}

		public static long AssignUnsignedRightShift(ref long left, long right)
		{
			left = UnsignedRightShift(left, (int)right);
			return left;
		}
    #endregion

		#region String formatting helpers
		/// <summary>
		/// Gives lowercase text, whereas bool.ToString() gives "True" or "False".
		/// </summary>
		public static string ToString(bool o) {
			return (o ? "true" : "false");
		}
		
		public static string ToString(object o) {
			return ((o == null) ? "null" : o.ToString());
		}
		#endregion
	}
}
