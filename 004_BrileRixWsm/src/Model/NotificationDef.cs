/*
 * Holds a notification definition: optional body text, an optional computed rule, a list of
 * EmailSet recipient groups and a flag for suppression on auto-resolve. One constructor takes
 * these values directly. The other reads a notification element by walking its child elements.
 * PopulateDocument writes the data back as a notification element under a given parent. The body,
 * emailSet, recipients, style, format and detail names match on both sides, so those parts survive
 * a write and a read.
 */
using BrileRix.System_Mappings;

namespace BrileRix.Wsm.Model
{

	using BaseCollection = BrileRix.Framework.Util.BaseCollection;
	using BaseList = BrileRix.Framework.Util.BaseList;
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using NodeSupport = BrileRix.DOM.NodeSupport;
	using StringSupport = BrileRix.Framework.Lang.StringSupport;
	using Support = BrileRix.Framework.Support;
	using Xml_Mappings = System_Mappings.Xml_Mappings;
	using XmlCDataSection = System.Xml.XmlCDataSection;
	using XmlDocument = System.Xml.XmlDocument;
	using XmlElement = System.Xml.XmlElement;
	using XmlNode = System.Xml.XmlNode;
	using XmlText = System.Xml.XmlText;

	public class NotificationDef
	{
		private string MText;
		private ComputedContextPropertyDef MRule;
		private JArrayList MEmailSets;
		private bool MSuppressedOnAutoResolve;

		public NotificationDef(ComputedContextPropertyDef rule, string text, JArrayList emailSets)
		{
			// _AP_Init clears every field first, so a definition built from values starts with
			// suppression off.
			_AP_Init();
			MRule = rule;
			MText = text;
			MEmailSets = emailSets;
		}

		protected internal NotificationDef(XmlElement notElm)
		{
			_AP_Init();
			XmlNode child = notElm.FirstChild;
			// The flag is set only by the exact, case-sensitive value "true"; a missing attribute
			// or "TRUE" leaves it false.
			string supProp = DOM.GetAttr(notElm, null, "suppressedOnAutoResolve");
			MSuppressedOnAutoResolve = supProp != null && supProp.Equals("true");
			// The list is created before any child is seen, so a parsed definition always has a
			// non-null list, empty when no emailSet child exists.
			MEmailSets = new JArrayList();
			while (child != null)
			{
				// Only element children are examined; text, comments and other node types between
				// them are skipped.
				if (NodeSupport.GetNodeType(child) == 1)
				{ // element node
					XmlElement elm = (XmlElement) child;
					string nodeName = elm.Name;
					// Element names are compared ignoring case; if a name repeats, the later
					// element overwrites the earlier text or rule.
					if (StringSupport.EqualsIgnoreCase(nodeName, "body"))
					{ // text
						if (child.FirstChild != null)
						{
							// Only the first child node's value is taken, so a body split across
							// several text or CDATA nodes keeps just its first piece.
							MText = child.FirstChild.Value;
						}
					}
					else if (StringSupport.EqualsIgnoreCase(nodeName, "computed-expression"))
					{ // rule
						string expr = DOM.GetTrimmedText (elm);
						string ecmascript = DOM.GetAttr(elm, null, "ecmascript");
						// The rule is created without a name from the trimmed expression text, and
						// ECMAScript mode is set only for the exact value "true".
						ComputedContextPropertyDef rule = new ComputedContextPropertyDef(null, expr);
						if (ecmascript != null && ecmascript.Equals("true"))
						{
							rule.SetECMAScript(true);
						}
						MRule = rule;
					}
					else if (StringSupport.EqualsIgnoreCase(nodeName, "emailSet"))
					{ // email set
						string adrs = DOM.GetAttr(elm, null, "recipients");
						string style = DOM.GetAttr(elm, null, "style");
						string format = DOM.GetAttr(elm, null, "format");
						// An absent or unrecognized style becomes "html" and a format other than
						// "long" or "short" becomes "long"; the check is case-sensitive, so
						// style="TEXT" also ends up "html".
						if (style == null || (!(style.Equals("html")) && !(style.Equals("text"))))
						{
							style = "html";
						}
						if (format == null || (!(format.Equals("long")) && !(format.Equals("short"))))
						{
							format = "long";
						}
						JArrayList alist = EmailSet.ParseRecipients (adrs);
						string detail = null;
						XmlElement detailElm = (XmlElement) DOM.GetChild(elm, null, "detail");
						if (detailElm != null)
						{
							detail = DOM.GetTrimmedText(detailElm);
						}
						EmailSet emSet = new EmailSet(detail, alist, style, format);
						MEmailSets.Add(emSet);
					}
				}
				child = child.NextSibling;
			}
		}

		public virtual bool IsSuppressedOnAutoResolve()
		{
			return MSuppressedOnAutoResolve;
		}

		public virtual void SetSuppressedOnAutoResolve(bool suppressOnAutoResolve)
		{
			MSuppressedOnAutoResolve = suppressOnAutoResolve;
		}

		/// <summary>
		/// Children go in the order body, email sets (each with an optional detail child), then the
		/// rule. The email set list is read without a null check, so it must be set before this is
		/// called.
		/// </summary>
		public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
		{
			XmlElement nnode = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "notification");
			// The attribute is written only when true, which the parser reads back as absent
			// meaning false.
			if (MSuppressedOnAutoResolve)
				Xml_Mappings.XmlElement.setAttribute(nnode, "suppressedOnAutoResolve", "true");
			if (MText != null)
			{
				XmlElement textElm = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "body");
				XmlText textValue = doc.CreateTextNode(MText);
				Xml_Mappings.XmlNode.appendChild(textElm, textValue);
				Xml_Mappings.XmlNode.appendChild(nnode, textElm);
			}
			for (int i = 0, size = MEmailSets.Size(); i < size; i++)
			{
				EmailSet emSet = (EmailSet) MEmailSets.Get(i);
				XmlElement emSetElm = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "emailSet");
				Xml_Mappings.XmlElement.setAttribute(emSetElm, "recipients", emSet.GetRecipientsAsString());
				Xml_Mappings.XmlElement.setAttribute(emSetElm, "style", emSet.GetStyle());
				Xml_Mappings.XmlElement.setAttribute(emSetElm, "format", emSet.GetFormat());
				Xml_Mappings.XmlNode.appendChild(nnode, emSetElm);
				if (emSet.GetDetailText() != null)
				{
					XmlElement detailElm = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "detail");
					XmlText detailValue = doc.CreateTextNode(emSet.GetDetailText());
					Xml_Mappings.XmlNode.appendChild(detailElm, detailValue);
					Xml_Mappings.XmlNode.appendChild(emSetElm, detailElm);
				}
			}
			if (MRule != null)
			{
				MRule.PopulateDocument(doc, nnode);
			}
			// A newline text node goes before the element so that sibling definitions in the
			// output sit on separate lines.
			Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
			Xml_Mappings.XmlNode.appendChild(parent, nnode);
			return nnode;
		}

		public virtual JArrayList GetEmailSets()
		{
			return MEmailSets;
		}

		public virtual void SetEmailSets(JArrayList sets)
		{
			MEmailSets = sets;
		}

		public virtual string GetText()
		{
			return MText;
		}

		public virtual void SetText(string mText)
		{
			MText = mText;
		}

		public virtual ComputedContextPropertyDef GetRule()
		{
			return MRule;
		}

		public virtual void SetRule(ComputedContextPropertyDef rule)
		{
			MRule = rule;
		}

		/// <summary>
		/// Returns an empty string, not null, when the list is null or empty; otherwise only the
		/// first set's recipients.
		/// </summary>
		public virtual string GetFirstRecipientsAsString()
		{
			string retString = "";
			if (MEmailSets != null)
			{
				if (MEmailSets.Size() > 0)
				{
					retString = ((EmailSet) MEmailSets.Get(0)).GetRecipientsAsString();
				}
			}
			return retString;
		}

		void _AP_Init()
		{
			MText = null;
			MRule = null;
			MEmailSets = null;
			MSuppressedOnAutoResolve = false;
		}
	}
}
