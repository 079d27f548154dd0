/*
 * Declares an XSLT transformer that takes a node directly, with no stylesheet argument, and
 * returns it as a node, document instance, stream, bytes or string.
 */
namespace BrileRix.Xmlaccess {
    using BrileRix.Framework.IO;
    using System.Xml;
    public interface IdentityTransformer : XSLTTransformer
    {
        XmlNode Transform(XmlNode node);
        DocumentInstance TransformToDocument(XmlNode node);
        JInputStream TransformToStream(XmlNode node);
        byte[] TransformToBytes(XmlNode node);
        System.String TransformToString(XmlNode node);
    }
}
