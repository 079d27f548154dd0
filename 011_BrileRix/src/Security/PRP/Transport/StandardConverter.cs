/*
 * Converts between Policy objects and an XML form rooted at ap:policy, tagged with type "brilerix"
 * and version 1.1. Convert(Policy) writes the description, version, group and target (name,
 * operation, phase). It then writes one rule element per rule, holding a description, a mode and
 * an empty xpath element that carries the rule's namespace declarations and a pattern attribute.
 * Convert(Convert) reads the same paths back into a PolicyImpl through the Common helpers. For
 * version 1.0 input, it takes each rule expression from ap:expression text instead of the xpath
 * attributes.
 */
using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

using XMLCreator = BrileRix.Xmlaccess.Xml.XMLCreator;


namespace BrileRix.Security.PRP.Transport
{
	using Common = BrileRix.Security.PRP.Util.Common;
	public class StandardConverter : PolicyConverter
	{
		internal const String TYPE = "brilerix";
		internal const String CONVERTER_VERSION_10 = "1.0";
		internal const String CONVERTER_VERSION = "1.1";

		private const String PATTERN = "pattern";

		private static readonly string AP_PFX = "ap" + ":";

		private static readonly String POLICY = AP_PFX + "policy";
		private static readonly String TARGET = AP_PFX + "target";
		private static readonly String NAME = AP_PFX + "name";
		private static readonly String OP = AP_PFX + "operation";
		private static readonly String PHASE = AP_PFX + "phase";
		private static readonly String GROUP = AP_PFX + "group";
		private static readonly String RULE = AP_PFX + "rule";
		private static readonly String DESCRIPTION = AP_PFX + "description";
		private static readonly String MODE = AP_PFX + "mode";
		private static readonly String EXPRESSION = AP_PFX + "expression";
		private static readonly String XPATH = AP_PFX + "xpath";
		private static readonly String VERSION = AP_PFX + "version";

		public override String getType()
		{
			return TYPE;
		}

		public override String GetVersion()
		{
			return CONVERTER_VERSION;
		}

		public override String GetRootName()
		{
			return POLICY;
		}

		/// <summary>
		/// A null value still writes the element, empty, so the reader finds it present.
		/// </summary>
		private void AddElement(XMLCreator cc, String elt, String value)
		{
			cc.BeginElement(elt);
			if (value != null)
				cc.WriteText(value);
			cc.EndElement();
		}

		public override Convert Convert(Policy policy)
		{
			XMLCreator xc = new XMLCreator(false);

			Target target = policy.GetTarget();

		   String ns = GetCurrentNamespace();
         // When the current namespace is not the amf one, the root declares the ap prefix itself
         // so its ap:-prefixed children resolve; otherwise the root is written without that
         // declaration.
         bool isStandardNamespace = (ns != null &&
            ns.Equals("http://namespace.brilerix.com/amf"));

         int polid;
         if (!isStandardNamespace) {
            XMLCreator.XMLElm el = new XMLCreator.XMLElm(POLICY);
            XMLCreator.XMLNamespace ns1 = new XMLCreator.XMLNamespace("ap", 
               "http://namespace.brilerix.com/amf");
            el.AddAttr(ns1);
            // The id is kept so that EndElement(polid) closes the root after all rules.
            polid = xc.BeginElement(el);
         }
         else {
            polid = xc.BeginElement(POLICY);
         }

         // Only the description is skipped when null; group, target fields and rule descriptions
         // are always written, empty if null.
         if (policy.GetDescription() != null)
				AddElement(xc, DESCRIPTION, policy.GetDescription());
			AddElement(xc, VERSION, JInteger.ToString(policy.GetVersion()));
			AddElement(xc, GROUP, policy.GetGroupName());

			xc.BeginElement(TARGET);
			AddElement(xc, NAME, target.GetWebServiceName());
			AddElement(xc, OP, target.GetOperationName());
			AddElement(xc, PHASE, JInteger.ToString(target.GetPhase()));
			xc.EndElement();

			RuleList rlist = policy.GetRuleList();
			for (int i=0; i < rlist.Size(); i++)
			{
				xc.BeginElement(RULE);
				Rule rule = (Rule)rlist.Get(i);
				AddElement(xc, DESCRIPTION, rule.GetDescription());
				AddElement(xc, MODE, JInteger.ToString(rule.GetConditionMode()));
				// Each namespace map entry becomes a declaration on the xpath element, with the
				// key as prefix and the value as URI; the pattern attribute holds the expression
				// string.
				XMLCreator.XMLElm r = new XMLCreator.XMLElm(XPATH);
				NamespaceMap nsmap = rule.GetExpression().GetNamespaceMap();
				IJIterator iter = nsmap.All().Iterator();
				while (iter.HasNext())
				{
					IJMap_Entry e = (IJMap_Entry) iter.Next();
					XMLCreator.XMLNamespace nsp = new
							XMLCreator.XMLNamespace
							((String) e.GetKey(),
							(String) e.GetValue());
					r.AddAttr(nsp);
				}
				XMLCreator.XMLAttr pattern = new XMLCreator.XMLAttr
						(PATTERN, rule.GetExpression().GetAsString());
				r.AddAttr(pattern);
				xc.BeginElement(r);
				// The first EndElement closes the empty xpath element and the second closes the
				// rule.
				xc.EndElement();
				xc.EndElement();
			}
			xc.EndElement(polid);
			// Output is always tagged with the current version 1.1, so reading it back takes the
			// xpath branch rather than the 1.0 branch.
			return new Convert(TYPE,
							   CONVERTER_VERSION,
							   xc.ToString());
		}

		public override Policy Convert(Convert convert)
		{
			System.Xml.XmlNode node = convert.GetAsNode();
			if (node != null)
			{
				String s = Common.GetPathValue(node, GROUP, "http://namespace.brilerix.com/amf");
				Impl.PolicyImpl p = new Impl.PolicyImpl(s, false);
				s = Common.GetPathValue(node, DESCRIPTION, "http://namespace.brilerix.com/amf");
				p.SetDescription(s);
				s = Common.GetPathValue(node, VERSION, "http://namespace.brilerix.com/amf");
				// The version is set only when present, leaving the PolicyImpl default otherwise.
				if (Common.IsStringDefined(s))
				{
					p.SetVersion(JInteger.ParseInt(s));
				}
				System.Xml.XmlNode t = Common.GetPathNode(node, TARGET, "http://namespace.brilerix.com/amf");
				s = Common.GetPathValue(t, NAME, "http://namespace.brilerix.com/amf");
				String o = Common.GetPathValue(t, OP, "http://namespace.brilerix.com/amf");
				String ph = Common.GetPathValue(t, PHASE, "http://namespace.brilerix.com/amf");
				// Unlike the version, the phase is parsed without an IsStringDefined check.
				p.GetTarget().SetTarget(s, o, JInteger.ParseInt(ph));
				System.Xml.XmlNode[] rns = Common.GetChildren(node, RULE, "http://namespace.brilerix.com/amf");
				RuleList rlist = p.GetRuleList();
				for (int i=0; i < rns.Length; i++)
				{
					System.Xml.XmlNode rn = rns[i];
					Rule r = rlist.AddRule();
					s = Common.GetPathValue(rn, DESCRIPTION, "http://namespace.brilerix.com/amf");
					// Version 1.0 documents keep the expression as ap:expression text; every other
					// version reads the xpath element's attributes.
					if (convert.GetVersion().Equals(CONVERTER_VERSION_10))
					{
						o = Common.GetPathValue(rn, EXPRESSION, "http://namespace.brilerix.com/amf");
					}
					else
					{
						NamespaceMap nsmap = r.GetExpression().GetNamespaceMap();
						System.Xml.XmlNode exp = Common.GetPathNode(rn, XPATH, "http://namespace.brilerix.com/amf");
						System.Xml.XmlNamedNodeMap nm = exp.Attributes;
						for (int j=0; j < nm.Count; j++)
						{
							System.Xml.XmlNode n = nm.Item(j);
							// The pattern attribute supplies the expression; every other attribute
							// is treated as a namespace declaration.
							if (PATTERN.Equals(n.Name))
							{
								o = n.Value;
								continue;
							}
							String prefix = n.Name;
							if (prefix.StartsWith("xmlns"))
							{
								// For example, "xmlns:soap" loses the five characters of "xmlns"
								// plus one for the colon, giving prefix "soap"; a name without the
								// xmlns start is kept whole as the prefix.
								prefix = prefix.Substring(("xmlns").Length + 1);
							}
							nsmap.Add(prefix, n.Value);
						}
					}
					ph = Common.GetPathValue(rn, MODE, "http://namespace.brilerix.com/amf");
					r.SetRule(s, o, JInteger.ParseInt(ph));
				}
				return p;
			}
			// Null is returned when the convert carries no XML node.
			return null;
		}
	}
}
