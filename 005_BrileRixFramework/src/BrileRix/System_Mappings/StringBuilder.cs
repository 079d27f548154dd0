using System;
using System.Text;

namespace BrileRix.System_Mappings
{
	/// <summary>
	/// Java-style StringBuffer methods mapped onto System.Text.StringBuilder.
	/// </summary>
	public class StringBuilder
	{
		public StringBuilder()
		{
		}

		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">the target StringBuilder object</param>
		/// <param name="arg1">value to append</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0,int arg1)
		{
			// Each append maps ArgumentOutOfRangeException to IndexOutOfRangeException to match
			// Java's index exceptions, keeping the inner cause.
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">value to append</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0,char arg1)
		{
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">value to append</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0, double arg1)
		{
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">array of characters to append</param>
		/// <param name="arg2">starting position in arg1</param>
		/// <param name="arg3">number of characters to append</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0, char[] arg1, int arg2, int arg3)
		{
			// Start and count must stay inside arg1; if they do not, the mapped
			// IndexOutOfRangeException is thrown.
			try{return arg0.Append(arg1,arg2,arg3);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">array of character data appended to the value of the StringBuilder.</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0, char[] arg1)
		{
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">value to be appended to the StringBuilder.</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0, float arg1)
		{
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">value to be appended to the StringBuilder.</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0, string arg1)
		{
			// A null string adds nothing here, where Java would append "null".
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">StringBuilder object to append</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0, System.Text.StringBuilder arg1)
		{
			// The builder is appended through its string value, so arg0 may also be arg1.
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Appends the specified value to the end of the specified StringBuilder object.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">value to be appended</param>
		/// <returns>A reference to the target StringBuilder after the append operation has completed.</returns>
		public static System.Text.StringBuilder append(System.Text.StringBuilder arg0, long arg1)
		{
			try{return arg0.Append(arg1);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Inserts into the StringBuilder the string representation of a specified
		/// double-precision floating-point number.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">value to be inserted into the StringBuilder.</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, double arg2)
		{
			// Position must be between 0 and the current length; outside that range the mapped
			// IndexOutOfRangeException is thrown.
			try{return arg0.Insert(arg1,arg2);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Inserts into the StringBuilder the string representation of a specified array of Unicode characters.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">value to be inserted into the StringBuilder.</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, char[] arg2)
		{
			try{return arg0.Insert(arg1,arg2);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Insert into the StringBuilder the string representation of a specified
		/// single-precision floating-point number.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">value to be inserted into the StringBuilder.</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, float arg2)
		{
			try{return arg0.Insert(arg1,arg2);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Inserts into the StringBuilder the string representation of a specified
		/// subarray of Unicode characters.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">character arrary to insert into this instance.</param>
		/// <param name="arg3">starting index within the arg2 array</param>
		/// <param name="arg4">number of elements from arg2 to insert</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, char[] arg2, int arg3, int arg4)
		{
			// Both the insert position and the range arg3 to arg3 + arg4 inside arg2 are checked,
			// and either failing gives IndexOutOfRangeException.
			try{return arg0.Insert(arg1,arg2,arg3,arg4);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Inserts into the StringBuilder the string representation of a specified
		/// 64-bit signed integer.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">value to be inserted into the StringBuilder.</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, long arg2)
		{
			try{return arg0.Insert(arg1,arg2);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}

		/// <summary>
		/// Inserts into the StringBuilder the string representation of a specified
		/// 32-bit signed integer.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">value to be inserted into the StringBuilder.</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, int arg2)
		{
			try{return arg0.Insert(arg1,arg2);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Inserts into the StringBuilder the string representation of a specified
		/// Unicode character.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">value to be inserted into the StringBuilder.</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, char arg2)
		{
			try{return arg0.Insert(arg1,arg2);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
		
		/// <summary>
		/// Inserts a specified string into the StringBuilder.
		/// </summary>
		/// <param name="arg0">target StringBuilder</param>
		/// <param name="arg1">position at which to insert </param>
		/// <param name="arg2">value to be inserted into the StringBuilder.</param>
		/// <returns>A reference to this instance after the insert operation has completed.</returns>
		public static System.Text.StringBuilder insert(System.Text.StringBuilder arg0, int arg1, string arg2)
		{
			try{return arg0.Insert(arg1,arg2);}
			catch(ArgumentOutOfRangeException e)
			{
				throw new IndexOutOfRangeException(e.Message, e.InnerException);
			}	
		}
	}
}
