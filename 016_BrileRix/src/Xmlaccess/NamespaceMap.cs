using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Xmlaccess
{
	/// <summary>
	/// Concrete implementation of a NamespaceResolver based on a hash data structure.
	/// </summary>
	/// <seealso cref="NamespaceResolver"/>
	///
	public class NamespaceMap : NamespaceResolver
	{
		/// <summary>
		/// Holds prefix-to-URI pairs. Equals, GetHashCode and ToString all defer to this map, so
		/// two NamespaceMaps holding equal maps compare equal and hash alike.
		/// </summary>
		private IJMap Resolutions;

		virtual public System.String Add(System.String prefix, System.String uri)
		{
			return (System.String) Resolutions.Put(prefix, uri);
		}

		virtual public System.String Remove(System.String prefix)
		{
			return (System.String) Resolutions.Remove(prefix);
		}

		virtual public IJSet All()
		{
			return new JHashSet(Resolutions.EntrySet());
		}

		/// <summary>
		/// Required by NamespaceResolver. Given a prefix 
		/// return the associated namespace URI.
		/// </summary>
		///
		/// <param name="prefix">	XML prefix	[eg. xsd or wsdl]
		/// </param>
		///
		public override System.String GetNamespaceForPrefix(System.String prefix)
		{
			return (System.String) Resolutions.Get(prefix);
		}



		/// <summary>
		/// See parent comment.
		/// </summary>
		///
		public override IJIterator GetMappings()
		{
			// Iterates over the set returned by All. Its items are the map's entries, not bare
			// prefixes.
			return All().Iterator();
		}


		/// <summary>
		/// Flags whether the o parameter is a NamespaceMap with an identical backing map.
		///
		/// </summary>
		/// <returns>	true iff o is a NamespaceMap with a backing map that is .Equals(Resolutions)
		///
		/// </returns>
		public  override bool Equals(System.Object o)
		{
			if (!(o is NamespaceMap))
			{
				return false;
			}
			return ((NamespaceMap) o).Resolutions.Equals(Resolutions);
		}


		/// <summary>
		/// Returns the hashCode of the backing map.
		///
		/// </summary>
		/// <returns>	Resolutions.GetHashCode()
		///
		/// </returns>
		public override int GetHashCode()
		{
			return Resolutions.GetHashCode();
		}


		/// <summary>
		/// Returns the toString value of the backing map.
		///
		/// </summary>
		/// <returns>	Resolutions.ToString()
		///
		/// </returns>
		override
			public System.String ToString()
		{
			return Resolutions.ToString();
		}


        public NamespaceMap()
        {
            _AP_Init();
        }
        /// <summary>
        /// This is the only assignment of Resolutions, so every instance starts with its own empty
        /// map.
        /// </summary>
        private void _AP_Init()
        {
            Resolutions = new JHashMap();
        }
	}
}
