using System;
using BrileRix.Framework.Lang;
using System.Reflection;

namespace BrileRix.Awpx.Framework.View
{
	/// <summary>This class models a Tag Library DefinedConstant.</summary>
	public class DefinedConstant
	{
		/// <summary>The constant identifier.</summary>
		private System.String Id;
		/// <summary>The name of the class containing the constant value.</summary>
		private System.String Classname;
		/// <summary>The constant value.</summary>
		private System.String ConstantValue;

		public DefinedConstant()
		{
		}
		
		/// <summary>Gets the identifier of this constant.</summary>
		public virtual System.String GetId()
		{
			return Id;
		}
		
		/// <summary>Sets the identifier of this constant.</summary>
		public virtual void SetId(System.String value)
		{
			Id = value;
		}
		
		/// <summary>Gets the name of the class that defines this constant.</summary>
		public virtual System.String GetClassname()
		{
			return Classname;
		}
		
		/// <summary>Sets the name of the class that defines this constant.</summary>
		public virtual void SetClassname(System.String value)
		{
			Classname = value;
		}
		
		/// <summary>Extracts the constant value from the class file.</summary>
		public virtual void ExtractValue()
		{
			// Looks up a public static String field named Id on the class named Classname and
			// caches its value for GetValue.
			try
			{
				System.Type classClass = BrileRix.Framework.Lang.ReflectionSupport.ClassForName(Classname);
				System.Reflection.FieldInfo constantField = BrileRix.Framework.Lang.ReflectionSupport.GetField(classClass, Id);
				
				// A null target reads a static field; an instance field, or a value that is not a
				// string, ends in the exception below.
				System.Object constantObj = BrileRix.Framework.Lang.ReflectionSupport.GetFieldValue(constantField, null);
				// A null field value is not a string, so it is also reported as a missing public
				// static String.
				if (constantObj is System.String)
					ConstantValue = (System.String) constantObj;
				else
					throw new TagEngineException("Constant '" + BrileRix.Framework.Support.ToString(Id) + "' can't be evaluated because class '" + BrileRix.Framework.Support.ToString(Classname) + "' has no public static String named '" + BrileRix.Framework.Support.ToString(Id) + "'");
			}
			catch (System.Reflection.ReflectionTypeLoadException)
			{
				throw new TagEngineException("Constant '" + BrileRix.Framework.Support.ToString(Id) + "' can't be evaluated because class '" + BrileRix.Framework.Support.ToString(Classname) + "' was not found");
			}
			catch (BrileRix.Framework.Lang.JNoSuchFieldException)
			{
				throw new TagEngineException("Constant '" + BrileRix.Framework.Support.ToString(Id) + "' can't be evaluated because class '" + BrileRix.Framework.Support.ToString(Classname) + "' has no public field named '" + BrileRix.Framework.Support.ToString(Id) + "'");
			}
			catch (System.MemberAccessException)
			{
				throw new TagEngineException("Constant '" + BrileRix.Framework.Support.ToString(Id) + "' can't be evaluated because field named '" + BrileRix.Framework.Support.ToString(Id) + "' is not accessible");
			}
		}
		/// <summary>Gets the constant value.</summary>
		public virtual System.String GetValue()
		{
			// Null until ExtractValue has run successfully.
			return ConstantValue;
		}
	}
}
