/*
 * Set equality and hashing on top of BaseCollection. Two sets are equal when their sizes match and
 * every element here is contained in the other. The hash is the sum of the non-null element
 * hashes, so element order never matters.
 */
using System;

using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util {
	[Serializable]
	public abstract class BaseSet : BaseCollection, IJSet {
		protected BaseSet() {
		}

		public override bool Equals(Object o) {
			if (o==this) return true;
			if (!(o is IJSet)) return false;

			IJSet s = (IJSet) o;

			if (s.Size()!=Size()) return false;

			IJIterator it = Iterator();
			while(it.HasNext()) {
				if (!s.Contains(it.Next())) return false;
			}

			return true;
		}

		public override int GetHashCode() {
			int hash=0;

			IJIterator it = Iterator();
			while(it.HasNext()) {
				Object key = it.Next();
				if (key!=null) hash += key.GetHashCode();
			}

			return hash;
		}
	
	}
}
