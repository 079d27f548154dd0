/*
 * Checks SOAP fault round-trips, a content seal on a configuration element, and document
 * comparison. Faults made by SOAPCreator are parsed back and read through SOAPFaultGrok. The grok
 * must also find a fault behind an XML declaration and return null for an envelope that is not a
 * fault. SerialNumberHelper seals an element so that a later change to its content is detected,
 * and CompareDocuments reports the path and values of the first difference, or NO_DIFFS.
 */
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Xmlaccess
{
    public class SoapAndSealTests
    {
        [Fact]
        public void FaultsBuiltBySOAPCreatorAreReadBackBySOAPFaultGrok()
        {
            SOAPCreator fault = SOAPCreator.CreateFault("Client.UnknownMessage", "no such operation");
            XmlDocument doc = DocumentInstanceFactory.Create(fault.ToString(), false).GetDOM();
            Assert.True(SOAPFaultGrok.IsSOAPFault(doc));
            SOAPFaultGrok grok = SOAPFaultGrok.CreateIfFault(doc);
            // The code is compared by local name only, so any prefix the creator puts on it does
            // not matter.
            Assert.Equal("Client.UnknownMessage", grok.GetCode().GetLocalname());
            Assert.Equal("no such operation", grok.GetString());
            // An envelope whose Body holds an ordinary element is not a fault, so CreateIfFault
            // gives null rather than an empty reader.
            Assert.Null(SOAPFaultGrok.CreateIfFault(DocumentInstanceFactory.Create(
                "<e:Envelope xmlns:e='" + SOAPCreator.SOAPNamespace + "'><e:Body><ok/></e:Body></e:Envelope>", false).GetDOM()));
        }

        [Fact]
        public void AFaultDocumentWithAnXmlDeclarationIsFound()
        {
            XmlDocument doc = new XmlDocument();
            // The document starts with an XML declaration node, and the fault check has to pass
            // over it to reach the Envelope.
            doc.LoadXml("<?xml version='1.0' encoding='utf-8'?><e:Envelope xmlns:e='" + SOAPCreator.SOAPNamespace + "'><e:Body><e:Fault>"
                + "<faultcode>e:Server</faultcode><faultstring>out of stock</faultstring></e:Fault></e:Body></e:Envelope>");
            Assert.True(SOAPFaultGrok.IsSOAPFault(doc));
            Assert.Equal("out of stock", new SOAPFaultGrok(doc).GetString());
        }

        [Fact]
        public void TheSealMatchesOnlyTheContentItWasMadeFor()
        {
            XmlElement config = DocumentInstanceFactory.Create("<config><a x='1'>text</a></config>", false).GetDOM().DocumentElement;
            // Before sealing there is nothing to match, so the check fails; after SetSerialNumber
            // it passes until an attribute deep in the content changes.
            Assert.False(SerialNumberHelper.IsSerialNumberSame(config));
            SerialNumberHelper.SetSerialNumber(config);
            Assert.True(SerialNumberHelper.IsSerialNumberSame(config));
            ((XmlElement) config.FirstChild).SetAttribute("x", "2");
            Assert.False(SerialNumberHelper.IsSerialNumberSame(config));
        }

        [Fact]
        public void CompareDocumentsNamesTheFirstDifference()
        {
            XmlDocument one = DocumentInstanceFactory.Create("<a x='1'><b>t</b></a>", false).GetDOM();
            XmlDocument two = DocumentInstanceFactory.Create("<a x='1'><b>u</b></a>", false).GetDOM();
            // A deep clone compares equal. Changing the text of b yields a message naming the path
            // /a/b, the other value u and the second document's label.
            Assert.Equal(CompareDocuments.NO_DIFFS, CompareDocuments.Compare(one, "one", one.CloneNode(true), "copy"));
            string diff = CompareDocuments.Compare(one, "one", two, "two");
            Assert.Contains("/a/b", diff);
            Assert.Contains("u", diff);
            Assert.Contains("while in two it's:", diff);
        }

        [Fact]
        public void CompareDocumentsLeavesCommentsOut()
        {
            XmlDocument gold = DocumentInstanceFactory.Create("<order><status>shipped</status></order>", false).GetDOM();
            XmlDocument commented = DocumentInstanceFactory.Create("<order><status><!--shipped--></status></order>", false).GetDOM();
            XmlDocument split = DocumentInstanceFactory.Create("<order><status>ship<!-- note -->ped</status></order>", false).GetDOM();
            // Comments are left out before comparing, so text inside a comment does not count as
            // text, while text split by a comment still reads shipped and matches.
            Assert.NotEqual(CompareDocuments.NO_DIFFS, CompareDocuments.Compare(gold, "gold", commented, "commented"));
            Assert.Equal(CompareDocuments.NO_DIFFS, CompareDocuments.Compare(gold, "gold", split, "split"));
        }
    }
}
