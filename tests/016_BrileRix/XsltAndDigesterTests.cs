/*
 * Covers running XSLT stylesheets with ap extension functions and parameters, and the Digester
 * that turns elements into objects by rule. The stylesheet test compiles a sheet through
 * XSLTFactory, passes a parameter keyed by QName and reads the result document. Handler is the
 * object the digester rules create: Configure reads its attributes and digests its nested children
 * with the same digester. The digester test registers rules in the ap namespace, digests a config
 * tree and collects errors for elements that have no rule. It then reuses those rules through a
 * LinkedDigester, whose error state is separate from the base digester's.
 */
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Xmlaccess
{
    public class XsltAndDigesterTests
    {
        private const string AP = "http://namespace.brilerix.com/amf";

        [Fact]
        public void StylesheetsRunWithApFunctionsAndParameters()
        {
            DocumentInstance sheet = DocumentInstanceFactory.Create(
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:ap='" + AP + "'>" +
                "<xsl:param name='who'/><xsl:output method='xml' omit-xml-declaration='yes'/>" +
                "<xsl:template match='/r'><out n='{count(v)}' max='{ap:max(v)}'><xsl:value-of select='$who'/></out></xsl:template>" +
                "</xsl:stylesheet>", false);
            XSLTTransformer transformer = XSLTFactory.NewTransformer(sheet.GetDOM());
            DocumentInstance doc = DocumentInstanceFactory.Create("<r><v>3</v><v>8</v></r>", false);
            IJMap pars = new JHashMap();
            // The parameter key is a QName with no namespace, which matches the unprefixed
            // xsl:param named who.
            pars.Put(new BrileRix.Xmlaccess.Xml.QName(null, "who"), BrileRix.Xmlaccess.Intrinsics.XPathObjectFactory.Create("me"));
            DocumentInstance result = doc.TransformToDocument(transformer, pars);
            XmlElement outElm = result.GetDOM().DocumentElement;
            Assert.Equal("out", outElm.Name);
            Assert.Equal("2", outElm.GetAttribute("n"));
            // count(v) is 2, and ap:max over 3 and 8 is 8.
            Assert.Equal("8", outElm.GetAttribute("max"));
            Assert.Equal("me", outElm.InnerText);
        }

        public class Handler : DigesterConfigurable
        {
            public string Name;
            public int Port;
            public IJList Children;

            public void Configure(Digester dig, XmlNode node)
            {
                // name is required, while port is optional, so an absent port leaves Port at 0.
                Name = dig.GetRequiredAttr((XmlElement) node, null, "name", "handler name");
                BrileRix.Framework.Lang.JInteger port = dig.GetIntegerAttr((XmlElement) node, null, "port", "port", false);
                Port = port == null ? 0 : port.IntValue();
                // Children go through the same digester and namespace, so a nested handler becomes
                // a Handler in Children.
                Children = dig.DigestChildrenOf(node, AP);
            }
        }

        [Fact]
        public void DigesterBindsElementsToObjectsByRule()
        {
            StandardDigester dig = new StandardDigester();
            // Rules added between Push and Pop belong to the ap namespace; here they bind a
            // handler under a config, or under another handler, to the Handler class.
            dig.PushNamespaceURI(AP);
            dig.AddRule("config", "handler", typeof(Handler).AssemblyQualifiedName);
            dig.AddRule("handler", "handler", typeof(Handler).AssemblyQualifiedName);
            dig.PopNamespaceURI();
            XmlDocument doc = DocumentInstanceFactory.Create(
                "<ap:config xmlns:ap='" + AP + "'><ap:handler name='a' port='80'><ap:handler name='b'/></ap:handler><ap:other/></ap:config>", false).GetDOM();

            // ap:other has no rule, so only one handler comes back and the miss is recorded as an
            // error naming other.
            IJList handlers = dig.DigestChildrenOf(doc.DocumentElement, AP);
            Assert.Equal(1, handlers.Size());
            Handler a = (Handler) handlers.Get(0);
            Assert.Equal("a", a.Name);
            Assert.Equal(80, a.Port);
            Assert.Equal("b", ((Handler) a.Children.Get(0)).Name);
            Assert.False(dig.HasErrors() == false);
            Assert.Contains("other", dig.GetErrorList().ToString());

            LinkedDigester linked = new LinkedDigester(dig);
            // Digesting the nested b directly through the linked digester succeeds and reports no
            // errors, even though the base digester holds some.
            Handler b = (Handler) linked.Digest(doc.DocumentElement.FirstChild.FirstChild);
            Assert.Equal("b", b.Name);
            Assert.False(linked.HasErrors());
            // A missing required attribute yields null and records an error instead of throwing.
            Assert.Null(linked.GetRequiredAttr((XmlElement) doc.DocumentElement, null, "name", "config name"));
            Assert.True(linked.HasErrors());
        }
    }
}
