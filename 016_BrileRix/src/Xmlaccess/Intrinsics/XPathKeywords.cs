using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// The XPath axis names, and the extension axes the expression rewriter turns into function calls.
	/// </summary>
	public class XPathKeywords
	{
		/// <summary>Axis name to itself.</summary>
		public static readonly JHashtable M_axisnames = new JHashtable();

		static XPathKeywords()
		{
			string[] names = {"ancestor", "ancestor-or-self", "attribute", "child", "descendant",
				"descendant-or-self", "following", "following-sibling", "namespace", "parent",
				"preceding", "preceding-sibling", "self", "document", "encoded-ref"};
			foreach (string name in names)
				M_axisnames.Put(name, name);
		}

		private XPathKeywords()
		{
		}
	}
}
