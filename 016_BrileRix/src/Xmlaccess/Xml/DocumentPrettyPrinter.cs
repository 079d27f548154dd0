namespace BrileRix.Xmlaccess.Xml
{
	using System.IO;
	using System.Xml;

	/// <summary>
	/// Writes a node as indented XML text, for logs and messages.
	/// </summary>
	public class DocumentPrettyPrinter
	{
		private XmlNode M_node;
		private string M_prefix = "";
		private bool M_prefixFirstLine = true;
		private int M_levelSpacing = 2;
		private bool M_xmlDeclaration = false;
		private bool M_trimText = false;

		public DocumentPrettyPrinter(XmlNode node)
		{
			M_node = node;
		}

		/// <summary>A printer that is given its node later, through SetDocument.</summary>
		public DocumentPrettyPrinter()
		{
		}

		public virtual void SetDocument(XmlNode node)
		{
			M_node = node;
		}

		public virtual System.Text.StringBuilder ToStringBuffer()
		{
			return new System.Text.StringBuilder(ToString());
		}

		/// <summary>Every line starts with prefix; the first only when prefixFirstLine.</summary>
		public virtual void SetPrefix(string prefix, bool prefixFirstLine)
		{
			M_prefix = prefix == null ? "" : prefix;
			M_prefixFirstLine = prefixFirstLine;
		}

		/// <summary>The number of spaces a nesting level is indented by.</summary>
		public virtual void SetLevelSpacing(int spaces)
		{
			M_levelSpacing = spaces;
		}

		/// <summary>Whether the text starts with an XML declaration.</summary>
		public virtual void SetXMLDeclaration(bool declaration)
		{
			M_xmlDeclaration = declaration;
		}

		/// <summary>Whether text is trimmed, whitespace-only text dropped.</summary>
		public virtual void SetTrimText(bool trim)
		{
			M_trimText = trim;
		}

		/// <summary>The node as indented XML (without a declaration unless set); "" for a null node.</summary>
		public override string ToString()
		{
			if (M_node == null)
				return "";
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = new string(' ', M_levelSpacing);
			settings.OmitXmlDeclaration = !M_xmlDeclaration;
			settings.ConformanceLevel = M_xmlDeclaration ? ConformanceLevel.Auto : ConformanceLevel.Fragment;
			XmlNode node = M_trimText ? TrimmedCopy(M_node) : M_node;
			StringWriter text = new StringWriter();
			using (XmlWriter writer = XmlWriter.Create(text, settings))
			{
				node.WriteTo(writer);
			}
			string[] lines = text.ToString().Split(new string[] { settings.NewLineChars }, System.StringSplitOptions.None);
			for (int i = M_prefixFirstLine ? 0 : 1; i < lines.Length; i++)
				lines[i] = M_prefix + lines[i];
			return string.Join(settings.NewLineChars, lines);
		}

		private static XmlNode TrimmedCopy(XmlNode node)
		{
			XmlNode copy = node.CloneNode(true);
			XmlNodeList texts = copy.SelectNodes("descendant-or-self::text()");
			foreach (XmlNode t in texts)
			{
				string trimmed = t.Value.Trim();
				if (trimmed.Length == 0 && t.ParentNode != null)
					t.ParentNode.RemoveChild(t);
				else
					t.Value = trimmed;
			}
			return copy;
		}
	}
}
