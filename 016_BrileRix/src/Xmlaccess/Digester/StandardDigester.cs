using System;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using XmlDOM = BrileRix.Xmlaccess.Xml.DOM;

namespace BrileRix.Xmlaccess.Digester
{
	/// <summary>
	/// Digests XML by its own rules: an element is made into an object by the factory of the
	/// rule for its name under its parent's name. Problems in the XML are collected in an error
	/// list rather than thrown.
	/// </summary>
	public class StandardDigester : RuleSet, Digester
	{
		private ErrorList M_errors = ErrorList.Create();

		/// <summary>
		/// The element's object from the rule for it under its parent, or null (with an error)
		/// when there is no such rule. Nodes other than elements give null.
		/// </summary>
		public virtual object Digest(XmlNode node)
		{
			if (!(node is XmlElement))
				return null;
			XmlNode parent = node.ParentNode;
			string parentURI = (parent is XmlElement) ? NullIfEmpty(parent.NamespaceURI) : null;
			string parentName = (parent is XmlElement) ? parent.LocalName : null;
			Tag tag = FindTag(NullIfEmpty(node.NamespaceURI), node.LocalName);
			ObjectFactory factory = (tag == null) ? null : tag.GetFactory(parentURI, parentName);
			if (factory == null)
			{
				ReportInvalidChild(node);
				return null;
			}
			return factory.NewInstance(this, node);
		}

		/// <summary>
		/// The objects of the child elements in namespace ns (any namespace when ns is null), in
		/// order; children in other namespaces and children that give no object are left out.
		/// </summary>
		public virtual IJList DigestChildrenOf(XmlNode node, string ns)
		{
			IJList list = new JArrayList();
			for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
			{
				if (!(child is XmlElement))
					continue;
				if (ns != null && ns != child.NamespaceURI)
					continue;
				object obj = Digest(child);
				if (obj != null)
					list.Add(obj);
			}
			return list;
		}

		private static string NullIfEmpty(string s)
		{
			return (s == null || s.Length == 0) ? null : s;
		}

		private static XmlAttribute GetAttrNode(XmlElement el, string ns, string name)
		{
			return (ns == null) ? el.GetAttributeNode(name) : el.GetAttributeNode(name, ns);
		}

		public virtual string GetRequiredAttr(XmlElement el, string ns, string name, string desc)
		{
			XmlAttribute attr = GetAttrNode(el, ns, name);
			if (attr == null || attr.Value.Trim().Length == 0)
			{
				ReportError(ErrorList.ERROR, el, null, "Missing required attribute \"{0}\" ({1}) on element \"{2}\"", name, desc, el.Name);
				return null;
			}
			return attr.Value;
		}

		public virtual JInteger GetRequiredIntegerAttr(XmlElement el, string ns, string name, string desc)
		{
			string value = GetRequiredAttr(el, ns, name, desc);
			return (value == null) ? null : ToInteger(value, el, desc);
		}

		private JInteger ToInteger(string value, XmlNode node, string desc)
		{
			int i;
			if (Int32.TryParse(value.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i))
				return new JInteger(i);
			ReportError(ErrorList.ERROR, node, null, "\"{0}\" is not an integer ({1})", value, desc);
			return null;
		}

		private JBoolean ToBoolean(string value, XmlNode node, string desc)
		{
			string v = value.Trim();
			if (v == "true" || v == "1")
				return new JBoolean(true);
			if (v == "false" || v == "0")
				return new JBoolean(false);
			ReportError(ErrorList.ERROR, node, null, "\"{0}\" is not a boolean ({1})", value, desc);
			return null;
		}

		/// <returns>the first child element named ns:name, or null after reporting it missing</returns>
		public virtual XmlNode GetRequiredChild(XmlNode node, string ns, string name, string desc)
		{
			for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
			{
				if (child is XmlElement && XmlDOM.IsNodeNamed(child, ns, name))
					return child;
			}
			ReportMissingChild(node, name, desc);
			return null;
		}

		public virtual bool CheckRequiredChildElement(XmlNode parent, XmlElement elm, string ns, string name, string desc)
		{
			return IsRequiredNode(parent, elm, ns, name, desc);
		}

		/// <summary>
		/// A name without a URI takes the namespace on top of the stack, or else the parent's, the
		/// scope its rules were added in.
		/// </summary>
		public virtual bool IsRequiredNode(XmlNode parent, XmlNode node, string name, string desc)
		{
			string ns = TopNamespaceURI();
			if (ns == null && parent != null)
				ns = NullIfEmpty(parent.NamespaceURI);
			return IsRequiredNode(parent, node, ns, name, desc);
		}

		/// <summary>
		/// True when node is the element ns:name; otherwise the missing or unexpected child is
		/// reported and false returned.
		/// </summary>
		public virtual bool IsRequiredNode(XmlNode parent, XmlNode node, string ns, string name, string desc)
		{
			if (node == null)
			{
				ReportMissingChild(parent, name, desc);
				return false;
			}
			if (!(node is XmlElement) || !XmlDOM.IsNodeNamed(node, ns, name))
			{
				ReportUnexpectedChild(node, name, desc);
				return false;
			}
			return true;
		}

		public virtual bool IsTrailingGarbage(XmlNode parent, XmlNode node, string ns, string desc)
		{
			if (node == null)
				return false;
			ReportError(ErrorList.ERROR, node, null, "Unexpected element \"{0}\" after the content of the {1}", node.Name, desc);
			return true;
		}

		public virtual string GetRequiredText(XmlNode node, string desc)
		{
			string text = GetText(node);
			if (text == null || text.Trim().Length == 0)
			{
				ReportError(ErrorList.ERROR, node, null, "Missing text of the {0}", desc);
				return null;
			}
			return text;
		}

		public virtual string GetText(XmlNode node)
		{
			return XmlDOM.GetText(node);
		}

		public virtual JBoolean GetRequiredTextAsBoolean(XmlNode node, string desc)
		{
			string text = GetRequiredText(node, desc);
			return (text == null) ? null : ToBoolean(text, node, desc);
		}

		public virtual bool CheckNCName(string value, XmlNode node, string desc)
		{
			if (XMLChar.IsValidNCName(value))
				return true;
			ReportError(ErrorList.ERROR, node, null, "\"{0}\" is not a valid name without a colon ({1})", value, desc);
			return false;
		}

		public virtual JBoolean GetBooleanAttr(XmlElement node, string ns, string name, bool required)
		{
			XmlAttribute attr = GetAttrNode(node, ns, name);
			if (attr == null)
			{
				if (required)
					ReportError(ErrorList.ERROR, node, null, "Missing required attribute \"{0}\" on element \"{1}\"", name, node.Name);
				return null;
			}
			return ToBoolean(attr.Value, node, name);
		}

		public virtual JInteger GetIntegerAttr(XmlElement node, string ns, string name, string desc, bool required)
		{
			XmlAttribute attr = GetAttrNode(node, ns, name);
			if (attr == null)
			{
				if (required)
					ReportError(ErrorList.ERROR, node, null, "Missing required attribute \"{0}\" ({1}) on element \"{2}\"", name, desc, node.Name);
				return null;
			}
			return ToInteger(attr.Value, node, desc);
		}

		public virtual JInteger GetIntegerText(XmlElement node, string desc, bool required)
		{
			string text = GetText(node);
			if (text == null || text.Trim().Length == 0)
			{
				if (required)
					ReportError(ErrorList.ERROR, node, null, "Missing text of the {0}", desc);
				return null;
			}
			return ToInteger(text, node, desc);
		}

		public virtual void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, params object[] @params)
		{
			M_errors.ReportError(severity, atNode, rootCause, msg, @params);
		}

		public virtual void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, TextManager txtMgr, string msgID, object[] @params)
		{
			M_errors.ReportError(severity, atNode, rootCause, txtMgr, msgID, @params);
		}

		public virtual void ReportDuplicateChild(XmlNode node)
		{
			ReportError(ErrorList.ERROR, node, null, "Duplicate element \"{0}\"", node.Name);
		}

		public virtual void ReportInvalidChild(XmlNode node)
		{
			ReportError(ErrorList.ERROR, node, null, "Element \"{0}\" is not allowed here", node.Name);
		}

		public virtual void ReportMissingChild(XmlNode parent, string name, string desc)
		{
			ReportError(ErrorList.ERROR, parent, null, "Missing element \"{0}\" ({1})", name, desc);
		}

		public virtual void ReportUnexpectedChild(XmlNode node, string name, string desc)
		{
			ReportError(ErrorList.ERROR, node, null, "Found element \"{0}\" where \"{1}\" ({2}) was expected", node.Name, name, desc);
		}

		public virtual void ReportErrors(ErrorList errorList)
		{
			M_errors.ReportErrors(errorList);
		}

		public virtual ErrorList GetErrorList()
		{
			return M_errors;
		}

		public virtual bool HasErrors()
		{
			return M_errors.HasErrors();
		}

		public virtual bool HasWarnings()
		{
			return M_errors.HasWarnings();
		}
	}
}
