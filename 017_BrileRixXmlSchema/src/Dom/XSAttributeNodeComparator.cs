/*
 * Orders attribute nodes by comparing their qualified attribute names as strings; a pair in which
 * either object is not an attribute node compares as equal, and all instances of the comparator
 * equal each other.
 */
namespace BrileRix.XmlSchema.Dom
{
	public class XSAttributeNodeComparator: System.Collections.IComparer
	{
		
		public virtual int Compare(System.Object o1, System.Object o2)
		{
			if (o1 is XSAttributeNode && o2 is XSAttributeNode)
			{
				XSAttributeNode first = (XSAttributeNode) o1;
				XSAttributeNode second = (XSAttributeNode) o2;
				return first.GetAttribute().Name.CompareTo(second.GetAttribute().Name);
			}
			else
			{
				return 0;
			}
		}
		
		public override bool Equals(System.Object o)
		{
			return o is XSAttributeNodeComparator;
		}
		
		public override int GetHashCode()
		{
			return GetType().GetHashCode();
		}
	}
}
