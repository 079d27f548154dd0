/*
 * Tests single characters and whole names against the NCName rules through XmlConvert: a valid
 * name is non-empty, starts with a start character and continues with name characters.
 */
using System.Xml;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// XML name character classes (Namespaces in XML, NCName).
	/// </summary>
	public class XMLChar
	{
		private XMLChar()
		{
		}

		public static bool IsNCNameStart(char c)
		{
			return XmlConvert.IsStartNCNameChar(c);
		}

		public static bool IsNCName(char c)
		{
			return XmlConvert.IsNCNameChar(c);
		}

		public static bool IsValidNCName(string name)
		{
			if (name == null || name.Length == 0 || !IsNCNameStart(name[0]))
				return false;
			for (int i = 1; i < name.Length; i++)
			{
				if (!IsNCName(name[i]))
					return false;
			}
			return true;
		}
	}
}
