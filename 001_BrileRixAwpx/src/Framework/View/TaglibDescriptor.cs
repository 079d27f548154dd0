/*
 * Reads a taglib definition XML file into a TaglibDescriptor that holds a target namespace, two
 * library-wide flags and a map of TagDescriptors keyed by tag name. LoadTaglib compiles three
 * XPath expressions against the tag engine's namespace manager, parses the file, reads the flags
 * from the root tags element, then walks each tag element and its attribute children, building a
 * TagDescriptor with AttributeDescriptors for each one. GetTagDescriptor later looks tags up in
 * that map, lowercasing the name first when the library is case-insensitive, so the keys must
 * already be stored in lowercase.
 */
using System;
using BrileRix.Framework;
using JFile = BrileRix.Framework.IO.JFile;
using JFileInputStream = BrileRix.Framework.IO.JFileInputStream;
using IJIterator = BrileRix.Framework.Util.IJIterator;
using JHashMap = BrileRix.Framework.Util.JHashMap;
using Logger = BrileRix.Logging.Logger;
using AwpxLoggerUtil = BrileRix.Awpx.Utils.AwpxLoggerUtil;
using XMLContext = BrileRix.Xmlaccess.XMLContext;
using DocumentInstance = BrileRix.Xmlaccess.DocumentInstance;
using DocumentInstanceFactory = BrileRix.Xmlaccess.DocumentInstanceFactory;
using XPathExpression = BrileRix.Xmlaccess.XPathExpression;
using XPathExpressionFactory = BrileRix.Xmlaccess.XPathExpressionFactory;
using NodeIterator = BrileRix.DOM.NodeIterator;
using Xml = BrileRix.Xmlaccess.Xml;
using XmlDocument = System.Xml.XmlDocument;
using XmlElement = System.Xml.XmlElement;
using XsltException = System.Xml.Xsl.XsltException;

namespace BrileRix.Awpx.Framework.View {

    public class TaglibDescriptor {

        private String Namespace;
        private DocumentInstance Di;

        /// <summary>
        /// Maps a tag name to its TagDescriptor; LoadTaglib fills it through AddTag.
        /// </summary>
        private JHashMap TagHash;
        private bool AllTagsDefined;
        private bool CaseInsensitive;

        public TaglibDescriptor() {
            TagHash = new JHashMap();
        }
        public virtual String GetNamespace() {
            return Namespace;
        }

        public virtual void SetNamespace(String value) {
            Namespace = value;
        }

        public virtual bool GetAllTagsDefined() {
            return AllTagsDefined;
        }

        public virtual void SetAllTagsDefined(bool value) {
            AllTagsDefined = value;
        }

        public virtual bool GetCaseInsensitive() {
            return CaseInsensitive;
        }

        public virtual void SetCaseInsensitive(bool value) {
            CaseInsensitive = value;
        }

        public virtual DocumentInstance GetDocumentInstance() {
            return Di;
        }

        public virtual void SetDocumentInstance(DocumentInstance value) {
            Di = value;
        }

        /// <summary>
        /// When CaseInsensitive is set, the lookup name is lowercased, so "MyTag" finds a tag
        /// stored as "mytag" but not one stored as "MyTag".
        /// </summary>
        public virtual TagDescriptor GetTagDescriptor(String name) {
            if (CaseInsensitive) {
                name = name.ToLower();
            }

            return (TagDescriptor)TagHash.Get(name);
        }

        /// <summary>
        /// Stores the descriptor under its name exactly as given, with no lowercasing here; callers
        /// that build case-insensitive libraries lowercase the name first, as LoadTaglib does.
        /// </summary>
        public virtual void AddTag(TagDescriptor td) {
            TagHash.Put(td.GetName(), td);
        }

        /// <summary>
        /// Load the DOM and build the Tag Hash 
        /// </summary>
        public static TaglibDescriptor LoadTaglib(TagEngine tagEngine, JFile f) {
            // Returns null when the XPath expressions cannot be compiled, the file cannot be read
            // or parsed, the root is not an ap:tags element, or targetNamespace is missing.
            Logger lf = AwpxLoggerUtil.GetLifecycleLogger();

            TaglibDescriptor td = null;
            DocumentInstance di = null;

            XPathExpression BUILD_TAGS;
            XPathExpression NEXT_TAG;
            XPathExpression NEXT_ATTR;

            try {
                BUILD_TAGS = XPathExpressionFactory.Create("/ap:tags", tagEngine.Nsm);
                NEXT_TAG = XPathExpressionFactory.Create("/ap:tags/ap:tag", tagEngine.Nsm);
                // This path is relative, so it is evaluated later with each tag element as the
                // context node and selects only that tag's own ap:attribute children.
                NEXT_ATTR = XPathExpressionFactory.Create("ap:attribute", tagEngine.Nsm);
            } catch (XsltException e) {
                tagEngine.LogException(lf, "Internal Error building XPath Expressions", e);
                return null;
            }
            try {
                JFileInputStream jfis = new JFileInputStream(f);
                // A parse or I/O failure is logged and leaves di null, which skips all the
                // processing below so that null is returned.
                di = DocumentInstanceFactory.Create(jfis, false);
            } catch (System.Xml.XmlException e) {
                tagEngine.LogException(lf, "Parsing Error processing " + f.GetAbsoluteFile(), e);
            } catch (System.IO.IOException e) {
                tagEngine.LogException(lf, "I/O Error processing " + f.GetAbsoluteFile(), e);
            }
            if (di != null) {
                XmlDocument DOM = di.GetDOM();
                XmlElement DOC = DOM.DocumentElement;
                lf.Fine("Parsed " + f.GetAbsoluteFile());
                try {
                    // Only the first matching root element is used; if there is none, the file is
                    // reported as not being a taglib definition.
                    XmlElement tags = (XmlElement)di.Evaluate(BUILD_TAGS).AsNodeSet().NextNode();
                    if (tags != null) {
                        String targetNamespace = Xml.DOM.GetAttr(tags, null, "targetNamespace");
                        if (targetNamespace != null) {
                            String allTagsDefined = Xml.DOM.GetAttr(tags, null, "allTagsDefined");
                            String caseInsensitive = Xml.DOM.GetAttr(tags, null, "caseInsensitive");
                            lf.Finer(" TargetNamespace=" + targetNamespace);
                            td = new TaglibDescriptor();
                            td.SetNamespace(targetNamespace);
                            // The comparison is exact and case-sensitive, so only the literal
                            // "false" turns the flag off; a missing value or "False" leaves
                            // allTagsDefined true.
                            if (allTagsDefined != null && allTagsDefined.Equals("false")) {
                                td.SetAllTagsDefined(false);
                            } else {
                                td.SetAllTagsDefined(true);
                            }
                            // Unlike allTagsDefined, this defaults to false and only the exact
                            // string "true" enables it.
                            if (caseInsensitive != null && caseInsensitive.Equals("true")) {
                                td.SetCaseInsensitive(true);
                            } else {
                                td.SetCaseInsensitive(false);
                            }
                            NodeIterator tagsItr = di.Evaluate(NEXT_TAG).AsNodeSet();
                            XmlElement e = (XmlElement)tagsItr.NextNode();
                            while (e != null) {
                                String name = Xml.DOM.GetAttr(e, null, "name");
                                String klass = Xml.DOM.GetAttr(e, null, "class");
                                String hasContents = Xml.DOM.GetAttr(e, null, "hasContents");
                                String allAttributesDefined = Xml.DOM.GetAttr(e, null, "allAttributesDefined");

                                // A tag element must have both a name and a class; if either is
                                // missing it is logged and skipped, and processing goes on with
                                // the next tag.
                                if (name == null) {
                                    lf.Warning("A Tag in " + f.GetAbsoluteFile() + " has no name and will be ignored");
                                } else if (klass == null) {
                                    lf.Warning("Tag " + name + " in " + f.GetAbsoluteFile() + " has no class and will be ignored");
                                } else {
                                    TagDescriptor tag = new TagDescriptor();
                                    // The name is lowercased before it is stored so that
                                    // GetTagDescriptor, which lowercases its argument, can find
                                    // it.
                                    if (td.GetCaseInsensitive() == true) {
                                        name = name.ToLower();
                                    }
                                    tag.SetName(name);
                                    tag.SetClassName(klass);
                                    // hasContents defaults to false and only the exact "true" sets
                                    // it; allAttributesDefined below defaults to true and only the
                                    // exact "false" clears it.
                                    if (hasContents != null && hasContents.Equals("true")) {
                                        tag.SetHasContents(true);
                                    } else {
                                        tag.SetHasContents(false);
                                    }
                                    if (allAttributesDefined != null && allAttributesDefined.Equals("false")) {
                                        tag.SetAllAtributesDefined(false);
                                    } else {
                                        tag.SetAllAtributesDefined(true);
                                    }
                                    // The tag is added to the map before its attributes are read;
                                    // the attributes below go onto the same tag object, so they
                                    // still appear in the map.
                                    td.AddTag(tag);
                                    lf.Finest(" Tag=" + name + " Class=" + klass);
                                    // Evaluated with the current tag element as context, so each
                                    // tag only gets its own attributes.
                                    NodeIterator attrsItr = di.Evaluate(NEXT_ATTR, e).AsNodeSet();
                                    XmlElement attr = (XmlElement)attrsItr.NextNode();

                                    while (attr != null) {
                                        String attrName = Xml.DOM.GetAttr(attr, null, "name");
                                        String attrKlass = Xml.DOM.GetAttr(attr, null, "type");
                                        String required = Xml.DOM.GetAttr(attr, null, @"required");
                                        String isExpression = Xml.DOM.GetAttr(attr, null, @"isExpression");
                                        String attrTargetNamespace = Xml.DOM.GetAttr(attr, null, "targetNamespace");
                                        if (attrName == null) {
                                            lf.Warning("An Attribute of Tag " + name + "  in " + f.GetAbsoluteFile() + " has no name and will be ignored");
                                        } else {
                                            // An attribute without a type attribute is given the
                                            // type "String".
                                            if (attrKlass == null) {
                                                attrKlass = "String";
                                            }
                                            AttributeDescriptor ad = new AttributeDescriptor(tag);
                                            ad.SetName(attrName);
                                            ad.SetType(attrKlass);
                                            ad.SetTargetNamespace(attrTargetNamespace);
                                            lf.Finest(" Attr=" + attrName);
                                            // required and isExpression are only ever set to true
                                            // here; for any other value the AttributeDescriptor
                                            // keeps whatever its constructor set.
                                            if (required != null && required.Equals("true")) {
                                                ad.SetRequired(true);
                                            }
                                            if (isExpression != null && isExpression.Equals("true")) {
                                                ad.SetIsExpression(true);
                                            }
                                            tag.AddAttribute(ad);
                                        }
                                        attr = (XmlElement)attrsItr.NextNode();
                                    }
                                }
                                e = (XmlElement)tagsItr.NextNode();
                            }
                        } else {
                            lf.Warning(f.GetAbsoluteFile() + " has no targetNamespace and will be ignored");
                        }
                    } else {
                        lf.Warning(f.GetAbsoluteFile() + " is not a valid Taglib Definition File");
                    }
                } catch (XsltException e) {
                    tagEngine.LogException(lf, "Internal Error processing " + f.GetAbsoluteFile(), e);
                }
            }
            return td;
        }
    }
}
