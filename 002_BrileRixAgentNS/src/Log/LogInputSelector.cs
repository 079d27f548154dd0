namespace BrileRix.AgentNS.Log {
/**
 * @remark Created 2001-Jan-18 to refactor InputSelector into an abstract
 * superclass.
 */
public class LogInputSelector : Transform.InputSelector
{
	/** Contains module and application name. */
	private const string PACKAGE_NAME = "com.brilerix.agent.transform";

	/** Contains module, application, and class name. */
	private static readonly string CLASS_NAME = PACKAGE_NAME + ".LogInputSelector";

	/**
	 * The agent's trace and debug log.
	 */
	private static Logging.Logger Logger =
		Logging.Logger.GetLogger(CLASS_NAME);

	/**
	 * Constructor passes arguments to superclass 
	 * <code>{@link InputSelector}</code>.
	 */
	public LogInputSelector(AgentConfig conf, System.Xml.XmlNode root)
		: base(conf, root)
	{
	}

	/**
	 * Constructor passes arguments to superclass 
	 * <code>{@link InputSelector}</code>.
	 */
	public LogInputSelector(string document)
		: base(document)
	{
	}

	/**
	 * Constructor passes arguments to superclass 
	 * <code>{@link InputSelector}</code>.
	 */
	public LogInputSelector(Xmlaccess.XPathExpression expr)
		: base(expr)
	{
	}

	/**
	 * Method <code>{@link #GetXPathNode GetXPathNode}</code> passed to 
	 * superclass to get document node from context using xpath. Supports 
	 * node-sets and string-sets.
	 */
	protected internal override System.Xml.XmlNode GetXPathNode(Context ctx)
	{
		// Returns the first node of a node-set result, or a new text node holding a scalar result;
		// throws when nothing is selected.
		System.Xml.XmlNode node = null;
		Xmlaccess.Intrinsics.XPathObject xobj = 
			ctx.Evaluate(InputXPath, null);

		switch (xobj.GetTypeCode())
		{
		// Only the first node of the set is used; an empty set gives null and reaches the
		// exception below.
		case Xmlaccess.Intrinsics.XPathObject.NODE_SET:

			DOM.NodeIterator nit = xobj.AsNodeSet();
			node = nit.NextNode();

			break;

		case Xmlaccess.Intrinsics.XPathObject.BOOLEAN:
		case Xmlaccess.Intrinsics.XPathObject.NUMBER:
		case Xmlaccess.Intrinsics.XPathObject.STRING:
		case Xmlaccess.Intrinsics.XPathObject.OBJECT:

			// Scalar results become a text node owned by the "request" document; with no such
			// document, node stays null and the empty-result exception is thrown.
			System.Xml.XmlDocument doc = ctx.GetDocument("request");
			if (doc != null)
			{
				// The text node is appended under a throwaway element so it has a parent, like
				// nodes that come from a node set.
				System.Xml.XmlElement e = doc.CreateElement("dummy");
				node = doc.CreateTextNode(xobj.AsString());

				System_Mappings.Xml_Mappings.XmlNode.appendChild(e, 
					node);
			}
			break;

		default:

			// Any other result type is rejected rather than converted to text.
			throw new System.Xml.Xsl.XsltException("XPath expression " +
				"evaluated to an unhandled type " + 
				Framework.Support.ToString(xobj.GetTypeName()), 
				null);
		}

		if (node == null)
		{
			throw new EmptyResultException("XPath expression " +
				"evaluated to an empty node set");
		}

		return node;
	}
}


}
