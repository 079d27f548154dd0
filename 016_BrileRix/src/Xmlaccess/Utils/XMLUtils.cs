// XMLUtils.cs

using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework;

using System;
using System.Text;
using System.Xml;
using BrileRix.DOM;

namespace BrileRix.Xmlaccess.Utils
{
    /// <summary>
    /// Various general purpose utility methods.
    /// This class cannot be instantiated.
    /// </summary>
    public class XMLUtils {
        public const string START_CDATA = "<![CDATA[";
        public const string END_CDATA = "]]>";

        private XMLUtils() {} // Not instantiable

        /// <summary>
        /// Gets a namespace for a node.
        /// </summary>
        public static string GetNamespaceForNode(XmlNode node, string prefix) {
            // NextNodeUp moves from an attribute to its owner element, so the search also works
            // when it starts at an attribute.
            for (; node != null; node = NextNodeUp(node)) {
                if (NodeSupport.GetNodeType(node) != (short) XmlNodeType.Element)
                    continue;
                // GetAttribute returns "" when the attribute is missing, so an empty result means
                // "keep climbing", not "declared as empty".
                string ns =
                        ((XmlElement)node).GetAttribute(prefix, "http://www.w3.org/2000/xmlns/");
                if (!ns.Equals("")) {
                    return ns;
                }
            }
            return null;
        }

        public static NamespaceResolver GetNamespacesForElement(XmlNode elm) {
            NamespaceMap map = new NamespaceMap();
            IJList ancestors = GetAncestors(elm);
            // Ancestors are added from the topmost down, so a declaration on a nearer element is
            // added after one from further up and, in the map, can replace it for the same prefix.
            for (int i=ancestors.Size()-1;
                 i>=0;
                 i--) {
                AddKnownNamespaces(map, (XmlNode)ancestors.Get(i));
            }
            // The "xml" prefix is never written as an attribute, so it is added by hand after the
            // ancestors.
            map.Add("xml", "http://www.w3.org/XML/1998/namespace"); // xml is predefined by XML NS spec

            // See http://www.w3.org/TR/xmlenc-core/#sec-CipherValue
            // This prevents decryption errors that would discard the
            // document fragment if we're expecting an empty default namespace.

            string defaultNS = map.GetNamespaceForPrefix("");
            // An empty default namespace (xmlns="") is dropped, so the result has no entry for the
            // empty prefix instead of mapping it to "".
            if (defaultNS != null && defaultNS.Length == 0)
                map.Remove("");
            return map;
        }

        /// <summary>
        /// Returns the namespaces that have been defined in the given node.
        /// This includes all namespaces that have been defined in that single
        /// node; namespaces that have been defined in ancestor nodes are not
        /// returned.
        /// </summary>
        /// <param name="elm">The element whose definitions ought to be
        /// returned.
        /// </param>
        /// <returns>A list of namespaces, as name->value pairs.
        /// </returns>
        public static NamespaceResolver GetDefinedNamespaces(XmlElement elm){
            NamespaceMap map = new NamespaceMap();
            AddKnownNamespaces(map, elm);
            string defaultNS = map.GetNamespaceForPrefix("");

            // See http://www.w3.org/TR/xmlenc-core/#sec-CipherValue
            // This prevents decryption errors that would discard the
            // document fragment if we're expecting an empty default namespace.

            if (defaultNS != null && defaultNS.Length == 0)
                map.Remove("");
            return map;
        }

        /// <summary>
        /// Returns the supplied node followed by all nodes that are its
        /// ancestors, up to and including the topmost one.
        /// </summary>
        /// <returns>
        /// An ordered list with the supplied node first and the topmost
        /// ancestor last.
        /// </returns>
        public static IJList GetAncestors(XmlNode node) {
            IJList result = new JArrayList();
            result.Add(node);
            XmlNode parent;
            while ((parent = NextNodeUp(node)) != null) {
                result.Add(parent);
                node = parent;
            }
            return result;
        }

        /// Returns <code>true</code> if the two nodes have the same local name and namespace.
        public static bool AreNodeNamesEqual(XmlNode first, XmlNode second) {
          bool result = false;

          short firstType = NodeSupport.GetNodeType(first);

          if(firstType == NodeSupport.GetNodeType(second)) {
            String firstNS = NodeSupport.GetNamespaceURI(first);
            String secondNS = NodeSupport.GetNamespaceURI(second);

            // A node without a namespace is compared by its full Name, and a node with one by
            // LocalName, so nodes with different prefixes for the same URI still count as equal.
            if(firstNS == null) {
              if(secondNS == null) {
                String firstName = first.Name;
                String secondName = second.Name;
                if(firstName == null) {
                  if(secondName == null) {
                    result = true;
                  }
                }
                else {
                  result = firstName.Equals(secondName);
                }
              }
            }
            else {
              if(firstNS.Equals(secondNS)) {
                String firstName = first.LocalName;
                String secondName = second.LocalName;
                if(firstName == null) {
                  if(secondName == null) {
                    result = true;
                  }
                }
                else {
                  result = firstName.Equals(secondName);
                }
              }
            }
          }
          return result;
        }

        /// <summary>
        /// Returns the XPath for a node.
        /// </summary>
        public static string GetXPathForNode(XmlNode node) {
          return GetXPathForNode(node,null,null);
        }

        /// <summary>
        /// Returns the XPath for a node.
        /// </summary>
        public static string GetXPathForNode(XmlNode node,
                                             NamespaceResolver nsResolver,
                                             string docName) {

          XmlNode currNode = node;

          /* Need to treat text nodes differently; they're not really children.
           */
          short nodeType = NodeSupport.GetNodeType(node);
          // Text and attribute nodes get no indexed step of their own; the path is built for their
          // element, and "/text()" or "/@name" is added at the end.
          if(nodeType == (short)XmlNodeType.Text) {
            currNode = node.ParentNode;
          }
          else if(nodeType == (short)XmlNodeType.Attribute) {
            currNode = ((XmlAttribute)node).OwnerElement;
          }


          /* Climb the tree marking each of the components of the path.
           */
          JArrayList pathComponents = new JArrayList(10);
          StringBuilder currPath = new StringBuilder("/ ");
          while (currNode != null) {

            /* Count number of preceding nodes with the same name.
             */
            int count = 1;
            XmlNode sibling = currNode.PreviousSibling;
            while (sibling != null) {
              if(AreNodeNamesEqual(currNode,sibling))
                count++;
              sibling = sibling.PreviousSibling;
            }

            //Figure out nodeName
            String nodeName = null;

            String nodeNS = NodeSupport.GetNamespaceURI(currNode);

            // With a resolver, the name is rebuilt from the first mapping whose URI matches the
            // node's namespace; if no mapping matches, nodeName stays null and the next check
            // throws.
            if(nsResolver != null && nodeNS != null) {
              String qName = currNode.Name;
              IJIterator it = nsResolver.GetMappings();
              while(it.HasNext() && nodeName == null) {
                IJMap_Entry me = (IJMap_Entry) it.Next();
                if(me.GetValue().Equals(nodeNS)) {
                  // This is a plain prefix test on the qualified name, so a key "a" also matches a
                  // name "ab:x"; an empty key matches every name.
                  if(qName.StartsWith((String) me.GetKey()))
                  {
                    nodeName = qName;
                  }
                  else {
                    nodeName = Support.ToString(me.GetKey()) + ":" + Support.
                               ToString(currNode.LocalName);
                  }
                }
              }

            }
            else {
              nodeName = currNode.Name;
            }

            if(nodeName == null) {
              throw new SystemException("nodeName should not be null!");
            }

            /* Replace the previous component with this node's name and
             * its position among same-named siblings.
             */
            StringBufferSupport.Replace(currPath,1, currPath.Length, nodeName);
            // The position is 1-based and counts only earlier siblings of the same kind with the
            // same name, e.g. the third "item" sibling becomes "/item[3]".
            System_Mappings.StringBuilder.append(System_Mappings.StringBuilder.append(System_Mappings.StringBuilder.append(currPath, "["), count), "]");

            pathComponents.Add(currPath.ToString());
            currNode = currNode.ParentNode;

            // we want to quit if we have reached the document
            if (currNode != null && NodeSupport.GetNodeType(currNode) == (short) XmlNodeType.Document)
              currNode = null;
          }

          /* String together all the components.
           */
          StringBufferSupport.Delete(currPath, 0, currPath.Length); // Note that the StringBuffer is reused!
          // The components were collected from the node up to the top, so they are joined in
          // reverse to get a root-first path such as "/a[1]/b[2]".
          for (int i=pathComponents.Size()-1;i>=0;i--) {
            System_Mappings.StringBuilder.append(currPath,(String) pathComponents.Get(i));
          }

          /* Special case text nodes
           */
          if(NodeSupport.GetNodeType(node) == (short)XmlNodeType.Text) {
            System_Mappings.StringBuilder.append(currPath, "/text()");
          }
          else if(NodeSupport.GetNodeType(node) == (short)XmlNodeType.Attribute) {
            System_Mappings.StringBuilder.append(currPath, ("/@" + Support.ToString(((
                               XmlAttribute)node).Name)));
          }

          string finalpath;
          // When a document name is given, the result has the form "!name/a[1]/b[1]".
          if(docName != null) {
            finalpath = "!" + Support.ToString(docName) + Support.ToString(currPath.ToString());
          }
          else {
            finalpath = currPath.ToString();
          }

          return finalpath;
        }

        public static string GetNodeString(XmlNode node) {
          return DOMUtils.GetNodeString(node);
        }

        public static string NodeTypeString(short _nodeType) {
          switch (_nodeType) {
            case (short)XmlNodeType.Element: {
              return "ELEMENT_NODE";
            }
            case (short)XmlNodeType.Attribute: {
              return "ATTRIBUTE_NODE";
            }
            case (short)XmlNodeType.Text: {
              return "TEXT_NODE";
            }
            case (short)XmlNodeType.CDATA: {
              return "CDATA_SECTION_NODE";
            }
            case (short)XmlNodeType.EntityReference: {
              return "ENTITY_REFERENCE_NODE";
            }
            case (short)XmlNodeType.Entity: {
              return "ENTITY_NODE";
            }
            case (short)XmlNodeType.ProcessingInstruction: {
              return "PROCESSING_INSTRUCTION_NODE";
            }
            case (short)XmlNodeType.Comment: {
              return "COMMENT_NODE";
            }
            case (short)XmlNodeType.Document: {
              return "DOCUMENT_NODE";
            }
            case (short)XmlNodeType.DocumentType: {
              return "DOCUMENT_TYPE_NODE";
            }
            case (short)XmlNodeType.DocumentFragment: {
              return "DOCUMENT_FRAGMENT_NODE";
            }
            case (short)XmlNodeType.Notation: {
              return "NOTATION_NODE";
            }
          }
          return "unknown";
        }

        /// <summary>
        /// This method imports and returns the given node into the supplied document.
        /// If the node is not an element, its descendants are recursively
        /// imported as well.
        /// If the node is an element, this method ALSO imports the namespace
        /// attributes that are <em>inherited</em> from the source document into
        /// the node itself as <code>xmlns:</code> namespace attributes.  That
        /// is, not just the use of the namespaces is included, but the declaration as well.
        /// This means that the output document will be exactly like the source document.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static XmlNode ImportNode(XmlNode node, XmlDocument target) {

          // Easy case: not an element
          if(!(node is XmlElement)) {
            return System_Mappings.Xml_Mappings.XmlDocument.importNode(target,node,true);
          }

          // Hard case: import inherited xmlns attributes if it's an element

          String defaultNS = "";
          bool defaultSet = false;
          XmlElement elem = (XmlElement)node;
          IJMap map = new JHashMap();

          // for each element ancestor, collect new xmlns attributes into the map.
          XmlNode parent = elem.ParentNode;
          // The climb begins at the parent and walks outward, and only the first value found is
          // kept for each prefix; the nearest declaration therefore wins over one further up.
          while (parent is XmlElement) {
            XmlNamedNodeMap attrs = parent.Attributes;
            for (int i=0; i<attrs.Count; i++) {
              XmlNode attr = attrs.Item(i);
              String qname = attr.Name;
              if (qname.StartsWith("xmlns:")) {
                if (map.Get(qname) == null) {
                  map.Put(qname,attr.Value);
                }
              } else if (!defaultSet){
                if (qname.Equals("xmlns")) {
                  defaultNS = attr.Value;
                  defaultSet = true;
                }
              }
            }
            parent = parent.ParentNode;
          }

          // Copy the element
          XmlElement newElem = (XmlElement) System_Mappings.Xml_Mappings.XmlDocument.importNode(target,elem,true);

          // add the supplied namespace decls, but don't overwrite
          IJIterator nsIt = map.KeySet().Iterator();
          while (nsIt.HasNext()) {
            String ns = (String) nsIt.Next();
            // Declarations already on the imported element are kept; the inherited ones only fill
            // in prefixes it does not declare itself.
            if (!newElem.HasAttribute(ns)) {
              ElementSupport.SetAttributeNS(newElem,"http://www.w3.org/2000/xmlns/",ns,(String) map.Get(ns));
            }
          }

          // set a default namespace, too
          if (!newElem.HasAttribute("xmlns")) ElementSupport.SetAttributeNS(newElem,"http://www.w3.org/2000/xmlns/","xmlns",defaultNS);
          return newElem;
        }


        /// <summary>
        ///  Overwrites whatever document element exists in this document instance
        /// so that it's now the supplied element.  The previous
        /// document element is then lost and detached from the tree.
        /// The supplied element must already be (and remains) in this document; this method
        /// merely causes the document element to be the supplied one. <p>
        /// If the new element is already the root, this method does nothing and returns.
        /// Warnings: this causes the document to be invalidated, since it is no longer
        /// parseable.  If the supplied node is not an element, the resulting document is
        /// very strange; you probably don't want to do this unless you know what you're doing.
        /// </summary>
        /// <param name="newRoot"></param>
        /// <exception cref="ArgumentException">If the new element is not already in this
        /// document instance</exception>
        public static void PromoteNodeToRoot(DocumentInstance di, XmlElement newRoot) {
          XmlDocument doc = di.GetDOM();
          XmlElement oldRoot = doc.DocumentElement;
          if (oldRoot == newRoot) return;
          if (newRoot.OwnerDocument != doc)
            throw new ArgumentException("The element must already be owned by the DocumentInstance");
          // newRoot is detached first, because it is a descendant of oldRoot and would otherwise
          // be removed together with it during the replace.
          XmlNode nrParent = newRoot.ParentNode;
          System_Mappings.Xml_Mappings.XmlNode.removeChild(nrParent, newRoot);
          System_Mappings.Xml_Mappings.XmlNode.replaceChild(doc,newRoot,oldRoot);
          // di is invalidated only after the DOM has been changed.
          di.Invalidate();
          if (doc.DocumentElement != newRoot)
            throw new InvalidOperationException("Impossible: the supplied node has not become the root as expected");
        }

        /// <summary>
        /// Copies all namespace declarations inherited by the source node to
        /// the destination element.  That is, all the namespace declarations
        /// returned by BrileRix.DOM.XSUtil.getNSDefinitions are copied
        /// to the destination node, which must be an element
        /// in this document (but need not already contain any of the source
        /// node's nodes).
        /// </summary>
        /// <param name="source">The source of the namespace declarations.
        /// Ancestor elements will be considered as well.
        /// </param>
        /// <param name="dest">The element to receive the declarations.</param>
        public static void CopyNSDecls(XmlElement source, XmlElement dest) {
          JHashSet namesDefined = new JHashSet();
          XmlNamedNodeMap atts = dest.Attributes;
          // Attributes already on dest are recorded first, so its own declarations are never
          // overwritten.
          for (int i=0; i<atts.Count; i++) {
            XmlNode att = atts.Item(i);
            namesDefined.Add(att.Name);
          }

          // Add the new attributes, climbing the tree
          XmlNode n = source;
          // The climb starts at source itself, so the node's own declarations are checked before
          // its ancestors' and the nearest one for each name is the one copied.
          while (n is XmlElement) {
            atts = n.Attributes;
            for (int i=0; i<atts.Count; i++) {
              XmlNode att = atts.Item(i);
              String qname = att.Name;
              if (qname.StartsWith("xmlns:")||qname.Equals("xmlns")) {
                if (!namesDefined.Contains(qname)) {
                  System_Mappings.Xml_Mappings.XmlElement.setAttribute(dest, qname, att.Value);
                  namesDefined.Add(qname);
                }
              }
            }
            n = n.ParentNode;
          }
        }

        /// <summary>
        /// Wraps the given string with CDATA start and end markers.
        /// If the data itself contains the CDATA end marker,
        /// it is split into multiple CDATA sections.
        ///
        /// <p>
        /// See <a href="http://www.w3.org/TR/REC-xml#sec-cdata-sect">
        /// section 2.7 of the XML 1.0 Specification</a>.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static String CreateCDATA(String input) {
          StringBuilder sb = new StringBuilder();
          CreateCDATA(input, sb);
          return sb.ToString();
        }

        /// <summary>
        /// Wraps the given string with CDATA start and end markers.
        /// If the data itself contains the CDATA end marker,
        /// it is split into multiple CDATA sections.  The result is
        /// placed into the supplied StringBuilder.
        ///
        /// <p>
        /// See <a href="http://www.w3.org/TR/REC-xml#sec-cdata-sect">
        /// section 2.7 of the XML 1.0 Specification</a>.
        /// </summary>
        /// <param name="input"></param>
        public static void CreateCDATA(String input, StringBuilder appendTo) {
          System_Mappings.StringBuilder.append(appendTo,START_CDATA);
          int last = 0;
          while (true) {
            // Each "]]>" in the input is split after its "]]", and the section is closed and a new
            // one opened; e.g. "a]]>b" becomes "<![CDATA[a]]]]><![CDATA[>b]]>".
            int pos = input.IndexOf(END_CDATA, last);
            if (pos < 0) {
              System_Mappings.StringBuilder.append(appendTo,System_Mappings.String.substring(input,last));
              System_Mappings.StringBuilder.append(appendTo,END_CDATA);
              break;
            }
            // Judging by pos+2 used as the end here and in last, Substring takes an end index and
            // not a length.
            System_Mappings.StringBuilder.append(appendTo,StringSupport.Substring(input,last,pos+2));
            System_Mappings.StringBuilder.append(appendTo,END_CDATA);

            System_Mappings.StringBuilder.append(appendTo,START_CDATA);
            last = pos+2;
          }
        }


        private static void AddKnownNamespaces(NamespaceMap map, XmlNode node) {
          if (NodeSupport.GetNodeType(node) == (short)XmlNodeType.Element) {
            XmlNamedNodeMap atts = node.Attributes;
            for (int i=0; i<atts.Count; i++) {
              XmlNode att = atts.Item(i);
              String name = att.Name;
              String mapsTo = null;
              if (name.Equals("xmlns")) {
                mapsTo = "";
              } else if (name.StartsWith("xmlns:")) {
                // The prefix is everything after the first colon, so "xmlns:ds" maps "ds".
                int colonIdx = name.IndexOf(':');
                mapsTo = System_Mappings.String.substring(name,colonIdx+1);
              }
              if (mapsTo != null) {
                map.Add(mapsTo,att.Value);
              }

            }
          }
        }

        /// <summary>
        /// Returns the names of XPath axis names, as strings.
        /// </summary>
        public static String[] GetAxisNames() {
          IJEnumerator it = XPathKeywords.M_axisnames.Keys();
          JArrayList result = new JArrayList();
          while (it.HasMoreElements()) {
            Object o = it.NextElement();
            if (o is String) result.Add(o);
            else {
              throw new ArgumentException("m_asixnames.keys() should only contain strings!");
            }
          }

          return (String[])result.ToArray(new String[result.Size()]);
        }

        /// <summary>
        /// Checks all ancestors of the given node to ensure that no
        /// namespace declarations have been inherited. A node with a "problem"
        /// causes the function to return false.
        /// </summary>
        /// <param name="n"></param>
        /// <param name="errs"></param>
        /// <returns>True, if no inherited namespaces; false otherwise</returns>
        public static bool CheckForInheritedNamespace(XmlNode n, ErrorList errs) {
          JArrayList prefixList = new JArrayList();
          return CheckInheritedNS(n, prefixList, errs);
        }

        /// <summary>
        /// Removes all inherited namespace declarations context of the node
        /// (but not node itself)
        /// </summary>
        public static void RemoveInheritedNamespace(XmlNode n) {
          if (n == null) return;
          XmlNode parent = n.ParentNode;

          while(parent!=null) {
            if (NodeSupport.GetNodeType(parent) != (short)XmlNodeType.Element) {
              parent = parent.ParentNode;
              continue;
            }

            XmlElement parentEle = (XmlElement) parent;
            XmlNamedNodeMap nsNodeMap = parentEle.Attributes;
            if (nsNodeMap==null) {
              parent = parent.ParentNode;
              continue;
            }

            // Attributes are gathered first and removed afterwards, because removing them inside
            // the loop would shift the live attribute map under the index.
            JArrayList removedAttrList = new JArrayList();

            //Add attrs to remove later
            for(int i=0; i<nsNodeMap.Count; i++) {
              XmlAttribute nsAttrNode = (XmlAttribute) nsNodeMap.Item(i);
              String attrName = nsAttrNode.Name;
              // Only xmlns: prefix declarations are removed; a default xmlns on an ancestor is
              // left in place.
              if(attrName.StartsWith("xmlns:")) {
                removedAttrList.Add(nsAttrNode);
              }
            }
            //Remove them
            for(int i=0; i<removedAttrList.Size(); i++) {
              System_Mappings.Xml_Mappings.XmlElement.
                removeAttributeNode(parentEle, (XmlAttribute)removedAttrList.Get(i));
            }
            parent = parent.ParentNode;
          }
          return;
        }

        /// <summary>
        /// Returns true if the given name is valid according to the "NCName"
        /// production of the XML Namespaces specification.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsNCName(String name) {
          return XMLChar.IsValidNCName(name);
        }


        /// <summary>
        /// The workhorse of the checkForInheritedNamespace (node) method.
        /// </summary>
        /// <param name="n">The node to check</param>
        /// <param name="prefixList">List of namespace prefixes</param>
        /// <param name="errs">List of errors encountered</param>
        /// <returns></returns>
        protected internal static bool CheckInheritedNS(XmlNode n,
                                                        JArrayList prefixList,
                                                        ErrorList errs) {
          bool verifyResult = true;
          if(n==null) return verifyResult;
          // prefixList acts as a stack: the size is saved here, and anything added for this
          // subtree is removed at the end, so sibling subtrees do not see each other's
          // declarations.
          int depth = prefixList.Size();
          // The node's own declarations are added before its prefix is checked, so an element may
          // use a prefix it declares itself.
          AddNodePrefix(n, prefixList);
          string prefix = NodeSupport.GetPrefix(n);

          if (prefix != null) {
            bool prefixFound = false;
            for(int i=0; i<prefixList.Size(); i++) {
              if(prefix.Equals(prefixList.Get(i))) {
                prefixFound = true;
                break;
              }
            }
            if(!prefixFound) {
              errs.ReportError(ErrorList.ERROR, n, null,
                               "Unknown namespace prefix \"{0}\" used in node \"{1}.\"",
                               new Object[] {
                               prefix, n.Name});
              verifyResult = false;
            }

          }

          // Every child is checked, even after one fails, so all errors are reported rather than
          // only the first.
          for (XmlNode child = n.FirstChild; child != null;
               child = child.NextSibling) {
            if(!CheckInheritedNS(child, prefixList, errs))
              verifyResult = false;
          }
          for(int i=prefixList.Size()-1; i>=depth; i--) {
            prefixList.Remove(i);
          }
          return verifyResult;
        }

        /// <summary>
        /// Adds to prefix list all the namespace declared (xmlns:prefix)
        /// in this node.
        /// </summary>
        /// <param name="n">The given node</param>
        /// <param name="prefixList">The list to be appended to</param>
        protected internal static void AddNodePrefix(XmlNode n, JArrayList prefixList) {
          XmlNamedNodeMap atts = n.Attributes;
          if (atts == null) return;

          for(int i = 0; i < atts.Count; i++) {
            XmlAttribute nsAttrNode = (XmlAttribute) atts.Item(i);
            string attrName = nsAttrNode.Name;
            if(attrName.StartsWith("xmlns:")) {
              // Six is the length of "xmlns:", so the part after it is the prefix.
              prefixList.Add(System_Mappings.String.substring(attrName,6));
            }
          }
        }        

        /// <summary>
        /// Gets the child element with the given namespaceURI and local
        /// name.   If more than one such child exists, the first
        /// is returned.  Null is returned if no such child exists.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="ns"></param>
        /// <param name="locName"></param>
        /// <returns></returns>
        public static XmlElement GetRequiredChildElem(XmlElement e,
                                                      String ns,
                                                      String locName) {
          XmlNodeList kids = e.ChildNodes;
          for (int i = 0, s = kids.Count; i < s; i++) {
            XmlNode node = kids.Item(i);
            if (node is XmlElement) {
              XmlElement cand = (XmlElement) node;
              if (IsElementNamed(cand, ns, locName)) return cand;
            }
          }
          return null;
        }


        private static bool EqualsWithNullCheck(String s1, String s2) {
          if (s1 == s2) return true;
          if (s1 == null || s2 == null) return false;
          return s1.Equals(s2);
        }

        /// <summary>
        /// Determines if the given is of the given namespaceURI and local
        /// name.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="ns"></param>
        /// <param name="locName"></param>
        /// <returns></returns>
        public static bool IsElementNamed(XmlElement e, String ns,
                                          String locName) {
          return EqualsWithNullCheck(ns, NodeSupport.GetNamespaceURI(e)) &&
            EqualsWithNullCheck(locName, e.LocalName);
        }

        /// <summary>
        /// Return the ID attribute of an element based on several common
        /// syntaxes
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static String GetElementID(XmlElement e) {
          String attr = e.GetAttribute("ID");
          // GetAttribute returns "" when the attribute is missing, so the three spellings are
          // tried in order and "" is returned if none is present.
          if ("".Equals(attr)) {
            attr = e.GetAttribute("Id");
            if ("".Equals(attr)) {
              attr = e.GetAttribute("id");
            }
          }
          return attr;
        }

        /// <summary>
        /// Removes whitespace-only text nodes inside the given element.  This
        /// recurses into child elements.
        /// This is useful for canonicalization, since leaving those nodes
        /// in could increase the size of the canonical form.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static XmlElement RemoveWhiteSpaceTextNodes(XmlElement e) {
          IJList whiteSpaceNodes = null;
          XmlNodeList kids = e.ChildNodes;
          for  (int i = 0, s = kids.Count; i < s; i++) {
            XmlNode node = kids.Item(i);
            if (node is XmlElement) {
              XmlElement elt = (XmlElement) node;
              RemoveWhiteSpaceTextNodes(elt);
            }
            else if (node is XmlText) {
              XmlText text = (XmlText) node;
              String data = text.Value;
              // Gathered here and removed only after the loop, because the ChildNodes list is live
              // and removing inside the loop would skip nodes.
              if (data == null || ("".Equals(data.Trim()))) {
                if (whiteSpaceNodes == null) {
                  whiteSpaceNodes = new JArrayList();
                }
                whiteSpaceNodes.Add(text);
              }
            }
          }
          if (whiteSpaceNodes != null) {
            IJIterator scan = whiteSpaceNodes.Iterator();
            while (scan.HasNext()) {
              System_Mappings.Xml_Mappings.XmlNode.removeChild(e, (XmlNode)scan.Next());
            }
          }
          return e;
        }

        /// <summary>
        /// Dumps a representation of the DOM tree to a StringBuilder (which can output
        /// to a StringBuffer and to a Console and Log).
        /// </summary>
        /// <param name="node">Node to dump</param>
        /// <returns>Dumped representation</returns>
        public static StringBuilder DumpDOMTree(XmlNode node) {
          StringBuilder sb = new StringBuilder(4000);
          DumpDOMTree(sb, "", node);
          return sb;
        }

        /// <summary>
        /// Dumps a DOM node; it uses the simple type names used from DOM Level 1 specification.
        /// </summary>
        /// <param name="sb">The StringBuilder to append to</param>
        /// <param name="indent">The indent to use</param>
        /// <param name="node">The node to dump.</param>
        ///
        private static void DumpDOMTree(StringBuilder sb,
                                        String indent,
                                        XmlNode node) {
          String nodeClassName = node.GetType().FullName;
          int pos = nodeClassName.LastIndexOf('.');
          nodeClassName = System_Mappings.String.substring(nodeClassName, pos + 1);

          System_Mappings.StringBuilder.append(sb, "\n" + Support.ToString(indent));
          // Handle certain subtypes of node up to one level of subclassing:
          if (node is XmlCharacterData){
            if (node is XmlText) {
              string text = node.Value;
              if(text.Trim().Length == 0) {
                System_Mappings.StringBuilder.append(sb, "Whitespace: '");
                for (int i=0; i<text.Length; i++) {
                  char c = text[i];
                  switch (c) {
                    case '\n': System_Mappings.StringBuilder.append(sb, "\\n"); break;
                    case '\t': System_Mappings.StringBuilder.append(sb, "\\t"); break;
                    case '\f': System_Mappings.StringBuilder.append(sb, "\\f"); break;
                    case '\r': System_Mappings.StringBuilder.append(sb, "\\r"); break;
                    default: System_Mappings.StringBuilder.append(sb, c); break;
                  }
                }
                System_Mappings.StringBuilder.append(sb, "'");
              } else {
                System_Mappings.StringBuilder.append(sb, "Text: '" + Support.ToString(text) + "'");
              }
            } else {
              System_Mappings.StringBuilder.append(sb, Support.ToString(nodeClassName) + ": '" + Support.ToString(node.Value) + "'");
            }

          } else if (node is XmlElement) {
            System_Mappings.StringBuilder.append(sb, "Element: " + Support.ToString(node.LocalName) + " ");
            XmlNamedNodeMap attrs = node.Attributes;
            if (attrs != null) {
              for(int i = 0; i < attrs.Count; i++) {
                XmlAttribute attr = ((XmlAttribute) attrs.Item(i));
                System_Mappings.StringBuilder.append(sb, attr.Name);
                System_Mappings.StringBuilder.append(sb, '=');
                System_Mappings.StringBuilder.append(sb, '"');
                System_Mappings.StringBuilder.append(sb, attr.Value);
                System_Mappings.StringBuilder.append(sb, '"');
                System_Mappings.StringBuilder.append(sb, ' ');
              }
            }
          } else if (node is XmlDocument) {
            System_Mappings.StringBuilder.append(sb, "Document: ");
          } else if (node is XmlEntityReference) {
            System_Mappings.StringBuilder.append(sb, "EntityReference: &" + Support.ToString(node.Name) + ";");

          } else {
            System_Mappings.StringBuilder.append(sb, Support.ToString(nodeClassName) + ": ");
          }

          if (node.HasChildNodes) {
            XmlNode child = node.FirstChild;
            indent = Support.ToString(indent) + "  ";
            while (child != null) {
              // The next sibling is read before recursing, so the walk does not depend on the
              // child it has just visited.
              XmlNode next = child.NextSibling;
              DumpDOMTree(sb, indent, child);
              child = next;
            }
          }
        }

        /// <summary>
        /// Returns the parent of the supplied element.  This returns the
        /// owning element
        /// if the supplied node is an attribute; otherwise, returns the
        /// actual parent.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static XmlNode NextNodeUp(XmlNode node) {
          if (NodeSupport.GetNodeType(node) == (short)XmlNodeType.Attribute)
            return ((XmlAttribute) node).OwnerElement;
          return node.ParentNode;
        }


    } // class

} // namespace
