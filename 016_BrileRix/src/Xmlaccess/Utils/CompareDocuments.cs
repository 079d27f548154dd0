/*
 * Compares two XML documents, given as file names or as DOM nodes, and returns the empty string
 * when they match or a message describing the first difference found. The file overload parses
 * both files and hands their DOMs to the node overload, which creates a Comparer holding the two
 * display names used in every message. Comparer.Compare walks both trees in step: node types must
 * match, then elements are checked by name, by attribute set and finally by children through
 * ProcessChildren, which recurses back into Compare for each child pair. Namespace declarations
 * and comments are ignored, adjacent character data is merged, and text is compared after trimming
 * and normalising line endings. NameKey gives attributes a namespace-aware identity for the lookup
 * maps.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.IO;
using BrileRix.Framework.Text;
using BrileRix.DOM;

namespace BrileRix.Xmlaccess.Utils
{

    using JSystem = BrileRix.Framework.Lang.JSystem;
    using JFileInputStream = BrileRix.Framework.IO.JFileInputStream;
    using JArrayList = BrileRix.Framework.Util.JArrayList;
    using JHashMap = BrileRix.Framework.Util.JHashMap;
    using JInteger = BrileRix.Framework.Lang.JInteger;
    using JMessageFormat = BrileRix.Framework.Text.JMessageFormat;
    using JStringBuilder = BrileRix.System_Mappings.StringBuilder;

    using IJList = BrileRix.Framework.Util.IJList;
    using IJMap = BrileRix.Framework.Util.IJMap;
    using IJIterator = BrileRix.Framework.Util.IJIterator;

    /// <summary>* A small utility to help identify differences between XML documents.
    ///  *
    ///  <p> The intended use case, given that XML can be quite painful to
    ///  understand when things go badly wrong, mainly involves cases where
    ///  there is a notion of correctness (i.e., a "gold file"). Comparing
    ///  a given file with what the gold file told us is supposed to be
    ///  there would then help in determining the cause of the problem.</p>
    /// </summary>
    public class CompareDocuments
    {
        /// <summary>*
        ///  If documents compare equal according to the logic of {@link
        ///  #compare(Node,String,Node,String)}, {@link #compare(String,String)}
        ///  will return this constant.
        /// </summary>
        public const System.String NO_DIFFS = "";

        /// <summary>*
        ///  Usage: CompareDocuments file1 file2
        /// </summary>
        public static void Main(System.String[] args)
        {
            // Both arguments are required; with fewer than two, indexing args throws before any
            // file is read. Since == on strings compares values, any empty result prints as equal.
            System.String diffs = Compare(args[0], args[1]);
            if (diffs == NO_DIFFS)
                JSystem.Out.Println("documents are equal");
            else
                JSystem.Out.Println(diffs);
        }

        /// <summary>*
        ///  Given two XML file names, compares them and returns either
        ///  {@link #NO_DIFFS} or a message identifying the first problem
        ///  found. The comparison logic employed here is identical to that
        ///  provided by {@link #compare(Node,String,Node,String)}.
        ///  *
        ///  @throws Exception Most typically, XMLException
        /// </summary>
        public static System.String Compare(System.String first, System.String second)
        {
            // Both streams start null so the finally block closes only those actually opened: if
            // opening the second file throws, the first is still closed. Any parse or I/O
            // exception propagates to the caller after cleanup.
            JFileInputStream in1 = null, in2 = null;
            try
            {
                in1 = new JFileInputStream(first);
                in2 = new JFileInputStream(second);
                DocumentInstance doc1 = DocumentInstanceFactory.Create(in1, false);
                DocumentInstance doc2 = DocumentInstanceFactory.Create(in2, false);

                // The file names double as the display names in any difference message.
                return Compare(doc1.GetDOM(), first, doc2.GetDOM(), second);
            }
            finally
            {
                if (in1 != null)
                    in1.Close();
                if (in2 != null)
                    in2.Close();
            }
        }

        /// <summary>*
        ///  This is the overloaded version of {@link
        ///  #compare(String,String)} for use when DOM nodes are available.
        ///  {@link #compare(String,String)} uses it.
        /// </summary>
        public static System.String Compare(XmlNode first, System.String name1, XmlNode second,
            System.String name2)
        {
            // Reference check first: the same node, or two nulls, counts as equal without walking
            // anything, while a single null is reported by its display name.
            if (first == second)
                return NO_DIFFS;
            if (first == null)
                return Support.ToString(name1) + " is null";
            if (second == null)
                return Support.ToString(name2) + " is null";

            Comparer comparer = new Comparer(name1, name2);
            return comparer.Compare("<root>", 1, first, second);
        }

        /// <summary>*
        ///  Worker object for doing compares. This avoids us having to
        ///  pass a lot of context between the recursive calls.
        /// </summary>
        internal class Comparer
        {
            /// <summary>
            /// Display names of the two sides, fixed for one comparison and placed into every
            /// message so the reader knows which document said what.
            /// </summary>
            private System.String Name1;
            private System.String Name2;

            internal Comparer(System.String name1, System.String name2)
            {
                this.Name1 = name1;
                this.Name2 = name2;
            }

            /// <summary>*
            ///  This is the recursive nub at the center of the whole thing.
            ///  It compares the two given nodes to see if they are "the same".
            /// </summary>
            virtual internal System.String Compare(System.String parentName, int number, XmlNode first, XmlNode second)
            {
                System.String FORMAT = "{1}/*[{0}]";

                System.String nodeID = JMessageFormat.Format(FORMAT,
                    new Object[]{new JInteger(number),
                                    parentName});
                // Mismatched node types end the comparison at once, so every case below can assume
                // both nodes share one type.
                int type = NodeSupport.GetNodeType(first);
                if (type != NodeSupport.GetNodeType(second))
                {
                    System.String FORMAT2 = "In {0}, {1} is a {2}, while in {3} it''s a {4}";
                    return JMessageFormat.Format(FORMAT2,
                        new Object[]{Name1,
                                        nodeID,
                                        XMLUtils.NodeTypeString(NodeSupport.GetNodeType(first)),
                                        Name2,
                                        XMLUtils.NodeTypeString(NodeSupport.GetNodeType(second))});
                }

                switch(type)
                {
                    // These types compare equal whatever their content.
                    case NodeSupport.PROCESSING_INSTRUCTION_NODE:
                    case NodeSupport.ENTITY_REFERENCE_NODE:
                    case NodeSupport.ENTITY_NODE:
                    case NodeSupport.NOTATION_NODE:
                    case NodeSupport.DOCUMENT_TYPE_NODE:
                        // no way to test these right now. also, these don't
                        // really seem all that useful in real life. most of
                        // them have to do with specific validation-related
                        // DTD constructs.
                        return NO_DIFFS;
                    case NodeSupport.ATTRIBUTE_NODE:
                        return CheckAttribute(nodeID, first, second);
                    case NodeSupport.CDATA_SECTION_NODE:
                    case NodeSupport.COMMENT_NODE:
                    case NodeSupport.TEXT_NODE:
                        // Leading and trailing whitespace is trimmed first, so "  x\n" and "x"
                        // match and two whitespace-only nodes are equal; whitespace inside the
                        // text still counts.
                        System.String text1 = first.Value.Trim();
                        System.String text2 = second.Value.Trim();
                        if (text1.Length == 0 && text2.Length == 0)
                        {
                            return NO_DIFFS;
                        }
                        StringBuilder buf1 = new StringBuilder(text1.Length);
                        StringBuilder buf2 = new StringBuilder(text2.Length);
                        // Both sides are normalised to \n line endings before the equality test,
                        // but the message below reports the trimmed, unnormalised text.
                        CookNewlines(text1, buf1);
                        CookNewlines(text2, buf2);
                        if (buf1.ToString().Equals(buf2.ToString()))
                            return NO_DIFFS;
                        System.String FORMAT2 = "In {0}, {1} has textual value:\n{2}\nwhile in {3} it''s:\n{4}\n";
                        return JMessageFormat.Format(FORMAT2,
                            new Object[]{Name1,
                                            nodeID,
                                            text1,
                                            Name2,
                                            text2});

                    case NodeSupport.DOCUMENT_NODE:
                    case NodeSupport.DOCUMENT_FRAGMENT_NODE:
                        // Document and fragment nodes carry no name or attributes here; only their
                        // children are compared, under the unchanged parent path.
                        return ProcessChildren(parentName, first, second);
                    case NodeSupport.ELEMENT_NODE:
                        // Name is checked before attributes, so a renamed element is reported as a
                        // name difference rather than as an attribute or child mismatch.
                        System.String result = CheckName(nodeID, first, second);
                        if (result != NO_DIFFS)
                            return result;
                        parentName = Support.ToString(parentName) + "/" + Support.ToString(first.Name);
                        IJMap attrs1 = MakeAttrMap(first);
                        IJMap attrs2 = MakeAttrMap(second);
                        // Counting first means that finding every key of attrs1 in attrs2 proves
                        // the two sets are equal; the loop need not check the other direction.
                        if (attrs1.Size() != attrs2.Size())
                        {
                            System.String FORMAT3 = "In {0}, {1} has {2} attributes, while "
                                + "in {3} it has {4}";
                            return JMessageFormat.Format(FORMAT3,
                                new Object[]{Name1,
                                                parentName,
                                                new JInteger(attrs1.Size()),
                                                Name2,
                                                new JInteger(attrs2.Size())});
                        }
                        IJIterator keys = attrs1.KeySet().Iterator();
                        while (keys.HasNext())
                        {
                            // Keys are NameKeys, so a namespaced attribute matches by URI and
                            // local name even when its prefix differs between the documents.
                            NameKey name = (NameKey)keys.Next();
                            XmlAttribute attr1 = (XmlAttribute) attrs1.Get(name);
                            XmlAttribute attr2 = (XmlAttribute) attrs2.Get(name);
                            if (attr2 == null)
                            {
                                System.String FORMAT3 = "In {0}, {1} has attribute {2}, while in {3} it does not";
                                return JMessageFormat.Format(FORMAT3,
                                    new Object[]{Name1,
                                                    parentName,
                                                    name,
                                                    Name2});
                            }
                            // CheckAttribute checks the name again and then compares the values
                            // exactly, with no trimming.
                            System.String attrDiffs = CheckAttribute(parentName, attr1, attr2);
                            if (attrDiffs != NO_DIFFS)
                                return attrDiffs;
                        }
                        // Children are compared only once the name and all attributes match.
                        return ProcessChildren(parentName, first, second);
                }
                // Reached for any node type not listed in the switch; the numeric type is
                // reported.
                return "Unknown node type: " + type;
            }

            /// <summary>
            /// Appends s to sb with each line break turned into a single \n: \r\n, \n\r and a lone
            /// \r all become \n, while \n\n stays two breaks. For example "a\r\nb\rc" yields
            /// "a\nb\nc". The i + 1 &lt; limit checks keep the lookahead inside the string.
            /// </summary>
            private void CookNewlines(System.String s, StringBuilder sb)
            {
                for (int i = 0, limit = s.Length; i < limit; i++)
                {
                    char c = s[i];
                    if (c == '\n')
                    {
                        JStringBuilder.append(sb, '\n');
                        if (i + 1 < limit)
                        {
                            char next = s[i + 1];
                            if (next == '\r')
                            {
                                // Skip the \r that pairs with this \n so the pair yields one line
                                // break.
                                i++;
                            }
                        }
                    }
                    else if (c == '\r')
                    {
                        JStringBuilder.append(sb, '\n');
                        if (i + 1 < limit)
                        {
                            char next = s[i + 1];
                            if (next == '\n')
                            {
                                i++;
                            }
                        }
                    }
                    else
                    {
                        JStringBuilder.append(sb, c);
                    }
                }
            }

            private System.String CheckAttribute(System.String parentName, XmlNode attr1, XmlNode attr2)
            {
                System.String nodeID = Support.ToString(parentName) + "/@" + Support.ToString(attr1.Name);
                System.String result = CheckName(nodeID, attr1, attr2);
                if (result != NO_DIFFS)
                    return result;
                System.String value1 = attr1.Value;
                System.String value2 = attr2.Value;
                if (!value1.Equals(value2))
                {
                    System.String FORMAT2 = "In {0}, {1} has value {2}, while in {3} it''s {4}";
                    return JMessageFormat.Format(FORMAT2,
                        new Object[]{Name1,
                                        nodeID,
                                        value1,
                                        Name2,
                                        value2});
                }
                return NO_DIFFS;
            }

            /// <summary>
            /// Namespace URIs are compared first. When the first node has no URI the full Name,
            /// prefix included, must match; otherwise only local names are compared, so p:item and
            /// q:item under the same URI are equal.
            /// </summary>
            private System.String CheckName(System.String nodeID, XmlNode first, XmlNode second)
            {
                System.String ns1 = NodeSupport.GetNamespaceURI(first);
                System.String ns2 = NodeSupport.GetNamespaceURI(second);

                System.String result = CheckNamePart(nodeID, "URI",
                    NodeSupport.GetNamespaceURI(first),
                    NodeSupport.GetNamespaceURI(second));
                if (result != NO_DIFFS)
                    return result;
                // Reaching here means the URIs matched, so testing ns1 alone decides the name form
                // for both nodes.
                if (ns1 == null)
                    result = CheckNamePart(nodeID, "name", first.Name, second.Name);
                else
                    result = CheckNamePart(nodeID, "local name",
                        first.LocalName,
                        second.LocalName);
                return result;
            }

            private System.String CheckNamePart(System.String nodeID, System.String partName, System.String part1,
                System.String part2)
            {
                // Two nulls are equal; a null against a non-null, in either order, is a
                // difference.
                if (!((part1 == null && part2 == null) || (part1 != null && part1.Equals(part2))))
                {
                    System.String FORMAT2 = "In {0}, {1} has {2} {3}, while in {4} it''s {5}";
                    return JMessageFormat.Format(FORMAT2,
                        new Object[]{Name1,
                                        nodeID,
                                        partName,
                                        part1,
                                        Name2,
                                        part2});
                }
                return NO_DIFFS;
            }

            /// <summary>
            /// Maps each attribute's NameKey to the attribute node. Namespace declarations, both
            /// default xmlns and prefixed xmlns:p, are skipped so that documents declaring
            /// namespaces differently but using them the same way still compare equal.
            /// </summary>
            virtual internal IJMap MakeAttrMap(XmlNode elm)
            {
                IJMap map = new JHashMap();
                XmlNamedNodeMap attrs = elm.Attributes;
                for (int i = 0; i < attrs.Count; i++)
                {
                    XmlNode node = attrs.Item(i);
                    if (node.Name.Equals("xmlns"))
                        continue;
                    if ("xmlns".Equals(NodeSupport.GetPrefix(node)))
                        continue;
                    map.Put(new NameKey(node), node);
                }
                return map;
            }

            virtual internal System.String ProcessChildren(System.String parentName, XmlNode parent1, XmlNode parent2)
            {
                // Adjacent character data is merged before counting children, and comments are
                // left out, so a text run split differently on each side, or interleaved with
                // comments, still gives equal child counts and one combined text node to compare.
                IJList first_nodes = MergeAdjacentText(parent1.ChildNodes);
                IJList second_nodes = MergeAdjacentText(parent2.ChildNodes);
                // A count mismatch is reported before any child is inspected, using the counts
                // after merging.
                if (first_nodes.Size() != second_nodes.Size())
                {
                    System.String FORMAT = "In {0}, {1} has {2} children, while "
                        + "in {3} it has {4}";
                    return JMessageFormat.Format(FORMAT, new Object[]{Name1,
                                                            parentName,
                                                            new JInteger(first_nodes.Size()),
                                                            Name2,
                                                            new JInteger(second_nodes.Size())
                                                                });
                }

                int count = first_nodes.Size();
                for (int i = 0; i < count; i++)
                {
                    // Positions passed down are 1-based indices into the merged list, so they can
                    // differ from raw DOM child positions when text was merged or comments
                    // dropped.
                    System.String result = Compare(parentName, i + 1, (XmlNode) first_nodes.Get(i),
                        (XmlNode) second_nodes.Get(i));
                    if (result != NO_DIFFS)
                        return result;
                }

                return NO_DIFFS;
            }

            /// <summary>* Take a node list and return a new list in which
            ///  * adjacent character data nodes have been combined into
            ///  * a single TEXT_NODE, and comments dropped
            ///  *
            ///  </summary>
            virtual internal IJList MergeAdjacentText(XmlNodeList nodes)
            {
                // For a list [text "a", comment, CDATA "b", element e] the result is [text "ab",
                // e]. Every XmlCharacterData node, including CDATA and whitespace nodes, joins the
                // pending buffer, which is flushed as a new text node when a non-character node
                // arrives and once more at the end.
                IJList result = new JArrayList();

                int size = nodes.Count;
                if (size <= 0)
                    return result;
                // New text nodes are created by the first child's owner document and only added to
                // the returned list, not to either tree, so the input DOMs stay unchanged.
                XmlDocument owner = nodes.Item(0).OwnerDocument;
                StringBuilder buf = null;
                for (int i = 0; i < size; i++)
                {
                    XmlNode node = nodes.Item(i);
                    if (node is XmlComment)
                        continue;
                    if (!(node is XmlCharacterData))
                    {
                        if (buf != null)
                        {
                            // Even a single text or CDATA node is replaced by a fresh text node,
                            // which is why a CDATA section and plain text with the same content
                            // compare as equal.
                            result.Add(owner.CreateTextNode(buf.ToString()));
                            buf = null;
                        }
                        result.Add(node);
                    }
                    else
                    {
                        if (buf == null)
                        {
                            buf = new StringBuilder();
                        }
                        JStringBuilder.append(buf, node.Value);
                    }
                }
                if (buf != null)
                {
                    result.Add(owner.CreateTextNode(buf.ToString()));
                }
                return result;
            }
        }

        /// <summary>* Keep track of namespace names for comparison later on
        /// </summary>
        internal class NameKey
        {
            /// <summary>
            /// Namespace URI of the node, or null when it has none; Name then holds the qualified
            /// name, otherwise the local name.
            /// </summary>
            internal System.String Uri;
            internal System.String Name;

            internal NameKey(XmlNode n)
            {
                Uri = NodeSupport.GetNamespaceURI(n);
                Name = (Uri == null) ? n.Name : n.LocalName;
            }

            public override System.Boolean Equals(System.Object o)
            {
                if (!(o is NameKey))
                    return false;
                NameKey nmk = (NameKey) o;

                // A null Uri equals only another null Uri; otherwise both URI and name must match.
                if (Uri == null)
                    return (nmk.Uri == null) && Name.Equals(nmk.Name);
                else
                    return Uri.Equals(nmk.Uri) && Name.Equals(nmk.Name);
            }

            public override System.Int32 GetHashCode()
            {
                // Equal keys have equal Uri and Name, so this sum gives them equal hashes, as the
                // map lookup needs.
                return ((Uri == null) ? 0 : Uri.GetHashCode()) + Name.GetHashCode();
            }

            public override System.String ToString()
            {
                // Used in the missing-attribute message: the bare name when there is no namespace,
                // otherwise uri:localname.
                return (Uri == null) ? Name : Support.ToString(Uri) + ":" + Support.ToString(Name);
            }
        }
    }
}
