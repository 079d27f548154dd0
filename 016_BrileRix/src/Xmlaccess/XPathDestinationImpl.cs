/*
 * Parses a path destination expression once, at construction, and later applies it to a document,
 * locating or creating elements along its steps. The constructor hands the text to XPDParser and
 * keeps the document name and step list it produces, so parse errors surface from the constructor.
 * Evaluate with a document map resolves the named document, creating and registering an empty one
 * when it is absent. It then falls through to Evaluate with a single instance, which walks the
 * steps from the root element downward and returns the final element. Every evaluation invalidates
 * the target instance before editing it.
 */
namespace BrileRix.Xmlaccess
{
	using BrileRix.Framework;
	using BrileRix.Util.Text;
	using BrileRix.Xmlaccess.Intrinsics;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Xmlaccess.Xpdc;

	using System;
	using System.Xml;
	using System.Xml.Xsl;

	using IOException = System.IO.IOException;
	using JArrayList = Framework.Util.JArrayList;
	using StringBuilder = System.Text.StringBuilder;
	using TextManager = BrileRix.Util.Text.TextManager;

	internal class XPathDestinationImpl: XPathDestination
	{
		private static readonly String CLASS_NAME 
			= "com.brilerix.util.xmlaccess" 
			+  ".XPathDestinationImpl";
		private NamespaceResolver Resolver;

		private static TextManager Errors	= Package.Errors;
		private String Expr;
		private int Mode;

		private QName Document;
		private JArrayList Steps;

		internal XPathDestinationImpl(String expression, NamespaceResolver res) 

			: this(expression, res, XPathDestinationFactory.MODE_APPEND) 
		{
		}

		internal XPathDestinationImpl(String expression, NamespaceResolver res, int mode) 
		{

			XPDParser p = new XPDParser(expression, res);
			p.Parse();

			this.Expr  = expression;
			this.Resolver = res;

			this.Document = p.GetDocument();
			this.Steps    = p.GetSteps();
			this.Mode     = mode;
		}

		public override String ToString() 

		{
			return Expr;
		}

		public virtual int GetMode() 

		{
			return Mode;
		}

		public virtual QName GetDocument() 

		{
			return Document;
		}
		
		public virtual bool HasDocument() 

		{
			return Document != null;
		}

		public virtual bool HasChildSteps() 

		{
			return Steps.Size() > 0;
		}

		public virtual XPathDestination GetDestinationImplementation() 

		{
			return this;
		}

		/// <summary>
		/// Requires a named document axis, so an expression such as /a/b, which names no document,
		/// throws here. map.Invalidate runs after a possible Add, so a freshly registered entry is
		/// invalidated too.
		/// </summary>
		internal virtual System.Xml.XmlElement Evaluate(DocumentMap map) 
		{
            if (Document == null)
            {
                throw new System.Xml.Xsl.XsltException(Errors.GetText("eval-missing-doc-axis-1", Expr), null);
            }

            DocumentInstance docInst = map.Get(Document);
			if(docInst == null) 

			{
				// Creating this document should have little cost as the only instantiation
				// is an empty generic dom.

				docInst = DocumentInstanceFactory.Create(DocumentInstanceFactory.NewDocument(), false);
				map.Add(Document, docInst);
			}

			// Invalidate cached versions for any document that may or may not
			// be altered by this destination.

			map.Invalidate(Document);

			return Evaluate(docInst);
		}

		internal virtual System.Xml.XmlElement Evaluate(DocumentInstance docInst) 
		{

			// If the destination does not have a named document axis, that
			// means it acts upon the document containing whichever nodes
			// it is being applied to. That could effectively be _any_
			// document, so we force the passed in instance to be
			// invalid.

			docInst.Invalidate();

			int i = 0;
			// The first step names the document element, and its Position is not consulted.
			Step s = (Step)Steps.Get(i++);
			System.Xml.XmlDocument doc = docInst.GetDOM();
			XmlElement e = GetOrCreateDocElement(doc, s);

			// Create non-existent elements as per spec.

			while (i < Steps.Size()) 
			{
				int index = 0;
				s = (Step)Steps.Get(i++);

				// Try to find node with name in context node's children

				System.Xml.XmlNode n = e.FirstChild;
				// Counts children that match the step's namespace and name, stopping at the
				// Position-th match. For /r/item[3] with one matching item child, the loop ends
				// with n null and index 1.
				for (; n != null; n = n.NextSibling) 
				{
					if (DOM.IsNodeNamed(n, s.Namespace, s.Name) && ++index >= s.Position) 
					{
						break;
					}
				}

				// If the node does not exist create it.

				if (n == null) 
				{
					// Appends Position minus index new elements, so that the last one becomes the
					// Position-th match; in the example above two items are created and e becomes
					// the second. Nothing is created only when Position is zero or less and no
					// child matches, which leads to the exception below.
					XmlElement n2 = null;
					for (; index < s.Position; index++) 
					{
						n2 = CreateElement(doc, e, s);
					}
					if(n2 == null) 

					{
						throw new System.InvalidOperationException("no new elements were created");
					}
					e = n2;
				}
				else if (BrileRix.DOM.NodeSupport.GetNodeType(n) == 
                    (int) XmlNodeType.Element) 
				{
					e = (XmlElement)n;
				}
				else 
				{
					// A matched node that is not an element cannot host further steps, so
					// evaluation stops with an error naming the step, the node and the expression.
					throw new XsltException(
						Errors.GetText(
							"eval-wrong-node-type-3", 
							GetStepSpec(s), 
							GetNodeName(n),
							Expr),
						null);
				}
			}

			return e;
		}

		/// <summary>
		/// Creates the root from the step only when the document has none, declaring its namespace
		/// only when the step has one. An existing root with a different name is an error rather
		/// than being replaced.
		/// </summary>
		private XmlElement GetOrCreateDocElement(System.Xml.XmlDocument doc, Step step) 
		{
			XmlElement e = doc.DocumentElement;
			if(e == null) 
			{
				e = DOM.CreateElement(doc, step.Namespace, step.Prefix, step.Name);
				if (step.Namespace != null) 
				{
					DOM.AddNamespaceAttr(e, step.Prefix, step.Namespace);
				}
				doc.AppendChild(e);
			}
			else if(!DOM.IsNodeNamed(e, step.Namespace, step.Name))
			{
                throw new XsltException(Errors.GetText("eval-doc-element-mismatch-3",
                        GetNodeName(e), GetStepSpec(step), Expr), null);
			}
			return e;
		}

		/// <summary>
		/// Appends the element as the last child of parent, so repeated calls for one step yield
		/// siblings in document order.
		/// </summary>
		private XmlElement CreateElement(System.Xml.XmlDocument doc, XmlElement parent, Step step) 
		{
			XmlElement e = DOM.CreateElement(doc, step.Namespace, step.Prefix, step.Name);

			DOM.AddNamespaceAttr(e, step.Prefix, step.Namespace);
			parent.AppendChild(e);
			return e;
		}

		/// <summary>
		/// Formats a node as {namespace}localName, or as its plain Name when it has no namespace;
		/// namespace urn:x with local name a gives {urn:x}a.
		/// </summary>
		private String GetNodeName(System.Xml.XmlNode n) 
		{
			String ns = BrileRix.DOM.NodeSupport.GetNamespaceURI(n);
			if (ns == null) 
			{
				return n.Name;
			}
			return "{" + Framework.Support.ToString(ns) + "}" +	Framework.Support.ToString(n.LocalName);
		}

		/// <summary>
		/// Builds prefix:name[position] for error messages, omitting the prefix when it is null;
		/// prefix p, name item and position 2 yield p:item[2].
		/// </summary>
		private String GetStepSpec(Step step) 
		{
			StringBuilder sb = new StringBuilder();
			if (step.Prefix != null) 
			{
				sb.Append(step.Prefix).Append(":");
			}
			sb.Append(step.Name).Append("[").Append(Framework.Lang.JInteger.ToString(step.Position)).Append("]");
			return sb.ToString();
		}
	}
}
