using BrileRix.Framework;
using BrileRix.Framework.Lang;
using System;
using System.Reflection;

namespace BrileRix.Util
{
	/// <summary>
	/// Useful object utilities. 
	/// </summary>
	///  
	/// @since   alpha 
	//-------------------------------------------------- 
	public class ObjectUtil
	{

		//---------------------
		// Constants
		//---------------------
		private static readonly string CLASS = typeof(ObjectUtil).FullName;

		private static readonly System.Type[] NO_CLASSES = new System.Type[0];
		private static readonly object[] NO_OBJECTS = new object[0];

		//---------------------
		// Constructor
		//---------------------

		// No constructor needed
		private ObjectUtil()
		{
		}

		//---------------------
		// Public methods
		//---------------------

		/// <summary>
		/// Returns the class name string for the given class.
		/// The class name string is currently the .NET full name,
		/// that is package +  class name, but can change in the future.
		/// </summary>
		public static string GetClassName(System.Type cl)
		{
			return cl.FullName;
		}

		/// <summary>
		/// Instantiate class with empty constructor specified
		/// in className.
		/// </summary>
		public static object Instantiate(string className)
		{
			return Instantiate(className, NO_CLASSES, NO_OBJECTS);
		}

		/// <summary>
		/// Instantiate class with constructor specified
		/// by paramType and initargs in className.
		/// </summary>
		public static object Instantiate(string className, System.Type[] paramTypes, object[] args)
		{

			// Checked first so a mismatch is reported before any type lookup.
			if (args.Length != paramTypes.Length)
			{
				throw new System.ArgumentException("array length mismatch");
			}

			for (int i = 0; i < paramTypes.Length; i++)
			{
				// Primitive parameter types are rejected, so constructors taking value-typed
				// primitives cannot be reached here.
				if (paramTypes[i].IsPrimitive)
				{
					throw new System.ArgumentException("Primitive types not allowed, and parameter " + i + " is a " + paramTypes[i].FullName);
				}
			}

			System.Type cls = ReflectionSupport.ClassForName(className);
			ConstructorInfo constructor = ReflectionSupport.GetConstructor(cls, paramTypes);
			return constructor.Invoke(args);
		}

		//---------------------
		// Hash routines
		//---------------------

		/// <summary>
		/// Returns the hash code for an object.
		/// <p/>
		/// This can be used to combine hash codes after finding the individual
		/// hash codes for each element of a compound object (such as a struct)
		/// </summary>
		/// <param name="next"> first field </param>
		/// <param name="previous"> initial value </param>
		/// <returns> combined hash code </returns>
		public static int HashCode(object next, int previous)
		{
			// Multiply-by-31 chaining; combining 1 then 2 from 0 gives 31*1+2 = 33. Overflow wraps
			// silently in unchecked code.
			int temp = 31 * previous;
			if (next != null)
			{
				// A null field adds nothing, so a null and a zero hash give the same result.
				temp += next.GetHashCode();
			}
			return temp;
		}

		/// <summary>
		/// Returns the hash code for a byte value.
		/// <p/>
		/// This can be used to combine hash codes after finding the individual
		/// hash codes for each element of a compound object (such as a struct)
		/// </summary>
		/// <param name="next"> first field </param>
		/// <param name="previous"> initial value </param>
		/// <returns> combined hash code </returns>
		public static int HashCode(byte next, int previous)
		{
			// The byte is sign-extended, so 0xFF adds -1, not 255.
			return 31 * previous + (sbyte)next;
		}

		/// <summary>
		/// Returns the hash code for a char value.
		/// <p/>
		/// This can be used to combine hash codes after finding the individual
		/// hash codes for each element of a compound object (such as a struct)
		/// </summary>
		/// <param name="next"> first field </param>
		/// <param name="previous"> initial value </param>
		/// <returns> combined hash code </returns>
		public static int HashCode(char next, int previous)
		{
			return 31 * previous + next;
		}

		/// <summary>
		/// Returns the hash code for an int value.
		/// <p/>
		/// This can be used to combine hash codes after finding the individual
		/// hash codes for each element of a compound object (such as a struct)
		/// </summary>
		/// <param name="next"> first field </param>
		/// <param name="previous"> initial value </param>
		/// <returns> combined hash code </returns>
		public static int HashCode(int next, int previous)
		{
			return 31 * previous + next;
		}

		/// <summary>
		/// Returns the hash code for a long value.
		/// <p/>
		/// This can be used to combine hash codes after finding the individual
		/// hash codes for each element of a compound object (such as a struct)
		/// </summary>
		/// <param name="next"> first field </param>
		/// <param name="previous"> initial value </param>
		/// <returns> combined hash code </returns>
		public static int HashCode(long next, int previous)
		{
			// Folds the high 32 bits onto the low ones; the unsigned shift keeps negative values
			// from smearing sign bits.
			int temp = (int)(next ^ Support.UnsignedRightShift(next, 32));
			return 31 * previous + temp;
		}

		/// <summary>
		/// Indicates whether two objects are equal.
		/// <p/>
		/// Handles nulls on either side.
		/// </summary>
		/// <param name="one"> the first object. </param>
		/// <param name="two"> the object with which to compare. </param>
		/// <returns> <code>true</code> if both are null or the first equals
		/// the second; <code>false</code> otherwise. </returns>
		public static bool Equals2(object one, object two)
		{
			// Reference equality first covers two nulls and the same object; after that one must
			// be non-null to call Equals.
			return (one == two) || ((one != null) && one.Equals(two));
		}

		//---------------------
		// Local methods
		//---------------------

		/// <summary>
		/// This method returns true if the code is running on a .NET framework
		/// </summary>
		public static bool IsDotNet()
		{
			// Throws if the os.arch property is unset, because Equals is called on its result.
			if (JSystem.GetProperty("os.arch").Equals(".NET"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// This method returns a string representation of the exception tt
		/// If tt is null a null reference exception is thrown
		/// </summary>
		public static string ExcToString(System.Exception tt)
		{
			// NOTE:  The 'tt' exception cannot be null
			return "" + tt.GetType().FullName + ": " + tt.Message;
		}

		/// <summary>
		/// Returns the name of the method calling this one.
		/// For use in error messages.
		/// </summary>
		public static string GetCallingMethodName()
		{
			// Filters out this class's own frames so the name is that of the first caller outside
			// ObjectUtil.
			return GetCallingMethodName(CLASS);
		}

		/// <summary>
		/// Returns the name of the method calling this one.
		/// For use in error messages.
		/// </summary>
		public static string GetCallingMethodName(string classFilter)
		{
			StackElement[] stack = StackTrace.GetStackElements();
			int pos = StackTrace.FirstFrameAfter(classFilter, stack);
			// A negative position means no frame follows the filtered class.
			if (pos < 0)
			{
				return "(unknown method)";
			}
			// return the method name of the first frame after the filtered class
			return stack[pos].GetMethodName();
		}

		/// <summary>
		/// Returns a new UnsupportedOperationException in the class klass.
		/// This method reflects on the stack to add the calling method name
		/// to the exception message.
		/// </summary>
		public static System.NotSupportedException UnsupportedOperation(string klass)
		{
			string method = GetCallingMethodName();
			return new System.NotSupportedException("method " + method + " is unsupported on class " + klass);
		}

		/// <summary>
		/// Returns a new UnsupportedOperationException in the object o.
		/// This method reflects on the stack to add the calling method name
		/// to the exception message.
		/// </summary>
		public static System.NotSupportedException UnsupportedOperation(object o)
		{
			// Throws for a null object.
			string klass = o.GetType().FullName;
			string method = GetCallingMethodName();
			return new System.NotSupportedException("method " + method + " is unsupported on class " + klass);
		}
	}
}
