using System;

namespace BrileRix.Framework.Util
{
	
	/// <summary>
	/// A dictionary maps keys to values. The dictionary cannot contain duplicate
	/// keys; a given key cannot map to multiple values.
	/// </summary>
	/// <version>1.0</version>
	public abstract class JDictionary
	{
		/// <summary>
		/// Returns an enumeration of the values in this dictionary.
		/// </summary>
		/// <returns>An enumeration of the dictionary values.</returns>
		public abstract IJEnumerator Elements();

		/// <summary>
		/// Returns the value to which the key is mapped in this dictionary.
		/// </summary>
		/// <param name="key">key to look up.</param>
		/// <returns>the value of the specified key.</returns>
		/// <exception cref="System.NullReferenceException">if the key
		/// is null.</exception>
		/// <seealso cref="Hashtable.put"/>
		public abstract Object Get(Object key);

		/// <summary>
		/// Tests if this dictionary maps no keys to values.
		/// </summary>
		/// <returns>true if this dictionary maps no keys to values; false
		/// otherwise.</returns>
		public abstract bool IsEmpty();

		/// <summary>
		/// Returns an enumeration of the keys in this dictionary.
		/// </summary>
		/// <returns>An enumeration of the dictionary keys.</returns>
		public abstract IJEnumerator Keys();

		/// <summary>
		/// Maps the specified key to the specified value in this dictionary.
		/// Neither the key nor the value can be null.
		/// </summary>
		/// <param name="key">the dictionary key.</param>
		/// <param name="val">the value.</param>
		/// <returns>the previous value to which the key was mapped, or null if
		/// the key did not have a previous mapping.</returns>
		/// <exception cref="System.NullReferenceException">if the key or
		/// value is null.</exception>
		/// <seealso cref="object.equals"/>
		/// <seealso cref="object.hashCode"/>
		/// <seealso cref="JDictionary.get"/>
		public abstract Object Put(Object key, Object val);

		/// <summary>
		/// Removes the key (and its corresponding value) from this
		/// dictionary. Does nothing if the key is not present.
		/// </summary>
		/// <param name="key">key that needs to be removed.</param>
		/// <returns>the value to which the key had been mapped in this
		/// dictionary, or null if the key did not have a mapping.</returns>
		/// <exception cref="System.NullReferenceException">if the key
		/// is null.</exception>
		public abstract Object Remove(Object key);

		/// <summary>
		/// Returns the number of entries (distinct keys) in this dictionary.
		/// </summary>
		public abstract int Size();

		/// <summary>
		/// Initializes a new instance of the JDictionary class.
		/// </summary>
		public JDictionary()
		{
		}
	}
}
