namespace BrileRix.System_Mappings
{
	/// <summary>
	/// Java DOM node type codes, equal to the System.Xml.XmlNodeType values.
	/// </summary>
	public class Node
	{
		public const int ELEMENT_NODE = (int)System.Xml.XmlNodeType.Element;
	}
}
