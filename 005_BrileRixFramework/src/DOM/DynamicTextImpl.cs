using System;
using System.Xml;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.DOM
{
	/// <summary>
	/// A text node whose content is asked of a TextCallback each time it is read, so XPath,
	/// InnerText and a written document show the current value. A clone is a plain text node
	/// holding the value of the moment.
	/// </summary>
	public class DynamicTextImpl : XmlText
	{
		private readonly TextCallback M_callback;

		public DynamicTextImpl(XmlDocument doc, TextCallback callback) : base(null, doc)
		{
			M_callback = callback;
		}

		public override string Data
		{
			get { return M_callback.ReturnText(); }
			set { throw new DOMException(DOMException.NO_MODIFICATION_ALLOWED_ERR, "text is computed"); }
		}
	}
}
