/*
 * Holds the schema text for namespace urn:shop and a builder for order documents of it. The schema
 * layers a restriction on a restriction, with SmallQuantity narrowing Quantity to at most 10. It
 * also has an enumeration joined with xs:int in a union, and a complex type with required and
 * optional attributes and elements. A SOAP-encoded array is restricted from a schema imported with
 * no location, and the order element has an anonymous complex type. Order lets a caller vary qty
 * and paid; a qty above 10, for instance, falls outside SmallQuantity.
 */
namespace BrileRix.Tests.XmlSchema
{
    /// <summary>The schema the 017 tests load, and documents of it.</summary>
    internal static class ShopSchema
    {
        /// <summary>
        /// Both targetNamespace and the tns prefix in Xsd use this value.
        /// </summary>
        internal const string NS = "urn:shop";

        /// <summary>
        /// The SOAP encoding import has no schemaLocation, so the loader resolves it from its
        /// built-in copy, as SchemaTests checks.
        /// </summary>
        internal const string Xsd =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:shop'" +
            "           xmlns:enc='http://schemas.xmlsoap.org/soap/encoding/'" +
            "           targetNamespace='urn:shop' elementFormDefault='qualified'>" +
            "  <xs:import namespace='http://schemas.xmlsoap.org/soap/encoding/'/>" +
            "  <xs:simpleType name='Quantity'>" +
            "    <xs:restriction base='xs:int'><xs:minInclusive value='1'/><xs:maxInclusive value='100'/></xs:restriction>" +
            "  </xs:simpleType>" +
            "  <xs:simpleType name='SmallQuantity'>" +
            "    <xs:restriction base='tns:Quantity'><xs:maxInclusive value='10'/></xs:restriction>" +
            "  </xs:simpleType>" +
            "  <xs:simpleType name='SizeName'>" +
            "    <xs:restriction base='xs:string'><xs:enumeration value='S'/><xs:enumeration value='M'/></xs:restriction>" +
            "  </xs:simpleType>" +
            "  <xs:simpleType name='Size'><xs:union memberTypes='xs:int tns:SizeName'/></xs:simpleType>" +
            "  <xs:complexType name='Item'>" +
            "    <xs:sequence>" +
            "      <xs:element name='name' type='xs:string'/>" +
            "      <xs:element name='qty' type='tns:SmallQuantity'/>" +
            "      <xs:element name='size' type='tns:Size' minOccurs='0'/>" +
            "      <xs:element name='note' type='xs:string' minOccurs='0' maxOccurs='unbounded'/>" +
            "    </xs:sequence>" +
            "    <xs:attribute name='sku' type='xs:string' use='required'/>" +
            "    <xs:attribute name='price' type='xs:double'/>" +
            "  </xs:complexType>" +
            "  <xs:complexType name='Items'>" +
            "    <xs:complexContent><xs:restriction base='enc:Array'>" +
            "      <xs:attribute ref='enc:arrayType'/>" +
            "    </xs:restriction></xs:complexContent>" +
            "  </xs:complexType>" +
            "  <xs:element name='order'>" +
            "    <xs:complexType>" +
            "      <xs:sequence>" +
            "        <xs:element name='item' type='tns:Item' maxOccurs='unbounded'/>" +
            "        <xs:element name='placed' type='xs:dateTime'/>" +
            "        <xs:element name='wait' type='xs:duration' minOccurs='0'/>" +
            "      </xs:sequence>" +
            "      <xs:attribute name='id' type='xs:int'/>" +
            "      <xs:attribute name='paid' type='xs:boolean'/>" +
            "    </xs:complexType>" +
            "  </xs:element>" +
            "</xs:schema>";

        /// <summary>
        /// qty and paid are inserted into the text as given. The rest is fixed: id 7, one item A1
        /// of size M, a placed timestamp and a wait of one day two hours.
        /// </summary>
        internal static string Order(string qty, string paid)
        {
            return "<s:order xmlns:s='urn:shop' id='7' paid='" + paid + "'>" +
                   "<s:item sku='A1' price='2.5'><s:name>Pen</s:name><s:qty>" + qty + "</s:qty><s:size>M</s:size></s:item>" +
                   "<s:placed>2004-03-07T09:05:02Z</s:placed><s:wait>P1DT2H</s:wait></s:order>";
        }
    }
}
