using System.Collections;

namespace BrileRix.Util
{
	/// <summary>
	/// Protocol: Strings sorted in ordinal order, nulls last
	/// </summary>
	public class StringSorter : System.Collections.IComparer
	{    
		public static StringSorter Sorter = new StringSorter();
      
		//implements IComparer.Compare
		public int Compare(object o, object p) 
		{                
			// A non-string argument throws InvalidCastException.
			string oStr = (string) o;
			string pStr = (string) p;

			// A null sorts after every string, and two nulls compare equal.
			if(oStr == null) return (pStr == null)?0:1;
			if(pStr == null) return -1;
			return string.CompareOrdinal(oStr, pStr);
		}

	}
}
