/*
 * Recognises a SOAP fault in a DOM tree and extracts its code, string, actor and detail. FindFault
 * does the shape check shared by the static tests and the node constructor. Init then reads each
 * child element of the Fault by tag name and rejects faults that lack a code or a string. ToString
 * rebuilds a fault document from the parsed values with SOAPCreator, copying the detail subtree
 * node by node.
 */
using System;
using System.Xml;

using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

namespace BrileRix.Xmlaccess.Soap;

public class SOAPFaultGrok {
    /// <summary>
    /// Returns null instead of throwing when msg is not a fault; passing the found XmlElement
    /// selects the element constructor, so FindFault does not run twice.
    /// </summary>
    public static SOAPFaultGrok CreateIfFault(XmlNode msg) {
        XmlElement faultElm = FindFault(msg);

        if (faultElm != null)
            return new SOAPFaultGrok(faultElm);

        return null;
    }

    // @return true if msg is (or is a document containing) a SOAP fault
    public static bool IsSOAPFault(XmlNode msg) {
        XmlElement faultElm = FindFault(msg);
        return faultElm != null;
    }

    // if msg is an XML document with a single SOAP body that holds exactly
    // one SOAP fault then return that SOAP fault.  Otherwise return null.
    private static XmlElement FindFault(XmlNode msg) {
        // For a document, only the root element is checked.
        XmlNode child = null;
        if (msg is XmlDocument) {
            child = ((XmlDocument) msg).DocumentElement;
        } else {
            child = msg;
        }

        if (child is XmlElement) {
            XmlElement env = (XmlElement) child;
            String envName = ((XmlElement) child).LocalName;
            envName = envName == null ? ((XmlElement) child).Name : envName;
            // The envelope must be in the SOAP envelope namespace with local name Envelope; its
            // prefix does not matter.
            if ("http://schemas.xmlsoap.org/soap/envelope/".Equals(NodeSupport.GetNamespaceURI(env))
                    && "Envelope".Equals(envName)) {
                // GetElementsByTagName searches all descendants, not only children, so a second
                // Body anywhere under the envelope makes the count differ from 1, and no fault is
                // returned.
                XmlNodeList body = env.GetElementsByTagName(
                                        "Body",
                                        "http://schemas.xmlsoap.org/soap/envelope/");
                if (body != null && body.Count == 1) {
                    XmlElement bodyElm = (XmlElement) body.Item(0);
                    // Likewise the Fault may sit at any depth within Body, and two Fault elements
                    // anywhere under it mean no fault is reported.
                    XmlNodeList fault = bodyElm.GetElementsByTagName(
                                             "Fault",
                                             "http://schemas.xmlsoap.org/soap/envelope/");
                    if (fault != null && fault.Count == 1) {
                        return (XmlElement) fault.Item(0);
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// An Envelope passed as a statically typed XmlElement binds to the other constructor and is
    /// read as if it were the Fault itself; only an XmlNode-typed argument gets the envelope
    /// search.
    /// </summary>
    public SOAPFaultGrok(XmlNode soapFaultMsg) {
        XmlElement fault = FindFault(soapFaultMsg);

        if (fault == null) {
            throw new ArgumentException("message not a fault");
        } else {
            Init(fault);
        }
    }

    public SOAPFaultGrok(XmlElement faultElm) {
        Init(faultElm);
    }

    /// <summary>
    /// Only direct child elements are read; text, comments and deeper elements are ignored, and a
    /// repeated tag overwrites the earlier value.
    /// </summary>
    private void Init(XmlElement fault) {
        XmlNodeList children = fault.ChildNodes;
        for (int i=0; i<children.Count; i++) {
            XmlNode child = children.Item(i);
            if (NodeSupport.GetNodeType(child) == (short) XmlNodeType.Element) {
                GrokElement((XmlElement) child);
            }
        }
        // Code and string are mandatory; actor and detail may stay null.
        if (MCode == null || MString == null) {
            throw new ArgumentException("missing mandatory elements");
        }
    }

    private void GrokElement(XmlElement elm) {
        String name = elm.Name;
        // Matching uses the qualified Name, so a prefixed child such as soap:faultcode matches
        // none of the tags and is skipped.
        if (name.Equals(FAULTCODE_TAG)) {
            try {
                MCode = new QName(elm);
            } catch (QName.UnknownNamespaceException qun) {
                // A namespace failure reaches callers as an ArgumentException with the same
                // message.
                Exception wrapper = new ArgumentException(qun.Message);
                if (wrapper.Equals(qun)) {
                    throw;
                } else {
                    throw wrapper;
                }
            }
        } else if (name.Equals(FAULTSTRING_TAG)) {
            MString = XMLUtils.GetNodeString(elm);
        } else if (name.Equals(FAULTACTOR_TAG)) {
            MActor = XMLUtils.GetNodeString(elm);
        } else if (name.Equals(FAULTDETAIL_TAG)) {
            // The detail element is kept by reference, so it stays part of the source document.
            MDetail = elm;
        }
    }

    public virtual QName GetCode()            { return MCode; }
    public virtual String GetString()         { return MString; }
    public virtual String GetActor()          { return MActor; }
    public virtual XmlElement GetDetail()     { return MDetail; }

    /// <summary>
    /// Without a detail only code and string are written, through CreateFault, so the actor does
    /// not appear; with a detail the envelope is rebuilt step by step so the detail's contents can
    /// be copied in. Either result starts with the XML declaration.
    /// </summary>
    public override String ToString() {
        SOAPCreator creator;
        if (MDetail == null) {
            creator = SOAPCreator.CreateFault(MCode, MString);
        } else {
            creator = new SOAPCreator();
            creator.SoapHeader();
            creator.BeginSoapFaultDetail(MCode, MString, MActor);
            // BeginSoapFaultDetail leaves detail pending, so EmitElements can still put the source
            // detail's attributes on it before the first child flushes it.
            EmitElements(MDetail, creator);
            creator.SoapTrailer();
        }

        return StringSupport.CreateString(creator.GetBuffer());
    }

    /// <summary>
    /// Copies start's attributes onto the creator's pending element, then recurses into child
    /// elements and writes text nodes escaped; other node kinds, such as CDATA sections and
    /// comments, are dropped.
    /// </summary>
    private void EmitElements(XmlElement start, SOAPCreator creator) {
        XmlNamedNodeMap attrs = start.Attributes;
        if (attrs!=null)
        for (int i=0; i<attrs.Count; i++) {
            XmlAttribute attr = (XmlAttribute) attrs.Item(i);
            creator.AddAttr(attr.Name, attr.Value);
        }

        XmlNodeList children = start.ChildNodes;
        if (children!=null)
        for (int i=0; i<children.Count; i++) {
            XmlNode child = children.Item(i);
            if (NodeSupport.GetNodeType(child) == (short) XmlNodeType.Element) {
                XmlElement ce = (XmlElement) child;
                // Each child is opened with its namespace URI as a default xmlns declaration; when
                // that URI is null, the declaration's value is null and XMLAttr.Append leaves it
                // out.
                creator.BeginElement(ce.Name, NodeSupport.GetNamespaceURI(ce));
                EmitElements(ce, creator);
                creator.EndElement();
            } else if (NodeSupport.GetNodeType(child) == (short) XmlNodeType.Text) {
                XmlCharacterData cdata = (XmlCharacterData) child;
                creator.WriteText(cdata.Data);
            }
        }
    }

    // SOAPFaultGrok-local strings
    public static String FAULTCODE_TAG     = "faultcode";
    public static String FAULTSTRING_TAG   = "faultstring";
    public static String FAULTACTOR_TAG    = "faultactor";
    public static String FAULTDETAIL_TAG   = "detail";

    /// <summary>
    /// After construction MCode and MString are non-null, because Init throws otherwise.
    /// </summary>
    internal QName      MCode;
    internal String     MString;
    internal String     MActor;
    internal XmlElement MDetail;
}
