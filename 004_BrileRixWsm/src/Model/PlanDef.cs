/*
 * Holds a plan definition: the name of an action list and an inline flag. The XML constructor
 * reads the isInline attribute and the name attribute of an actionList child, and PopulateDocument
 * writes them back as a plan element under a given parent.
 */
namespace BrileRix.Wsm.Model
{

	using NodeSupport = BrileRix.DOM.NodeSupport;
	using StringSupport = BrileRix.Framework.Lang.StringSupport;
	using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
	using XmlDocument = System.Xml.XmlDocument;
	using XmlElement = System.Xml.XmlElement;
	using XmlNode = System.Xml.XmlNode;

	public class PlanDef
	{
		internal string MActionList;
		internal bool MIsInline;

		public PlanDef(string actionList, bool isInline)
		{
			MActionList = actionList;
			MIsInline = isInline;
		}

		protected internal PlanDef(XmlElement planElm)
		{
			XmlNode child = planElm.FirstChild;
			// GetAttribute returns an empty string for a missing attribute, so absence yields
			// false; the value itself is compared ignoring case.
			string inline = planElm.GetAttribute("isInline");
			MIsInline = inline != null && StringSupport.EqualsIgnoreCase(inline, "true");
			while (child != null)
			{
				if (NodeSupport.GetNodeType(child) == 1)
				{ // element node
					XmlElement elm = (XmlElement) child;
					string nodeName = elm.Name;
					// Matching ignores case, so it also accepts the "actionlist" spelling that
					// PopulateDocument writes; a later actionList child overrides an earlier one.
					if (StringSupport.EqualsIgnoreCase(nodeName, "actionList"))
					{
						MActionList = elm.GetAttribute("name");
					}
				}
				child = child.NextSibling;
			}
		}

		public virtual bool IsInline()
		{
			return MIsInline;
		}

		public virtual void SetInline(bool inline)
		{
			MIsInline = inline;
		}

		public virtual string GetActionList()
		{
			return MActionList;
		}

		public virtual void SetActionList(string actionList)
		{
			MActionList = actionList;
		}

		public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
		{
			XmlElement pnode = Xml_Mappings. XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "plan");
			// automatic is always written as "true" and is not read back by the XML constructor.
			Xml_Mappings.XmlElement.setAttribute(pnode, "automatic", "true");
			Xml_Mappings.XmlElement.setAttribute(pnode, "isInline", MIsInline ? "true" : "false");
			// The actionlist child is written only when a name is set; otherwise the plan element
			// carries just its attributes.
			if (MActionList != null)
			{
				XmlElement alistElem = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "actionlist");
				Xml_Mappings.XmlElement.setAttribute(alistElem, "name", MActionList);
				Xml_Mappings.XmlNode.appendChild(pnode, doc.CreateTextNode("\n"));
				Xml_Mappings.XmlNode.appendChild(pnode, alistElem);
			}
			Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
			Xml_Mappings.XmlNode.appendChild(parent, pnode);
			return pnode;
		}
	}
}
