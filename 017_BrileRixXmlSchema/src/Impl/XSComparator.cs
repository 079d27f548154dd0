using System;
using System.Collections;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl
{
	/// <summary>
	/// Orders schema components for the printed dumps: named components by QName, anonymous ones
	/// first, facets by name and value.
	/// </summary>
	public class XSComparator : IComparer
	{
		public int Compare(Object o1, Object o2)
		{
			if (o1 is XSFacet && o2 is XSFacet)
			{
				XSFacet f1 = (XSFacet)o1;
				XSFacet f2 = (XSFacet)o2;
				int res = String.CompareOrdinal(f1.GetName(), f2.GetName());
				return res != 0 ? res : String.CompareOrdinal(f1.GetValue(), f2.GetValue());
			}
			QName n1 = (o1 is XSNamedObject) ? ((XSNamedObject)o1).GetName() : null;
			QName n2 = (o2 is XSNamedObject) ? ((XSNamedObject)o2).GetName() : null;
			if (n1 == null)
			{
				return (n2 == null) ? 0 : -1;
			}
			if (n2 == null)
			{
				return 1;
			}
			return n1.CompareTo(n2);
		}
	}
}
