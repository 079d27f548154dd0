/*
 * Checks how schema-typed instance trees turn XML text into values. A helper parses a document and
 * wraps its root as an XSElementNode bound to the loaded schema, another finds an attribute node
 * by name, and the tests read legal values, illegal flags and raw text from element and attribute
 * nodes. The date and duration parsers are also tested directly for fractional seconds, zone
 * offsets and an alternative month form.
 */
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.XmlSchema;
using BrileRix.XmlSchema.Dom;
using System.Xml;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.XmlSchema
{
    public class InstanceTreeTests
    {
        /// <summary>
        /// Parses the XML text and returns its document element as a node typed by the given
        /// schema.
        /// </summary>
        private static XSElementNode Root(XSSchema schema, string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return XSElementNode.GetDocumentElementNode(schema, doc, null);
        }

        /// <summary>
        /// Scans the element's attribute nodes linearly and returns the first whose declared
        /// attribute has the given name, or null when there is none.
        /// </summary>
        private static XSAttributeNode Attribute(XSElementNode element, string name)
        {
            IJIterator it = element.GetAttributes().Iterator();
            while (it.HasNext())
            {
                XSAttributeNode attribute = (XSAttributeNode)it.Next();
                if (attribute.GetAttribute().Name == name)
                {
                    return attribute;
                }
            }
            return null;
        }

        [Fact]
        public void DocumentValuesAreParsedByTheirSchemaTypes()
        {
            XSElementNode order = Root(SchemaTests.Load(), ShopSchema.Order("3", "TRUE"));
            Assert.Equal(7, ((JInteger)Attribute(order, "id").GetLegalValue()).IntValue());
            // Assert.Same requires the shared JBoolean.TRUE instance, not merely an equal value,
            // and the upper-case text "TRUE" is accepted here.
            Assert.Same(JBoolean.TRUE, Attribute(order, "paid").GetLegalValue());

            XSElementNode item = order.GetFirstChild();
            Assert.Equal(2.5, ((JDouble)Attribute(item, "price").GetLegalValue()).DoubleValue());
            // The quantity element is the second child of the item.
            XSElementNode qty = item.GetFirstChild().GetNextSibling();
            // SmallQuantity restricts Quantity, which restricts xs:int.
            Assert.Equal(3, ((JInteger)qty.GetLegalValue()).IntValue());
            // The union tries xs:int first, then the string enumeration.
            Assert.Equal("M", qty.GetNextSibling().GetLegalValue());

            XSElementNode placed = item.GetNextSibling();
            JDate date = (JDate)placed.GetLegalValue();
            Assert.Equal(1078650302000L, date.GetTime());
            // The element after the placement date must parse to a value.
            Assert.False(placed.GetNextSibling().IsIllegalValue());
            Assert.NotNull(placed.GetNextSibling().GetLegalValue());
        }

        [Fact]
        public void FractionsOfSecondsAreReadAsMilliseconds()
        {
            // Each fraction of a second is read as milliseconds: .03 is 30 ms and .005 is 5 ms,
            // and each written form comes back unchanged.
            Assert.Equal("PT55.03S", new XSDurationParser("PT55.03S").GetDuration().ToString());
            Assert.Equal("PT0.005S", new XSDurationParser("PT0.005S").GetDuration().ToString());
            Assert.Equal("PT1.5S", new XSDurationParser("PT1.5S").GetDuration().ToString());
            // The .05 fraction adds 50 ms to the whole second.
            Assert.Equal(1078650302050L, new XSDateParser("2004-03-07T09:05:02.05Z").GetDate().GetTime());
        }

        [Fact]
        public void ZoneOffsetsOfDatesAndTimesAreKept()
        {
            // The two date-only values differ by 25,200,000 ms, or seven hours, which is the gap
            // between the offsets -05:00 and +02:00.
            Assert.Equal(1078635600000L, new XSDateParser("2004-03-07-05:00").GetDate().GetTime());
            Assert.Equal(1078610400000L, new XSDateParser("2004-03-07+02:00").GetDate().GetTime());
            // This value is 32,702,000 ms, or 9 h 5 min 2 s, after the date-only value with the
            // same offset. It is also 18,000,000 ms, or five hours, after the UTC instant tested
            // above without its 50 ms.
            Assert.Equal(1078668302000L, new XSDateParser("2004-03-07T09:05:02-05:00").GetDate().GetTime());
        }

        [Fact]
        public void MonthWrittenAsInXmlSchema10IsThatMonth()
        {
            // Both written forms must give the same instant.
            Assert.Equal(new XSDateParser("--03").GetDate().GetTime(), new XSDateParser("--03--").GetDate().GetTime());
        }

        [Fact]
        public void ValuesThatDoNotParseAreIllegal()
        {
            XSElementNode order = Root(SchemaTests.Load(), ShopSchema.Order("lots", "yes"));
            // The quantity is the second child of the order's first item.
            XSElementNode qty = order.GetFirstChild().GetFirstChild().GetNextSibling();
            Assert.True(qty.IsIllegalValue());
            Assert.Null(qty.GetLegalValue());
            // An illegal value still keeps its text as the raw value.
            Assert.Equal("lots", qty.GetRawValue());
            // "yes" is not accepted as a boolean, while the id attribute in the same document
            // stays legal.
            Assert.True(Attribute(order, "paid").IsIllegalValue());
            Assert.False(Attribute(order, "id").IsIllegalValue());
        }

        [Fact]
        public void BooleanOneIsTrue()
        {
            XSElementNode order = Root(SchemaTests.Load(), ShopSchema.Order("3", "1"));
            Assert.Same(JBoolean.TRUE, Attribute(order, "paid").GetLegalValue());
        }
    }
}
