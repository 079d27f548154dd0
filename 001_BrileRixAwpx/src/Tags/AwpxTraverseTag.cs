/*
 * Walks a tree depth-first and renders the tag's body once per node, parent before children. It
 * accepts three node kinds, VNode, XmlNode and XSElementNode, through GetFirstChild and
 * GetNextSibling, which skip non-element XML nodes. Before each node's body runs, the node and its
 * indent, depth and hasChildren flag are set as page objects named from the element attribute, so
 * the body can refer to them. The three derived objects are removed after the walk.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;
    using BrileRix.Awpx.Utils;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.XmlSchema.Dom;
    using BrileRix.XmlSchema.Vmap;

    using System;
    using System.Text;
    using System.Xml;

    public class AwpxTraverseTag : AwpxBaseTag {
        private Object NodeObj;
        private String ElemName;
        private String Indent;
        /// <summary>
        /// Built once on first use as 32 copies of Indent; each node's indent is a prefix of it.
        /// </summary>
        private System.Text.StringBuilder IndentSB;

        public AwpxTraverseTag() {
            this._AP_Init();
        }

        public virtual Object GetNode() {
            return this.NodeObj;
        }

        public virtual void SetNode(Object value) {
            this.NodeObj = value;
        }

        public virtual String GetElement() {
            return this.ElemName;
        }

        public virtual void SetElement(String value) {
            this.ElemName = value;
        }

        public virtual String GetIndent() {
            return this.Indent;
        }

        public virtual void SetIndent(String value) {
            this.Indent = value;
        }

        public override void Execute() {
            // The error quotes the raw 'node' attribute, because the resolved object is null.
            if (NodeObj == null) {
                throw new TagEngineException(
                    "No such object as '"
                    + Support.ToString(GetAttributeValue("node"))
                    + "' in Traverse tag");
            }

            if (NodeObj is VNode
                || NodeObj is XmlNode
                || NodeObj is XSElementNode) {

                // Only the derived objects are removed; the ElemName page object keeps the last
                // node visited.
                Traverse(0, NodeObj);
                PageContext.RemovePageObject(
                    Support.ToString(ElemName) + "_indent");
                PageContext.RemovePageObject(
                    Support.ToString(ElemName) + "_depth");
                PageContext.RemovePageObject(
                    Support.ToString(ElemName) + "_hasChildren");
            } else {
                throw new TagEngineException("Traverse Tag object '"
                    + Support.ToString(GetAttributeValue("node"))
                    + "' is not a Node, XSElementNode, or VNode; it's a "
                    + Support.ToString(NodeObj.GetType().FullName));
            }
        }

        private void Traverse(int depth, Object node) {
            // Push context vars in case the tag's content are a mixture of
            // HTML and tags that use variables.

            if (IndentSB == null) {
                IndentSB = new StringBuilder();
                for (int i = 0; i < 32; i++) {
                    BrileRix.System_Mappings.StringBuilder.append(IndentSB, Indent);
                }
            }

            // Set before the body is processed, and overwritten by each child visit.
            PageContext.SetPageObject(
                ElemName,
                node);

            if (depth > 0) {
                // The indent is Indent repeated depth times, for example "&nbsp;&nbsp;" twice at
                // depth 1 and four times at depth 2.
                PageContext.SetPageObject(
                    Support.ToString(ElemName) + "_indent",
                    StringBufferSupport.Substring(IndentSB, 0, depth * Indent.Length));
            } else {
                PageContext.SetPageObject(
                    Support.ToString(ElemName) + "_indent",
                    "");
            }
            // Depth is stored as a string, with 0 for the root.
            PageContext.SetPageObject(
                Support.ToString(ElemName) + "_depth",
                JInteger.ToString(depth));

            bool hasChildren = false;
            // Only checks whether a first child exists; the loop body stops at once.
            for (Object child = GetFirstChild(node);
                child != null;
                child = GetFirstChild(node)) {

                hasChildren = true;
                break;
            }

            PageContext.SetPageObject(
                Support.ToString(ElemName) + "_hasChildren",
                new JBoolean(hasChildren));

            // The body runs before the children are visited, so a parent's output precedes its
            // descendants'.
            PageContext.ProcessContent();

            // Recursively visit children

            ++depth;
            for (Object child = GetFirstChild(node);
                child != null;
                child = GetNextSibling(child)) {

                Traverse(depth, child);
            }
        }

        /// <summary>
        /// Unknown node types throw. For an XmlNode the first element child is returned, skipping
        /// text, comment and other node kinds.
        /// </summary>
        private Object GetFirstChild(Object node) {
            if (node is VNode) {
                return ((VNode) node).GetFirstChild();
            } else if (node is XmlNode) {
                return GetElementNode(((XmlNode) node).FirstChild);
            } else if (node is XSElementNode) {
                return ((XSElementNode) node).GetFirstChild();
            } else {
                throw new TagEngineException(
                    "Child node not VNode or Node object");
            }
        }

        private Object GetNextSibling(Object node) {
            if (node is VNode) {
                return ((VNode) node).GetNextSibling();
            } else if (node is XmlNode) {
                return GetElementNode(((XmlNode) node).NextSibling);
            } else if (node is XSElementNode) {
                return ((XSElementNode) node).GetNextSibling();
            } else {
                throw new TagEngineException(
                    "Child node not VNode, XSElementNode, or Node object");
            }
        }

        /// <summary>
        /// Returns n itself if it is an element, else the next element sibling, or null when none
        /// follows.
        /// </summary>
        private XmlNode GetElementNode(XmlNode n) {
            if (n == null) {
                return null;
            }
            while (n != null && n.NodeType != XmlNodeType.Element) {
                n = n.NextSibling;
            }
            return n;
        }

        private void _AP_Init() {
            // The default indent unit is two non-breaking space entities.
            this.Indent = "&nbsp;&nbsp;";
        }
    }
}
