/*
 * Static-only entry point for building XSLT transformers, templates and identity transformers. A
 * stylesheet given as a whole XmlDocument goes straight to XSLTCreator. Any other node is first
 * passed through XMLUtils.ImportNode and appended as the only child of a fresh empty document, so
 * XSLTCreator always receives a document.
 */
namespace BrileRix.Xmlaccess {
    using BrileRix.Framework.Util;

    using BrileRix.Framework.IO;
    using System.Xml;
    using BrileRix.Xmlaccess.Utils;
    public class XSLTFactory
    {

        private XSLTFactory()
        {

        }

        public static XSLTTransformer NewTransformer(System.Xml.XmlDocument doc)

        {
            return XSLTCreator.CreateTransformer(doc);
        }

        /// <summary>
        /// A node that is already a document is cast rather than wrapped; otherwise the result of
        /// XMLUtils.ImportNode becomes the root of a new document.
        /// </summary>
        public static XSLTTransformer NewTransformer(System.Xml.XmlNode node)

        {

            if (node is System.Xml.XmlDocument)

            {

                return XSLTCreator.CreateTransformer((XmlDocument) node);

            }

            XmlDocument doc = DocumentInstanceFactory.NewDocument();

            XmlNode import = XMLUtils.ImportNode(node, doc);

            doc.AppendChild(import);

            return XSLTCreator.CreateTransformer(doc);



        }

        public static IdentityTransformer NewIdentityTransformer()

        {
            return new IdentityTransformerImpl();
        }

        public static XSLTTemplates NewTemplates(System.Xml.XmlDocument doc)

        {
            return XSLTCreator.CreateTemplates(doc);
        }

        /// <summary>
        /// Follows the same document-or-import rule as NewTransformer(XmlNode), but yields
        /// templates, from which transformers are later obtained.
        /// </summary>
        public static XSLTTemplates NewTemplates(System.Xml.XmlNode node)

        {

            if (node is System.Xml.XmlDocument)

            {

                return XSLTCreator.CreateTemplates((XmlDocument) node);

            }

            XmlDocument doc = DocumentInstanceFactory.NewDocument();

            XmlNode import = XMLUtils.ImportNode(node, doc);

            doc.AppendChild(import);

            return XSLTCreator.CreateTemplates(doc);


        }

    }

}
