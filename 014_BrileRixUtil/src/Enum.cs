namespace BrileRix.Util
{
	using System;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;

	/// <summary>
	/// The Enum is a base class for creating typesafe, forward bakable set of constants.  Subclass
	/// this class for each set of Enum objects you need to create.  By definition there should 
	/// only be one instance of each enum object constructed per process.
	/// </summary>
	public class Enum
	{
		/// <summary>
		/// Registries keyed first by the runtime type, so constants of different subclasses may
		/// share names and values.
		/// </summary>
		private static IJMap _enumMapsByValue = new JHashMap();
		private static IJMap _enumMapsByName = new JHashMap();

		private string _name;
		private int _value;

		protected internal Enum(string name, int value)
		{
			_name = name;
			_value = value;
			// Registration happens in the base constructor, before any subclass constructor body
			// runs; a duplicate throws after the name map is already updated, leaving a partial
			// entry.
			AddEnumByName();
			AddEnumByValue();
		}

		private void AddEnumByName()
		{
			lock (_enumMapsByName)
			{
				IJMap enums = (IJMap) _enumMapsByName.Get(GetType());
				if (enums == null)
				{
					enums = new JHashMap();
					_enumMapsByName.Put(GetType(), enums);
				}
				// Put returns the previous mapping, so a non-null result means this name was
				// already used within the same type.
				if (enums.Put(GetName(), this) != null)
				{
					throw new System.SystemException("Duplicate enum declaration by name: " + this);
				}
			}
		}

		private void AddEnumByValue()
		{
			lock (_enumMapsByValue)
			{
				IJMap enums = (IJMap) _enumMapsByValue.Get(GetType());
				if (enums == null)
				{
					enums = new JHashMap();
					_enumMapsByValue.Put(GetType(), enums);
				}
				// Values are boxed in JInteger so they can serve as map keys; equal ints map to
				// the same entry.
				if (enums.Put(new JInteger(GetValue()), this) != null)
				{
					throw new System.SystemException("Duplicate enum declaration by value: " + this);
				}
			}
		}

		/// <summary>
		/// Gets the symbilic name of this enum.
		/// </summary>
		/// <returns> the symbilic name of this enum </returns>
		public virtual string GetName()
		{
			return _name;
		}

		/// <summary>
		/// Gets the integer value of this enum.
		/// </summary>
		/// <returns> the integer value of this enum </returns>
		public virtual int GetValue()
		{
			return _value;
		}

		/// <summary>
		/// Determines if an enum object is equal to this object.  The runtime type
		/// of the passed object must equal the runtime type of this enum, and the
		/// integer values must match.
		/// </summary>
		/// <param name="obj"> object that should be an enum, no validation perform </param>
		/// <returns> true if enum is equal to this object </returns>
		public override bool Equals(object obj)
		{
			// A null argument throws here rather than returning false, and subclasses of a
			// subclass never equal their parent type.
			Type thatType = obj.GetType();
			if (GetType().Equals(thatType))
			{
				int thatValue = ((Enum) obj).GetValue();
				return _value == thatValue;
			}
			return false;
		}

		/// <summary>
		/// Gets the hashcode of this object.
		/// </summary>
		/// <returns> the opaque hashcode </returns>
		public override int GetHashCode()
		{
			// The value is used as the hash, consistent with Equals comparing values within one
			// type.
			return _value;
		}

		/// <summary>
		/// The toString() implementation.  It is used for debugging only.
		/// </summary>
		/// <returns> a string representation of this enum </returns>
		public override string ToString()
		{
			return GetType().FullName + "[" + GetName() + "," + GetValue() + "]";
		}

		/// <summary>
		/// Gets an enum from an enum class identified by the name.  This method
		/// does not load any classes nor initialize any static initializers.  Therefore,
		/// if the enum class hasn't already been loaded and the enums created then
		/// nothing is returned.
		/// </summary>
		/// <param name="enumClass"> the type of the enum </param>
		/// <param name="name"> a symblic identifier of the enum constant </param>
		/// <returns> the enum matching by class and name or null if not found </returns>
		public static Enum Get(Type enumClass, string name)
		{
			// Lookup matches the exact runtime type; passing a base type does not find constants
			// of its subclasses.
			IJMap enums = (IJMap) _enumMapsByName.Get(enumClass);
			if (enums != null)
			{
				return (Enum) enums.Get(name);
			}
			return null;
		}

		/// <summary>
		/// Gets an enum from an enum class identified by the integer value.  This method
		/// does not load any classes nor initialize any static initializers.  Therefore,
		/// if the enum class hasn't already been loaded and the enums created then
		/// nothing is returned.
		/// </summary>
		/// <param name="enumClass"> the type of the enum </param>
		/// <param name="value"> an integer constant for this enum </param>
		/// <returns> the enum matching by class and value or null if not found </returns>
		public static Enum Get(Type enumClass, int value)
		{
			IJMap enums = (IJMap) _enumMapsByValue.Get(enumClass);
			if (enums != null)
			{
				return (Enum) enums.Get(new JInteger(value));
			}
			return null;
		}
	}
}
