/*
 * Loads XML schemas into the XSSchema model and checks the result. It walks types through
 * elements, particles, attributes and facets, and covers simple types built by restriction and by
 * union. It also checks an import resolved from a built-in copy, schemas of one WSDL resolving
 * each other by namespace, the default schema of built-in types, and attribute groups. Load reads
 * the ShopSchema text through an InputSource over a JStringReader.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.SAX;
using BrileRix.XmlSchema;
using BrileRix.Xmlaccess.Xml;
using System.Xml;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.XmlSchema
{
    public class SchemaTests
    {
        private const string XSD = "http://www.w3.org/2001/XMLSchema";

        internal static XSSchema Load()
        {
            return XSSchemaFactory.Load(new InputSource(new JStringReader(ShopSchema.Xsd)));
        }

        [Fact]
        public void LoadedSchemaIsWalkedThroughItsTypes()
        {
            XSSchema schema = Load();
            Assert.Equal(ShopSchema.NS, schema.GetTargetNamespace());
            Assert.Equal("qualified", schema.GetElementFormDefault());

            XSElementDeclaration order = schema.GetElementDeclaration(new QName(ShopSchema.NS, "order"));
            XSComplexType orderType = (XSComplexType)order.GetElementType();
            // The type of order is declared inline, so it has no name.
            Assert.Null(orderType.GetName());
            Assert.Equal("elementOnly", orderType.GetContentTypeAsString());
            // The id attribute is unqualified, so it is looked up with a null namespace, and its
            // type resolves to int.
            Assert.Equal("int", orderType.GetAttributeDeclaration(new QName(null, "id")).GetAttributeType().GetName().GetLocalname());

            XSGroup sequence = (XSGroup)orderType.GetParticle();
            Assert.Equal(XSGroup_Constants.SEQUENCE, sequence.GetGroupType());
            IJIterator items = sequence.GetItems().Iterator();
            // The first entry of the order sequence is item, declared maxOccurs unbounded.
            XSElementDeclaration item = (XSElementDeclaration)items.Next();
            Assert.True(item.IsUnbounded());
            XSComplexType itemType = (XSComplexType)item.GetElementType();
            Assert.Equal(new QName(ShopSchema.NS, "Item"), itemType.GetName());
            Assert.Equal("required", itemType.GetAttributeDeclaration(new QName(null, "sku")).GetUse());
            // Item has exactly two attributes, sku and price, and its own sequence holds four
            // elements: name, qty, size and note.
            Assert.Equal(2, itemType.GetAttributeDeclarations().Size());

            XSGroup itemContent = (XSGroup)itemType.GetParticle();
            Assert.Equal(4, itemContent.GetItems().Size());
            Assert.Equal("sequence", itemContent.GetGroupTypeAsString());

            // A restriction of a restriction: facets of both, the inherited ones first; the
            // built-in root is found through the chain.
            XSSimpleType small = schema.GetSimpleType(new QName(ShopSchema.NS, "SmallQuantity"));
            Assert.Equal(new QName(XSD, "int"), small.GetBuiltInBaseType().GetName());
            Assert.Equal(new QName(ShopSchema.NS, "Quantity"), small.GetBaseType().GetName());
            // GetFacets(true) includes inherited facets. Quantity's minInclusive 1 comes first,
            // then SmallQuantity's maxInclusive 10, and Quantity's maxInclusive 100 is not in the
            // list, giving a count of 2.
            IJCollection facets = ((XSSimpleTypeContentRestriction)small.GetContent()).GetFacets(true);
            Assert.Equal(2, facets.Size());
            IJIterator it = facets.Iterator();
            XSFacet first = (XSFacet)it.Next();
            Assert.Equal("minInclusive", first.GetName());
            Assert.Equal("1", first.GetValue());
            Assert.Equal("10", ((XSFacet)it.Next()).GetValue());

            XSSimpleType size = schema.GetSimpleType(new QName(ShopSchema.NS, "Size"));
            // Size is a union of xs:int and SizeName, so it has two member types.
            Assert.Equal(2, ((XSSimpleTypeContentUnion)size.GetContent()).GetMemberTypes().Size());

            // The SOAP encoding schema is imported without a location, from its built-in copy.
            XSComplexType array = schema.GetComplexType(new QName(ShopSchema.NS, "Items"));
            Assert.Equal(new QName("http://schemas.xmlsoap.org/soap/encoding/", "Array"), array.GetBaseType().GetName());
            Assert.NotNull(schema.GetImportedSchema("http://schemas.xmlsoap.org/soap/encoding/"));

            // The dump prints complex types with their qualified names, and Item comes before
            // Items.
            string dump = schema.ToString();
            Assert.Contains("[COMPLEXTYPE: Name=\"urn:shop:Item\"", dump);
            Assert.True(dump.IndexOf("urn:shop:Item\"") < dump.IndexOf("urn:shop:Items\""));
        }

        [Fact]
        public void SchemasOfOneWsdlResolveEachOtherByNamespace()
        {
            XmlDocument wsdl = new XmlDocument();
            wsdl.LoadXml(
                "<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' xmlns:xs='http://www.w3.org/2001/XMLSchema'" +
                "             xmlns:a='urn:a' xmlns:b='urn:b'><types>" +
                "<xs:schema targetNamespace='urn:a'><xs:import namespace='urn:b'/>" +
                "  <xs:element name='req' type='b:Point'/></xs:schema>" +
                "<xs:schema targetNamespace='urn:b'><xs:complexType name='Point'><xs:sequence>" +
                "  <xs:element name='x' type='xs:int'/></xs:sequence></xs:complexType></xs:schema>" +
                "</types></definitions>");
            IJMap schemata = new JHashMap();
            // Each xs:schema element under types goes in as a key with a null value.
            foreach (XmlNode node in wsdl.DocumentElement.FirstChild.ChildNodes)
            {
                schemata.Put(node, null);
            }
            // The result maps each target namespace to its loaded schema, which is how urn:a finds
            // b:Point in urn:b although its import gives no location.
            IJMap loaded = XSSchemaFactory.Load(schemata, null);
            Assert.Equal(2, loaded.Size());
            XSSchema a = (XSSchema)loaded.Get("urn:a");
            XSType type = a.GetElementDeclaration(new QName("urn:a", "req")).GetElementType();
            Assert.Equal(new QName("urn:b", "Point"), type.GetName());
            // Each schema holds only its own declarations, so urn:b does not answer for the
            // element of urn:a.
            Assert.Null(((XSSchema)loaded.Get("urn:b")).GetElementDeclaration(new QName("urn:a", "req")));
        }

        [Fact]
        public void DefaultSchemaAnswersForBuiltInTypes()
        {
            XSSimpleType dateTime = XSSchemaFactory.GetDefault().GetSimpleType(new QName(XSD, "dateTime"));
            Assert.True(dateTime.IsBuiltInType());
            // A built-in type is its own built-in base.
            Assert.Same(dateTime, dateTime.GetBuiltInBaseType());
        }

        [Fact]
        public void AttributeGroupListsTheAttributesOfTheGroupsItReferences()
        {
            XSSchema schema = XSSchemaFactory.Load(new InputSource(new JStringReader(
                "<xs:schema xmlns:xs='" + XSD + "' xmlns:a='urn:a' targetNamespace='urn:a'>" +
                "<xs:attributeGroup name='base'><xs:attribute name='id' type='xs:int'/></xs:attributeGroup>" +
                "<xs:attributeGroup name='all'><xs:attributeGroup ref='a:base'/>" +
                "<xs:attribute name='lang' type='xs:string'/></xs:attributeGroup></xs:schema>")));
            // The group all references base, so its attributes are id from base plus its own lang.
            Assert.Equal(2, schema.GetAttributeGroup(new QName("urn:a", "all")).GetAttributes().Size());
        }
    }
}
