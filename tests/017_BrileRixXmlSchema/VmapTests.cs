/*
 * Checks that VNode turns a parsed DOM element into a tree of named nodes, which can then be
 * queried and written back as XML. Lookups use local names, so the `s:` and `m:` prefixes are
 * never passed in. The first test reads SOAP array encoding from a node and then emits it. The
 * second test checks that an `href` reference is resolved while the map is built.
 */
using System.Xml;
using BrileRix.XmlSchema.Vmap;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.XmlSchema
{
    public class VmapTests
    {
        [Fact]
        public void SoapEncodedMessageIsMappedAndWrittenBack()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(
                "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'" +
                "            xmlns:enc='http://schemas.xmlsoap.org/soap/encoding/'" +
                "            xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><s:Body>" +
                "<m:names xmlns:m='urn:m' enc:arrayType='xsd:string[2]' xsi:type='enc:Array' kind='short'>" +
                "<n>Ann</n><n>Bob</n></m:names></s:Body></s:Envelope>");
            VNode root = new VNode();
            // The root has no parent, so null is passed. Everything below it hangs off `root`.
            root.BuildMap(null, doc.DocumentElement);
            VNode names = root.GetChildByName("Body").GetChildByName("names");
            // The `enc:arrayType` value `xsd:string[2]` comes back without its prefix and without
            // the bracketed count.
            Assert.Equal("string", names.GetArrayDataType());
            Assert.Equal("m", names.GetPrefix());
            Assert.Equal("urn:m", names.GetNamespaceByPrefix("m"));
            Assert.Equal("Bob", names.GetFirstChild().GetNextSibling().GetValue());

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // An empty indent string starts the element at column zero. Each child level then adds
            // two spaces.
            names.EmitXML("", sb);
            // `enc:arrayType` and `xsi:type` are left out of the output, while the `xmlns:m`
            // declaration and the plain `kind` attribute are kept. Every line ends with a newline.
            Assert.Equal("<m:names xmlns:m=\"urn:m\" kind=\"short\">\n  <n>Ann</n>\n  <n>Bob</n>\n</m:names>\n", sb.ToString());
        }

        [Fact]
        public void HrefIsMappedFromTheElementWithThatId()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(
                "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body>" +
                "<m:placeOrder xmlns:m='urn:m'><order href='#id0'/></m:placeOrder>" +
                "<multiRef id='id0'><sku>A1</sku><qty>12</qty></multiRef></s:Body></s:Envelope>");
            VNode root = new VNode();
            root.BuildMap(null, doc.DocumentElement);
            // `order` is empty in the source document, so `qty` can only come from the `multiRef`
            // whose `id` matches `#id0` without its leading `#`.
            Assert.Equal("12", root.GetChildByName("Body").GetChildByName("placeOrder").GetChildByName("order").GetChildByName("qty").GetValue());
        }
    }
}
