using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Utils;
using BrileRix.System_Mappings;
using BrileRix.Util;

using System.Xml;

namespace BrileRix.Awpx.Framework.View {
    /// <summary>
    /// Implementation of default methods for tag handlers.<br/>
    /// PageContext is always set.
    /// </summary>
    /// <exclude />
    public abstract class TagHandlerImpl : TagHandler {
        // Protected attributes.

        protected internal PageContext PageContext;

        protected internal PageWriter Out;

        protected internal JArrayList UndefinedAttributes;
        protected internal JArrayList UncheckedAttributes;

        private XmlNode Node;
        protected internal TagHandler ParentTH;
        protected internal BrileRix.Logging.Logger Lgr;

        /// <summary>
        /// Executes the tag handler taking whatever steps are required prior to TagHandler.End()
        /// being called.
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Sets the page context.  The page context is always set for a handler.  The page
        /// context is used to access information about the page.  Basic object providing access
        /// to all relavent information and object accessible from JSP pages.
        /// </summary>
        public virtual void SetPageContext(PageContext _pageContext) {
            this.PageContext = _pageContext;
            Out = _pageContext.GetOut();
            Lgr = AwpxLoggerUtil.GetRenderLogger(this.PageContext.GetRequestContext().GetApplicationId());
        }

        /// <summary>
        /// Get the page context.  The page context is always set for a handler.  The page
        /// context is used to access information about the page.  Basic object providing access
        /// to all relavent information and object accessible from JSP pages.
        /// </summary>
        public virtual PageContext GetPageContext() {
            return this.PageContext;
        }

        /// <summary>
        /// Sets the Undefined attribute values within the tag handler.
        /// </summary>
        public virtual void SetUndefinedAttributes(JArrayList value) {
            UndefinedAttributes = value;
        }

        /// <summary>
        /// Returns the Undefined attribute values within the tag handler.
        /// </summary>
        public virtual JArrayList GetUndefinedAttributes() {
            return UndefinedAttributes;
        }

        /// <summary>
        /// Sets the Unchecked attribute values within the tag handler.
        /// </summary>
        public virtual void SetUncheckedAttributes(JArrayList value) {
            UncheckedAttributes = value;
        }

        /// <summary>
        /// Returns the Unchecked attribute values within the tag handler.
        /// </summary>
        public virtual JArrayList GetUncheckedAttributes() {
            return UncheckedAttributes;
        }

        /// <summary>
        /// Returns the list of unchecked attributes
        /// </summary>
        public virtual IJMap GetUncheckedAttributesAsMap() {
            IJMap map = new JHashMap();
            if (UncheckedAttributes != null) {
                IJIterator attrItr = UncheckedAttributes.Iterator();
                while (attrItr.HasNext()) {
                    XmlAttribute attr = (XmlAttribute)attrItr.Next();
                    string attrValue = attr.Value;
                    // Values containing an expression are evaluated against the page context; the
                    // rest are kept raw.
                    if (GetPageContext().HasExpression(attr.Value)) {
                        attrValue = GetPageContext().EvaluateAttributeExpression(attr, attrValue);
                    }
                    // Keyed by local name only, so attributes that share a local name across
                    // namespaces overwrite one another and the last one wins.
                    map.Put(attr.LocalName, attrValue);
                }
            }
            return map;
        }

        /// <summary>
        /// Set the Parent tag handler on the tag handler. This allows the tag to reference the isEnclosed status
        /// and the tag on which it is embedded. The Parent Tag Handler is null when no parent exists.
        /// </summary>
        public virtual void SetParentTagHandler(TagHandler th) {
            ParentTH = th;
        }

        /// <summary>
        /// Get the Parent tag handler on the tag handler. This allows the tag to reference the isEnclosed status
        /// and the tag on which it is embedded. The Parent Tag Handler is null when no parent exists.
        /// </summary>
        public virtual TagHandler GetParentTagHandler() {
            return ParentTH;
        }

        /// <summary>
        /// Sets the current XML node
        /// </summary>
        public virtual void SetCurrentNode(XmlNode value) {
            Node = value;
        }

        /// <summary>
        /// Gets the current XML node
        /// </summary>
        public virtual XmlNode GetCurrentNode() {
            return Node;
        }

        /// <summary>
        /// Returns the raw value of an attribute with a given name.
        /// <p>
        /// This method does not check to make sure the attribute exists and does not resolved attributes embedded
        /// within Open Attributes.  It always returns the raw value given for the current tag.  In most <b>doXX</b>
        /// methods, this call is more efficient and should be used instead of
        /// <b>doTag.getAwpAttribute((String)tag.getTag(), &lt;attribute name&gt;)</b>
        /// </p>
        /// </summary>
        public virtual string GetUncheckedAttributeValue(string attrName) {
            // Builds and evaluates the whole map on every call, so looking up one name costs the
            // same as evaluating every unchecked attribute.
            return (string)GetUncheckedAttributesAsMap().Get(attrName);
        }

        /// <summary>
        /// Returns the raw value of an attribute with a given name.
        /// <p>
        /// This method does not check to make sure the attribute exists and does not resolved attributes embedded
        /// within Open Attributes. It always returns the raw value given for the current tag rather than the
        /// default namespace definition. This call is much less efficient than
        /// GetDefaultUncheckedAttributeValue.
        /// </p>
        /// </summary>
        public virtual string GetAttributeValue(string attrName) {
            string attrValue = null;
            // Returns null when the current node is not an element or when the attribute is
            // absent.
            if (Node is XmlElement) {
                // Matches on the qualified name as written in the template, prefix included.
                XmlAttribute node = ((XmlElement)Node).GetAttributeNode(attrName);
                if (node != null) {
                    attrValue = node.Value;
                }
            }
            return attrValue;
        }

        /// <summary>
        /// Returns the raw value of an attribute with a given name and
        /// namespace. <p>This method does
        /// not check to make sure the attribute exists and does not resolved
        /// attributes embedded within Open Attributes. This call is much less
        /// efficient than GetDefaultUncheckedAttributeValue.</p>
        /// </summary>
        public virtual string GetAttributeValue(string @namespace, string attrName) {
            string attrValue = null;
            if (Node is XmlElement) {
                // The XmlElement overload takes the local name first and then the namespace URI.
                XmlAttribute node = ((XmlElement)Node).GetAttributeNode(attrName, @namespace);
                if (node != null) {
                    attrValue = node.Value;
                }
            }
            return attrValue;
        }

        /// <summary>
        /// This routine renders the undefined attributes back to the
        /// outputstream.
        /// </summary>
        /// <exception cref="AwpxException" />
        protected internal virtual void EmitUndefinedAttributes() {
            //
            // Output undefined attributes
            //
            if (UndefinedAttributes != null) {
                // Renders each undefined attribute as name="value" after the tag name. Expressions
                // are evaluated first, and double quotes in the value become &quot;; no other
                // characters are escaped.
                for ( int i = 0, s = UndefinedAttributes.Size(); i < s; i++) {
                    XmlAttribute attr = (XmlAttribute) UndefinedAttributes.Get(i);
                    string attrName = attr.Name;
                    string attrValue = attr.Value;
                    if (GetPageContext().HasExpression(attrValue)) {
                        try
                        {
                          attrValue = this.PageContext.EvaluateAttributeExpression(attr, attrValue);
                        }
                        catch (TagEngineException e)
                        {
                          // On a failed evaluation an ERROR placeholder attribute is written and
                          // the tag is closed before rethrowing, so the markup written so far
                          // stays well-formed.
                          Out.Write(" ");
                          Out.Write(attrName);
                          Out.Write("=\"ERROR\" />");
                          // Wrapped again as a TagEngineException so the outer handler in
                          // TagEngine catches it and can unwrap the original cause.
                          AwpxException wrapped = new TagEngineException(e);
                          if (wrapped == e)
                            throw;
                          else
                            throw (TagEngineException)wrapped;
                        }
                    }
                    Out.Write(" ");
                    Out.Write(attrName);
                    Out.Write("=");
                    Out.Write("\"");
                    if (attrValue.IndexOf('"') != -1) {
                        attrValue = StringUtil.ReplaceString(attrValue, "\"", "&quot;");
                    }
                    Out.Write(attrValue);
                    Out.Write("\"");
                }
            }
        }
    }
}
