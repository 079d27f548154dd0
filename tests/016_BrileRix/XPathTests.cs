/*
 * Exercises the XPath layer over DocumentInstance and DocumentMap. It covers parsing with and
 * without schema validation, evaluation to typed XPathObjects, the ap extension functions held by
 * FunctionManager, and the !name document steps that address documents of a map. It also covers
 * expression trees and destinations that create the elements they name. Namespaces builds the
 * prefix map every expression here is compiled with, binding ap to the extension namespace and s
 * to urn:s. Expressions are made by XPathExpressionFactory.Create and run by Evaluate on a
 * document or a map, and syntax errors surface as XsltException.
 */
using System.Xml.Xsl;
using BrileRix.Monitoring;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Xmlaccess
{
    public class XPathTests
    {
        private const string AP = "http://namespace.brilerix.com/amf";

        /// <summary>
        /// Each call builds a new map, so one test's prefixes cannot leak into another's.
        /// </summary>
        private static NamespaceMap Namespaces()
        {
            NamespaceMap map = new NamespaceMap();
            map.Add("ap", AP);
            map.Add("s", "urn:s");
            return map;
        }

        [Fact]
        public void ParsesADocumentAndEvaluatesPathsAndOperators()
        {
            DocumentInstance doc = DocumentInstanceFactory.Create(
                System.Text.Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='UTF-8'?><s:r xmlns:s='urn:s'><v>2</v><v>4</v><w a='x'/></s:r>"), false);
            // The encoding comes from the XML declaration and is reported in lowercase.
            Assert.Equal("utf-8", doc.GetEncoding());
            Assert.Equal("r", doc.GetDOM().DocumentElement.LocalName);

            // Two v elements give a count of 2, so 2 * 10 - 1 = 19.
            XPathObject count = doc.Evaluate(XPathExpressionFactory.Create("count(/s:r/v) * 10 - 1", Namespaces()));
            Assert.Equal(XPathObject.NUMBER, count.GetTypeCode());
            Assert.Equal(19.0, count.AsNumber());
            // Only the v with value 4 passes the filter; the union with the a attribute comes back
            // in document order, element first, then the attribute value x.
            XPathObject nodes = doc.Evaluate(XPathExpressionFactory.Create("//v[. > 2] | /s:r/w/@a", Namespaces()));
            Assert.Equal(XPathObject.NODE_SET, nodes.GetTypeCode());
            BrileRix.DOM.NodeIterator it = nodes.AsNodeSet();
            Assert.Equal("4", it.NextNode().InnerText);
            Assert.Equal("x", it.NextNode().Value);
            Assert.Null(it.NextNode());
            // No v equals 3, and the context node itself matches ancestor-or-self::node(), so the
            // whole expression is true.
            Assert.True(doc.Evaluate(XPathExpressionFactory.Create("not(s:r/v = 3) and ancestor-or-self::node()", Namespaces())).AsBoolean());
        }

        [Fact]
        public void NodeIteratorTakesAWholeDocumentAsItsContext()
        {
            System.Xml.XmlDocument doc = DocumentInstanceFactory.Create("<r><v>2</v><v>4</v></r>", false).GetDOM();
            // The path r/v is relative, yet with the document node as context it reaches the root
            // r and both of its v children.
            BrileRix.DOM.NodeIterator it = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(doc, "r/v");
            Assert.Equal("2", it.NextNode().InnerText);
            Assert.Equal("4", it.NextNode().InnerText);
            Assert.Null(it.NextNode());
        }

        [Fact]
        public void ValidatingParseChecksTheDocumentAgainstTheGivenSchema()
        {
            string xsd = System.IO.Path.GetTempFileName();
            // The schema requires sku to be three digits, a hyphen and two capital letters, so
            // 123-AB passes and 12-x fails.
            System.IO.File.WriteAllText(xsd, "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:p'>"
                + "<xs:element name='part'><xs:complexType><xs:attribute name='sku'><xs:simpleType>"
                + "<xs:restriction base='xs:string'><xs:pattern value='\\d{3}-[A-Z]{2}'/></xs:restriction>"
                + "</xs:simpleType></xs:attribute></xs:complexType></xs:element></xs:schema>");
            ParserFeatures features = new ParserFeatures();
            features.SetValidatingParser(true);
            // The schema file is registered for urn:p, so documents in that namespace are
            // validated against it.
            features.AddSchemaDefinition("urn:p", xsd);
            DocumentInstanceFactory.Create("<part xmlns='urn:p' sku='123-AB'/>", false, features);
            Assert.ThrowsAny<System.Xml.Schema.XmlSchemaException>(
                () => DocumentInstanceFactory.Create("<part xmlns='urn:p' sku='12-x'/>", false, features));
            System.IO.File.Delete(xsd);
        }

        [Fact]
        public void ApFunctionsAndDocumentStepsRunThroughTheFunctionManager()
        {
            DocumentInstance doc = DocumentInstanceFactory.Create("<r><v>2</v><v>x</v><v>4</v></r>", false);
            // ap:avg over 2, x and 4 gives 3, that is (2 + 4) / 2, so the non-numeric x is left
            // out of the average instead of being counted.
            Assert.Equal(3.0, doc.Evaluate(XPathExpressionFactory.Create("ap:avg(/r/v)", Namespaces())).AsNumber());

            DocumentMap map = DocumentMapFactory.Create();
            map.Add("request", DocumentInstanceFactory.Create("<req><id>7</id></req>", false));
            map.Add("response", doc);
            // !request and !response pick documents from the map by the names they were added
            // under: 7 + max(2, x, 4) = 11.
            XPathObject id = map.Evaluate(XPathExpressionFactory.Create("!request/req/id + ap:max(!response/r/v)", Namespaces()));
            Assert.Equal(11.0, id.AsNumber());
        }

        [Fact]
        public void FunctionsAreFoundByNamespaceAndName()
        {
            // An ap call is evaluated before the lookups, which then find built-in ap functions by
            // namespace URI and local name.
            DocumentInstanceFactory.Create("<r/>", false).Evaluate(XPathExpressionFactory.Create("ap:min(/r)", Namespaces()));
            Assert.NotNull(FunctionManager.GetFunctionObject(AP, "documentAxis"));
            Assert.Equal("max", FunctionManager.GetFunction(AP, "max").GetName());
            // The same local name under another namespace, or an unknown name, gives null.
            Assert.Null(FunctionManager.GetFunctionObject("urn:other", "max"));
            Assert.Null(FunctionManager.GetFunctionObject(AP, "nosuch"));

            DocumentInstance doc = DocumentInstanceFactory.Create("<r/>", false);
            // Calling an unknown function, or max with two arguments, throws.
            Assert.ThrowsAny<System.Exception>(() => doc.Evaluate(XPathExpressionFactory.Create("ap:nosuch(1)", Namespaces())));
            Assert.ThrowsAny<System.Exception>(() => doc.Evaluate(XPathExpressionFactory.Create("ap:max(1, 2)", Namespaces())));
        }

        [Fact]
        public void ANullResultOfAFunctionDeclaredAsStringIsTheEmptyString()
        {
            // fetchFromSnapshotBuffer is declared string and gives null when it has nothing to fetch.
            FunctionManager.InstallFunction(new FetchFromBufferDesc(), new FetchFromBufferExec());
            DocumentInstance doc = DocumentInstanceFactory.Create("<r/>", false);
            XPathObject fetched = doc.Evaluate(XPathExpressionFactory.Create("ap:fetchFromSnapshotBuffer('buffer')", Namespaces()));
            // The declared type wins: a null result is still typed STRING, with the empty string
            // as its value.
            Assert.Equal(XPathObject.STRING, fetched.GetTypeCode());
            Assert.Equal("", fetched.AsString());
        }

        [Fact]
        public void SyntaxErrorsAreRejectedOrMarkedInvalid()
        {
            // An unclosed predicate, a missing operand, and an undeclared prefix x on a document
            // step all throw on create.
            Assert.Throws<XsltException>(() => XPathExpressionFactory.Create("/r/v[1", Namespaces()));
            Assert.Throws<XsltException>(() => XPathExpressionFactory.Create("1 +", Namespaces()));
            Assert.Throws<XsltException>(() => XPathExpressionFactory.Create("!x:doc/a", Namespaces()));
            // The third argument, true, lets an unparsable expression be created and marked
            // invalid instead of throwing; evaluating it then throws.
            XPathExpression invalid = XPathExpressionFactory.Create("f(,)", Namespaces(), true);
            Assert.False(invalid.IsValid());
            Assert.Throws<XsltException>(() => DocumentInstanceFactory.Create("<r/>", false).Evaluate(invalid));
        }

        [Fact]
        public void ExpressionTreeRebuildsTheExpression()
        {
            XPathExpression expr = XPathExpressionFactory.Create("!request/a//b[@c = 'd'] and count(e) > 2", Namespaces());
            BrileRix.Xmlaccess.XPath.ExpressionNode tree = expr.GetExpressionTree();
            // The tree prints the expression back in a normal form, with the single-quoted string
            // literal turned to double quotes.
            Assert.Equal("!request/a//b[@c = \"d\"] and count(e) > 2", tree.GetFullName());
            // The full expression is not OK on a map, while a lone document path such as
            // !request/a is.
            Assert.False(tree.IsOKOnMap());
            Assert.True(XPathExpressionFactory.Create("!request/a", Namespaces()).GetExpressionTree().IsOKOnMap());
        }

        [Fact]
        public void FunctionCalledWithoutArgumentsReadsTheContextNode()
        {
            // Each of these reads the context node or context position even with no arguments, so
            // none counts as constant, absolute or fit for a map; true() needs no context and is
            // constant.
            foreach (string call in new[] { "string()", "name()", "position() = last()" })
            {
                BrileRix.Xmlaccess.XPath.ExpressionNode tree = XPathExpressionFactory.Create(call, Namespaces()).GetExpressionTree();
                Assert.False(tree.IsOKOnMap() || tree.IsAbsolute() || tree.IsConstant(), call);
            }
            Assert.True(XPathExpressionFactory.Create("true()", Namespaces()).GetExpressionTree().IsConstant());
        }

        [Fact]
        public void ExpressionTreeToolWritesVariablesAndFunctionsAsXml()
        {
            string file = System.IO.Path.GetTempFileName();
            // Main takes an expression and an output file and writes the tree as XML; here the
            // root is the > operator, with the call f($a, 1) and the number 3 below it.
            BrileRix.Xmlaccess.XPath.ExpressionTree.Main(new string[] { "f($a, 1) > 3", file });
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.Load(file);
            System.IO.File.Delete(file);
            // The variable $a appears as a LeafNode under the FunctionNode.
            Assert.Equal("$a", xml.SelectSingleNode("/BinaryOperatorNode/FunctionNode/LeafNode").InnerText);
            Assert.Equal("3", xml.SelectSingleNode("/BinaryOperatorNode/NumberNode").InnerText);
        }
    
        [Fact]
        public void DestinationsCreateTheElementsTheyName()
        {
            DocumentMap map = DocumentMapFactory.Create();
            map.Add("response", DocumentInstanceFactory.Create("<s:out xmlns:s='urn:s'><item>1</item></s:out>", false));
            // position()=3 names a third item where only one exists, so evaluating the destination
            // creates the missing items up to the third and then its value child.
            XPathDestination dest = XPathDestinationFactory.Create("document::response/s:out/item[position()=3]/value", Namespaces());
            Assert.True(dest.HasDocument());
            System.Xml.XmlElement created = map.Evaluate(dest);
            Assert.Equal("value", created.Name);
            Assert.Equal(3, map.GetDocument("response").DocumentElement.ChildNodes.Count);
            // An unclosed predicate throws on create, and a root step other that does not match
            // the out root throws on evaluation.
            Assert.Throws<XsltException>(() => XPathDestinationFactory.Create("document::response/s:out[", Namespaces()));
            Assert.Throws<XsltException>(() => map.Evaluate(XPathDestinationFactory.Create("document::response/other", Namespaces())));
        }

        [Fact]
        public void SequenceFunctionsAddItemByItemAndJoinTheItems()
        {
            DocumentInstance doc = DocumentInstanceFactory.Create("<r><a>1</a><a>2</a><b>3</b><b>5</b></r>", false);
            // ap:add pairs the items, 1+3 and 2+5, giving 4 and 7, and ap:join then puts a comma
            // between them.
            XPathObject joined = doc.Evaluate(XPathExpressionFactory.Create("ap:join(ap:add(/r/a, /r/b), ',')", Namespaces()));
            Assert.Equal("4,7", joined.AsString());
        }
    }
}
