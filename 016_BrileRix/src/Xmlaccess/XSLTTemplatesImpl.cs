/*
 * Holds one loaded XslTransform and its namespace node. Each NewTransformer call returns a new
 * XSLTTransformerImpl over that same pair.
 */
using System.Xml;
using System.Xml.Xsl;

namespace BrileRix.Xmlaccess
{
internal class XSLTTemplatesImpl:XSLTTemplates
{
	private XslTransform transform;
	private XmlNode namespaces;

	internal XSLTTemplatesImpl(XslTransform xt, XmlNode ns)
	{
		transform = xt;
		namespaces = ns;
	}
	
	//------------- XSLTTemplatesImpl interface ------------
	//create a new transformer
	public XSLTTransformer NewTransformer()
	{
		return new XSLTTransformerImpl(transform, namespaces);
	}
}

}
