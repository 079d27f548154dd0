/*
 * Renders an HTML textarea inside an enclosing form, resolving an optional ap:bindTo binding into
 * a field name and a value. A relative binding is rewritten by walking outward through enclosing
 * for and forTable handlers. Each level adds that loop's collectionId and its current index or
 * key, until the path starts with 'this.'. The resolved path is encoded through the rendered page
 * handler into the field name. The value comes from a request parameter that has errors, or else
 * from BindTo. The name and value are written out and also registered as a view-state item on the
 * form.
 */
namespace BrileRix.Awpx.Tags {
    using System;
    using BrileRix.Awpx.Framework.View;
    using BrileRix.Awpx.Page;
    using BrileRix.Awpx.Utils;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.Logging;

    public class AwpxHtmlTextareaTag : AwpxBaseTag {
        /// <summary>
        /// Holds the field name; it is replaced by the encoded binding whenever a bindTo attribute
        /// is present.
        /// </summary>
        private String Name;
        /// <summary>
        /// The bound value itself, whose ToString becomes the textarea text; the bindTo attribute
        /// string only supplies the binding path.
        /// </summary>
        private Object BindTo;
        public virtual String GetName() {
            return this.Name;
        }

        public virtual void SetName(String value) {
            this.Name = value;
        }

        public virtual Object GetBindTo() {
            return this.BindTo;
        }

        public virtual void SetBindTo(Object value) {
            this.BindTo = value;
        }

        public override void Execute() {
            // The form serves both as a nesting check and, at the end, as the owner of the field's
            // view-state item.
            AwpxHtmlFormTag form = this.PageContext.GetCurrentFormTag();
            if (form == null) {
                throw new TagEngineException(
                    "&lt;textarea&gt; tags must be nested inside &lt;form&gt; tags");
            }

            Out.Write("<textarea");

            String bindTo = this.GetAttributeValue(
                TagEngine.AWP_NAMESPACE,
                "bindTo");
            // Stays null when there is no bindTo attribute, which makes the tag render its own
            // body instead of a value.
            String scopeValue = null;

            if (bindTo != null) {
                String curBindTo = bindTo;

                // Iterate outward looking for 'this.' in a
                // assembled binding (collectionId + index + property)
                TagHandler parent = this.ParentTH;

                // Each pass rewrites curBindTo by one enclosing loop level. Example: 'row.comment'
                // inside a for whose collectionId is '@this.items', with page object row_index
                // holding 2, becomes 'this.items.2.comment' and the loop ends. Had the
                // collectionId not started with 'this.', the next pass would climb to the next
                // enclosing loop.
                while (!curBindTo.StartsWith("this.")) {
                    String collectionId = null;
                    String elementId = null;
                    String tagName = null;
                    // parent is moved past the matching loop, so the next pass starts above it
                    // instead of finding the same loop again.
                    TagHandler p = parent;
                    while (p != null) {
                        if (p is AwpxForTag) {
                            tagName = "for";
                            collectionId =
                                ((AwpxForTag) p).GetAttributeValue(
                                    "collectionId");
                            elementId =
                                ((AwpxForTag) p).GetElementId();
                            parent = p.GetParentTagHandler();
                            break;
                        } else if (p is AwpxForTableTag) {
                            tagName = "forTable";
                            collectionId =
                                ((AwpxForTableTag) p).GetAttributeValue(
                                    "collectionId");
                            elementId =
                                ((AwpxForTableTag) p).GetElementId();
                            parent = p.GetParentTagHandler();
                            break;
                        } else {
                            p = p.GetParentTagHandler();
                        }
                    }

                    Lgr.Finer(
                        "Nested within tagname="
                        + Support.ToString(tagName)
                        + " elementId="
                        + Support.ToString(elementId)
                        + " collectionId="
                        + Support.ToString(collectionId));

                    // No enclosing for or forTable was found above the current level, so the
                    // relative path cannot be anchored.
                    if (collectionId == null) {
                        throw new TagEngineException(
                            "ap:bindTo attribute of &lt;textarea&gt; has value of '"
                            + Support.ToString(bindTo)
                            + "'; the value must start with 'this.' unless the tag is nested within a matching &lt;for&gt; or &lt;forTable&gt; tag whose 'collectionId' starts with 'this'.");
                    }

                    // A leading '@' on collectionId is dropped so only the collection path is
                    // spliced into the binding.
                    if (collectionId[0] == '@') {
                        collectionId = collectionId.Substring(1);
                    }

                    // Check to see if an index is defined
                    int firstDot = curBindTo.IndexOf(".");

                    // A firstDot of -1 means there is no property part, and 0 means an empty index
                    // variable; both are rejected.
                    if (firstDot < 1) {
                        throw new TagEngineException(
                            "ap:bindTo attribute of &lt;textarea&gt; has value of '"
                            + Support.ToString(bindTo)
                            + "'; the value must be of the form 'indexvariable.property'");
                    }

                    String indexVar =
                        StringSupport.Substring(
                            curBindTo,
                            0,
                            firstDot);

                    // remainder keeps its leading dot, so it can be appended directly after the
                    // index or key.
                    String remainder =
                        curBindTo.Substring(firstDot);

                    String indexName =
                        Support.ToString(indexVar) + "_index";

                    // First, see if an index is present to index into the collection
                    Object index = this.PageContext.GetPageObject(indexName);
                    // An integer variable named indexVar + '_index' takes precedence over a string
                    // variable named indexVar + '_key'.
                    if (index != null) {
                        curBindTo =
                            Support.ToString(collectionId)
                            + '.'
                            + ((JInteger) index).ToString()
                            + Support.ToString(remainder);
                    } else {
                        // Second, see if a key is present to look it
                        // up in the collection
                        String keyName = Support.ToString(indexVar) + "_key";
                        index =
                            this.PageContext.GetPageObject(keyName);
                        if (index != null) {
                            curBindTo =
                                Support.ToString(collectionId)
                                + '.'
                                + Support.ToString((String) index)
                                + Support.ToString(remainder);
                        } else {
                            throw new TagEngineException(
                                "An &lt;textarea&gt; tag nested inside a &lt;"
                                + Support.ToString(tagName)
                                + "&gt; could not find the '"
                                + Support.ToString(indexName)
                                + "' or '"
                                + Support.ToString(keyName)
                                + "' variable");
                        }
                    }
                }

                AwpxPageHandler ph =
                    this.PageContext.GetRequestContext().
                        GetPageHandlerRendered();

                // Name is overwritten here, so a name set through SetName is replaced whenever
                // bindTo is present.
                this.Name = AwpxHtmlUtils.EncodeBinding(ph, curBindTo);

                AwpxRequestContext reqCntxt =
                    this.PageContext.GetRequestContext();
                AwpxRequestParameter parameter =
                    reqCntxt.GetParameter(this.Name);

                // When the submitted parameter has errors, the user's input is shown again.
                // Otherwise the bound value is shown, with a null BindTo becoming an empty string.
                if ((parameter != null)
                    && parameter.HasErrors()) {

                    scopeValue = parameter.GetValue();
                } else {
                    scopeValue = (BindTo != null) ? BindTo.ToString() : "";
                }
            }

            // Name attribute
            if (this.Name != null) {
                // Written only when a name exists, either from the binding or from SetName.
                Out.Write(" name=\"" + Support.ToString(Name) + '"');
            }

            EmitUndefinedAttributes();

            Out.Write(" >");
            // Without a binding, the tag's own body supplies the text; a bound value is written
            // escaped instead.
            if (scopeValue == null) {
                PageContext.ProcessContent();
            } else {
                Out.WriteEscapedText(scopeValue);
            }
            Out.Write("</textarea>");

            // When Name came from SetName without bindTo, the view-state value recorded is null.
            if (this.Name != null) {
                // Add this name/value to parent's viewstate
                form.AddViewStateItem(this.Name, scopeValue);
            }
        }
    }
}
