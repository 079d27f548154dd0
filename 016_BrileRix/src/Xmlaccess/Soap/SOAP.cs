/*
 * Builds SOAP 1.1 envelopes as System.Xml DOM trees through static helpers that create the
 * envelope, header, body and fault elements, declare the namespace prefixes those elements use and
 * set attributes such as encodingStyle, actor, mustUnderstand and xsi:type. Callers work top-down:
 * CreateEnvelope empties the document and returns its new root, CreateHeader and CreateBody append
 * to that root, and the fault builders append to a body. Most builders insert newline text nodes
 * around what they append, so the serialized output puts one element per line. Exception details
 * are written recursively into a detail element, following inner causes, and exceptions
 * implementing FaultConvertable supply their own fault code, fault string and extra detail. The
 * class keeps no state beyond the constants fixed once by its static constructor.
 */
using System;
using System.Xml;
using BrileRix.System_Mappings.Xml_Mappings;
namespace BrileRix.Xmlaccess.Soap {
   public class SOAP {
      /// <summary>
      /// Unprefixed local names of the envelope, body and fault elements; the prefixed qualified
      /// names used when creating elements are the readonly fields further down.
      /// </summary>
      public const String ENVELOPE_LNAME = "Envelope";
      public const String BODY_LNAME = "Body";
      public const String FAULT_LNAME = "Fault";
      /// <summary>
      /// Namespace URIs for the envelope parts and their attributes; every one of them holds the
      /// SOAP 1.1 envelope namespace.
      /// </summary>
      public const String ENVELOPE_NS = "http://schemas.xmlsoap.org/soap/envelope/";
      public const String HEADER_NS = "http://schemas.xmlsoap.org/soap/envelope/";
      public const String BODY_NS = "http://schemas.xmlsoap.org/soap/envelope/";
      public const String FAULT_NS = "http://schemas.xmlsoap.org/soap/envelope/";
      public const String ACTOR_NS = "http://schemas.xmlsoap.org/soap/envelope/";
      public const String ENCODING_STYLE_NS = "http://schemas.xmlsoap.org/soap/envelope/";
      public const String MUST_UNDERSTAND_NS = "http://schemas.xmlsoap.org/soap/envelope/";
      /// <summary>
      /// Actor URIs that SOAP 1.1 defines for the next node in the path and for no node.
      /// </summary>
      public const String ACTOR_NEXT = "http://schemas.xmlsoap.org/soap/actor/next";
      public const String ACTOR_NONE = "http://schemas.xmlsoap.org/soap/actor/none";
      /// <summary>
      /// Child element names of a fault; the fault builders create faultstring, faultactor and
      /// detail with CreateElement and no namespace.
      /// </summary>
      public const String FAULTCODE = "faultcode";
      public const String FAULTSTRING = "faultstring";
      public const String RUNCODE = "runcode";
      public const String FAULTACTOR = "faultactor";
      public const String FAULTDETAIL = "detail";
      /// <summary>
      /// Element names used inside the faultException block written by AddThrowableDetail;
      /// EXCDETAILCODE and EXCDETAILSTRING carry the same text as FAULTCODE and FAULTSTRING.
      /// </summary>
      public const String FAULTEXCEPTION = "faultException";
      public const String EXCSTRING = "exceptionString";
      public const String EXCSTACKTRACE = "stackTrace";
      public const String EXCCAUSE = "cause";
      public const String EXCDETAILCODE = "faultcode";
      public const String EXCDETAILSTRING = "faultstring";
      /// <summary>
      /// Qualified names with the fixed prefixes soapenv, xsi and xsd, so they only resolve where
      /// those prefixes are declared, as CreateEnvelope, AddSchemaNamespaces and
      /// AddEncodingStyleAttr do.
      /// </summary>
      public static readonly String ENVELOPE;
      public static readonly String HEADER;
      public static readonly String BODY;
      public static readonly String FAULT;
      public static readonly String ACTOR;
      public static readonly String ENCODING_STYLE;
      public static readonly String MUST_UNDERSTAND;
      public static readonly String XSI_TYPE;
      public static readonly String XSD_STRING;
      public static readonly String XSD_BOOLEAN;
      public static readonly String XSD_DECIMAL;
      public static readonly String XSD_FLOAT;
      public static readonly String XSD_DOUBLE;
      public static readonly String XSD_DURATION;
      public static readonly String XSD_DATE_TIME;
      public static readonly String XSD_TIME;
      public static readonly String XSD_DATE;
      public static readonly String XSD_HEX_BINARY;
      public static readonly String XSD_BASE64_BINARY;
      public static readonly String XSD_ANY_URI;
      public static readonly String XSD_QNAME;
      /// <summary>
      /// Private constructor: the class offers only static members and cannot be instantiated.
      /// </summary>
      private SOAP(){}
      /// <summary>
      /// Runs once, before the first use of any readonly field; for example ENVELOPE becomes
      /// "soapenv:Envelope" and XSD_STRING becomes "xsd:string".
      /// </summary>
      static SOAP() {
         ENVELOPE = "soapenv" + ":Envelope";
         HEADER = "soapenv" + ":Header";
         BODY = "soapenv" + ":Body";
         FAULT = "soapenv" + ":Fault";
         ACTOR = "soapenv" + ":actor";
         ENCODING_STYLE = "soapenv" + ":encodingStyle";
         MUST_UNDERSTAND = "soapenv" + ":mustUnderstand";
         XSI_TYPE = "xsi" + ":type";
         XSD_STRING = "xsd" + ":string";
         XSD_BOOLEAN = "xsd" + ":boolean";
         XSD_DECIMAL = "xsd" + ":decimal";
         XSD_FLOAT = "xsd" + ":float";
         XSD_DOUBLE = "xsd" + ":double";
         XSD_DURATION = "xsd" + ":duration";
         XSD_DATE_TIME = "xsd" + ":dateTime";
         XSD_TIME = "xsd" + ":time";
         XSD_DATE = "xsd" + ":date";
         XSD_HEX_BINARY = "xsd" + ":hexBinary";
         XSD_BASE64_BINARY = "xsd" + ":base64Binary";
         XSD_ANY_URI = "xsd" + ":anyURI";
         XSD_QNAME = "xsd" + ":QName";
      }
      // --------------------------------------------------------------------
      //         Creation API
      // --------------------------------------------------------------------
      public static System.Xml.XmlElement CreateEnvelope(System.Xml.XmlDocument doc) {
         // Removes every existing child of the document, including a previous root element,
         // because an XmlDocument holds only one root and appending a second envelope would fail.
         System.Xml.XmlNode child = doc.FirstChild;
         while (child != null){
            // The next sibling is read before removal, so the walk does not depend on the links of
            // a node that has just been detached.
            System.Xml.XmlNode next = child.NextSibling;
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.removeChild(doc,child);
            child = next;
         }

         // The envelope gets the soapenv prefix in the envelope namespace; the next line writes
         // the matching xmlns:soapenv declaration explicitly onto it.
         System.Xml.XmlElement env = (System.Xml.XmlElement)BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc,ENVELOPE_NS,ENVELOPE);
         BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(env,"soapenv",ENVELOPE_NS);
         // A leading newline so the first child added later, usually the header or body, starts on
         // its own line.
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(env,doc.CreateTextNode("\n"));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(doc,env);
         return env;
      }
      /// <summary>
      /// Declares the xsd and xsi prefixes that XSI_TYPE and the XSD_* names depend on, for example
      /// when AddTypeAttr writes xsi:type="xsd:string"; returns env so calls can be chained.
      /// </summary>
      public static System.Xml.XmlElement AddSchemaNamespaces(System.Xml.XmlElement env) {
         BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(env,"xsd","http://www.w3.org/2001/XMLSchema");
         BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(env,"xsi","http://www.w3.org/2001/XMLSchema-instance");
         return env;
      }
      /// <summary>
      /// Turns on SOAP encoding for the envelope: declares soapenc and the schema prefixes, then
      /// sets soapenv:encodingStyle to the SOAP encoding URI.
      /// </summary>
      public static System.Xml.XmlElement AddSOAPEncoding(System.Xml.XmlElement env) {
         BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(env,"soapenc","http://schemas.xmlsoap.org/soap/encoding/");
         SOAP.AddSchemaNamespaces(env);
         SOAP.AddEncodingStyleAttr(env,"http://schemas.xmlsoap.org/soap/encoding/");
         return env;
      }
      /// <summary>
      /// Declares soapenv on the element itself before setting the attribute, so the prefix
      /// resolves even while the element is still detached, as with a header entry that
      /// AddHeaderInfo handles before CreateAppHeader appends it.
      /// </summary>
      public static System.Xml.XmlElement AddEncodingStyleAttr(System.Xml.XmlElement el,System.String style) {
         BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(el,"soapenv",ENVELOPE_NS);
         BrileRix.DOM.ElementSupport.SetAttributeNS(el,ENVELOPE_NS,ENCODING_STYLE,style);
         return el;
      }
      /// <summary>
      /// Appends the header after whatever env already contains, so it has to be called before
      /// CreateBody if the header is to precede the body as SOAP 1.1 requires.
      /// </summary>
      public static System.Xml.XmlElement CreateHeader(System.Xml.XmlElement env) {
         System.Xml.XmlDocument doc = env.OwnerDocument;
         System.Xml.XmlElement head = (System.Xml.XmlElement)BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc,ENVELOPE_NS,HEADER);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(head,doc.CreateTextNode("\n"));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(env,head);
         // A trailing newline after the header keeps the next envelope child on its own line.
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(env,doc.CreateTextNode("\n"));
         return head;
      }
      /// <summary>
      /// Creates a header entry in the caller's namespace with its own namespace declaration,
      /// applies the optional SOAP attributes through AddHeaderInfo, then appends it to head
      /// followed by a newline.
      /// </summary>
      public static System.Xml.XmlElement CreateAppHeader(System.Xml.XmlElement head,System.String ns,System.String prefix,System.String name,System.String actor,System.Boolean mustUnderstand,System.String encodingStyle) {
         System.Xml.XmlDocument doc = head.OwnerDocument;
         System.Xml.XmlElement elem = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc,ns,prefix,name);
         SOAP.AddHeaderInfo(elem,actor,mustUnderstand,encodingStyle);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(head,elem);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(head,doc.CreateTextNode("\n"));
         return elem;
      }
      /// <summary>
      /// Each setting is optional: a null actor or encodingStyle writes no attribute, and
      /// mustUnderstand false writes nothing instead of "0"; true writes
      /// soapenv:mustUnderstand="1".
      /// </summary>
      public static System.Xml.XmlElement AddHeaderInfo(System.Xml.XmlElement appHeader,System.String actor,System.Boolean mustUnderstand,System.String encodingStyle) {
         if (encodingStyle != null) {
            SOAP.AddEncodingStyleAttr(appHeader,encodingStyle);
         }
         if (actor != null) {
            BrileRix.DOM.ElementSupport.SetAttributeNS(appHeader,ENVELOPE_NS,ACTOR,actor);
         }
         if (mustUnderstand) {
            BrileRix.DOM.ElementSupport.SetAttributeNS(appHeader,ENVELOPE_NS,MUST_UNDERSTAND,"1");
         }
         return appHeader;
      }
      /// <summary>
      /// Appends a soapenv:Body to env the same way CreateHeader appends the header, with a newline
      /// inside and another one after it.
      /// </summary>
      public static System.Xml.XmlElement CreateBody(System.Xml.XmlElement env) {
         System.Xml.XmlDocument doc = env.OwnerDocument;
         System.Xml.XmlElement body = (System.Xml.XmlElement)BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc,ENVELOPE_NS,"soapenv" + ":" + "Body");
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body,doc.CreateTextNode("\n"));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(env,body);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(env,doc.CreateTextNode("\n"));
         return body;
      }

      /// <summary>
      /// Fault layout is faultcode, faultstring, an optional faultactor and an optional detail,
      /// each followed by a newline; the fault is attached to the body before its children are
      /// filled in.
      /// </summary>
      public static System.Xml.XmlElement CreateFault(System.Xml.XmlElement body,BrileRix.Xmlaccess.Xml.QName code,System.String @string,System.String actor,System.Xml.XmlNode detail) {
         System.Xml.XmlDocument doc = body.OwnerDocument;
         System.Xml.XmlElement fault = (System.Xml.XmlElement)BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc,ENVELOPE_NS,FAULT);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body,fault);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body,doc.CreateTextNode("\n"));
         // The code is written as a QName-valued faultcode element through the DOM helper, so its
         // namespace handling comes from that helper and not from this method.
         System.Xml.XmlElement codeNode = BrileRix.Xmlaccess.Xml.DOM.CreateChildQNameElement(fault,null,null,FAULTCODE,code);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         System.Xml.XmlElement faultString = doc.CreateElement(FAULTSTRING);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultString,doc.CreateTextNode(@string));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultString);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         if (actor != null) {
            System.Xml.XmlElement faultActor = doc.CreateElement(FAULTACTOR);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultActor,doc.CreateTextNode(actor));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultActor);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         }
         // A null detail leaves out the detail element entirely; otherwise detail is inserted as
         // given, so it has to belong to the same document as body.
         if (detail != null) {
            System.Xml.XmlElement faultdetail = doc.CreateElement(FAULTDETAIL);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,doc.CreateTextNode("\n"));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,detail);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,doc.CreateTextNode("\n"));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultdetail);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         }
         return fault;
      }

      /// <summary>
      /// Convenience overload that turns a string code into a QName with QName.SoapFaultQName and
      /// then builds the same fault.
      /// </summary>
      public static System.Xml.XmlElement CreateFault(System.Xml.XmlElement body,System.String code,System.String @string,System.String actor,System.Xml.XmlNode detail) {
         return SOAP.CreateFault(body,BrileRix.Xmlaccess.Xml.QName.SoapFaultQName(code),@string,actor,detail);
      }
      /// <summary>
      /// Same layout as CreateFault, but the detail is generated from the exception through the
      /// public AddThrowableDetail, which also repeats a FaultConvertable's code and string inside
      /// faultException; a null exception leaves out the detail.
      /// </summary>
      public static System.Xml.XmlElement CreateFaultFromThrowable(System.Xml.XmlElement body,BrileRix.Xmlaccess.Xml.QName code,System.String @string,System.String actor,System.Exception throwable) {
         System.Xml.XmlDocument doc = body.OwnerDocument;
         System.Xml.XmlElement fault = (System.Xml.XmlElement)BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc,ENVELOPE_NS,FAULT);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body,fault);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body,doc.CreateTextNode("\n"));
         System.Xml.XmlElement codeNode = BrileRix.Xmlaccess.Xml.DOM.CreateChildQNameElement(fault,null,null,FAULTCODE,code);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         System.Xml.XmlElement faultString = doc.CreateElement(FAULTSTRING);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultString,doc.CreateTextNode(@string));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultString);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         if (actor != null) {
            System.Xml.XmlElement faultActor = doc.CreateElement(FAULTACTOR);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultActor,doc.CreateTextNode(actor));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultActor);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         }
         if (throwable != null) {
            System.Xml.XmlElement faultdetail = doc.CreateElement(FAULTDETAIL);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,doc.CreateTextNode("\n"));
            SOAP.AddThrowableDetail(faultdetail,throwable);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultdetail);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         }
         return fault;
      }

      /// <summary>
      /// String-code overload; the code goes through QName.SoapFaultQName just as in the plain
      /// CreateFault overload.
      /// </summary>
      public static System.Xml.XmlElement CreateFaultFromThrowable(System.Xml.XmlElement body,System.String code,System.String @string,System.String actor,System.Exception throwable) {
         return SOAP.CreateFaultFromThrowable(body,BrileRix.Xmlaccess.Xml.QName.SoapFaultQName(code),@string,actor,throwable);
      }
      /// <summary>
      /// Fault code and fault string come from the FaultConvertable instead of parameters, and
      /// unlike the other builders the detail element is written unconditionally.
      /// </summary>
      public static System.Xml.XmlElement CreateFaultFromFaultConvertable(System.Xml.XmlElement body,System.String actor,FaultConvertable faultConvertable) {
         System.Xml.XmlDocument doc = body.OwnerDocument;
         System.Xml.XmlElement fault = (System.Xml.XmlElement)BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc,ENVELOPE_NS,FAULT);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body,fault);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body,doc.CreateTextNode("\n"));
         System.Xml.XmlElement codeNode = BrileRix.Xmlaccess.Xml.DOM.CreateChildQNameElement(fault,null,null,FAULTCODE,faultConvertable.GetFaultCode());
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         System.Xml.XmlElement faultString = doc.CreateElement(FAULTSTRING);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultString,doc.CreateTextNode(faultConvertable.GetFaultString()));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultString);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         if (actor != null) {
            System.Xml.XmlElement faultActor = doc.CreateElement(FAULTACTOR);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultActor,doc.CreateTextNode(actor));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultActor);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         }
         System.Xml.XmlElement faultdetail = doc.CreateElement(FAULTDETAIL);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,doc.CreateTextNode("\n"));
         // Passes false because code and string already appear in faultcode and faultstring, so
         // they are not repeated inside faultException; the cast requires the object to derive
         // from System.Exception.
         SOAP.AddThrowableDetail(faultdetail,((System.Exception)faultConvertable),false);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultdetail);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         return fault;
      }

      /// <summary>
      /// Uses a newline as the initial text so entries added later start on their own line.
      /// </summary>
      public static System.Xml.XmlElement CreateFaultDetail(System.Xml.XmlElement fault) {
         return SOAP.CreateFaultDetail(fault,"\n");
      }
      /// <summary>
      /// The text becomes the detail's first child; the detail element is returned so the caller
      /// can append entries to it.
      /// </summary>
      public static System.Xml.XmlElement CreateFaultDetail(System.Xml.XmlElement fault,System.String text) {
         System.Xml.XmlDocument doc = fault.OwnerDocument;
         System.Xml.XmlElement faultdetail = doc.CreateElement(FAULTDETAIL);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,doc.CreateTextNode(text));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,faultdetail);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(fault,doc.CreateTextNode("\n"));
         return faultdetail;
      }

      /// <summary>
      /// Public entry point; it always passes true, so a FaultConvertable also gets its code and
      /// string written inside faultException.
      /// </summary>
      public static void AddThrowableDetail(System.Xml.XmlElement faultdetail,System.Exception throwable) {
         SOAP.AddThrowableDetail(faultdetail,throwable,true);
      }
      /// <summary>
      /// Writes one faultException element per exception into the given parent and recurses into a
      /// cause element for the inner exception. For exception A whose InnerException is B, the
      /// result is detail/faultException(A) followed by cause/faultException(B), so nesting depth
      /// matches the length of the cause chain.
      /// </summary>
      private static void AddThrowableDetail(System.Xml.XmlElement faultdetail,System.Exception throwable,System.Boolean addTopLevelInfo) {
         // A null exception adds nothing at all, not even an empty faultException.
         if (throwable == null)
            return;
         System.Xml.XmlDocument doc = faultdetail.OwnerDocument;
         System.Xml.XmlElement elem;
         // A null prefix puts faultException and its children in the vendor namespace through a
         // default namespace declaration on each element.
         System.Xml.XmlElement faultException = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc,"http://namespace.vendor.example/amf",null,FAULTEXCEPTION);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,faultException);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultdetail,doc.CreateTextNode("\n"));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,doc.CreateTextNode("\n"));
         if (addTopLevelInfo && throwable is FaultConvertable) {
            FaultConvertable fc = ((FaultConvertable)throwable);
            elem = BrileRix.Xmlaccess.Xml.DOM.CreateChildQNameElement(faultException,"http://namespace.vendor.example/amf",null,FAULTCODE,fc.GetFaultCode());
            // The faultcode element gets its own default namespace declaration as well, so it
            // carries the same namespace as its siblings.
            BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(elem,null,"http://namespace.vendor.example/amf");
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,doc.CreateTextNode("\n"));
            elem = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc,"http://namespace.vendor.example/amf",null,FAULTSTRING);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(elem,doc.CreateTextNode(fc.GetFaultString()));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,elem);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,doc.CreateTextNode("\n"));
         }
         // exceptionString and stackTrace are written for every exception in the chain, whether or
         // not top-level info was requested.
         elem = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc,"http://namespace.vendor.example/amf",null,EXCSTRING);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(elem,doc.CreateTextNode(BrileRix.Util.ObjectUtil.ExcToString(throwable)));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,elem);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,doc.CreateTextNode("\n"));
         elem = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc,"http://namespace.vendor.example/amf",null,EXCSTACKTRACE);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(elem,doc.CreateTextNode(BrileRix.Util.StackTrace.GetStackTrace(throwable)));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,elem);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,doc.CreateTextNode("\n"));
         // Inner exceptions are followed only for types implementing JThrowableWithCauseIntf; any
         // other exception ends the chain here even if it has an InnerException.
         if (throwable is BrileRix.Framework.Misc.JThrowableWithCauseIntf) {
            BrileRix.Framework.Misc.JThrowableWithCauseIntf ta = ((BrileRix.Framework.Misc.JThrowableWithCauseIntf)throwable);
            System.Exception t = ta.InnerException;
            if (t != null) {
               elem = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc,"http://namespace.vendor.example/amf",null,EXCCAUSE);
               BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,elem);
               BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(faultException,doc.CreateTextNode("\n"));
               // A newline inside cause before the nested faultException, which the recursive call
               // appends to this cause element.
               BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(elem,doc.CreateTextNode("\n"));
               // The nested call passes true, so a FaultConvertable cause gets its code and string
               // written even when the outer call suppressed them.
               SOAP.AddThrowableDetail(elem,t,true);
            }

         }
         // Runs regardless of addTopLevelInfo and adds to the parent passed in, so for a nested
         // cause the extra information lands inside the cause element and not in the outer detail.
         if (throwable is FaultConvertable) {
            FaultConvertable faultConvertable = ((FaultConvertable)throwable);
            faultConvertable.AddFaultDetailInfo(faultdetail);
         }
      }
      /// <summary>
      /// With a uri the element is named prefix:name in that namespace; without one it gets a plain
      /// unqualified name. It is always typed xsd:string, so xsi and xsd have to be declared on an
      /// ancestor, for example through AddSchemaNamespaces. Unlike the structural builders it adds
      /// no newline.
      /// </summary>
      public static System.Xml.XmlElement CreateString(System.Xml.XmlElement parent,System.String name,System.String value,System.String prefix,System.String uri) {
         System.Xml.XmlDocument doc = parent.OwnerDocument;
         System.Xml.XmlElement element;
         if (uri != null) {
            element = (System.Xml.XmlElement)BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc,uri,BrileRix.Framework.Support.ToString(prefix) + ":" + BrileRix.Framework.Support.ToString(name));
         } else {
            element = doc.CreateElement(name);
         }

         SOAP.AddTypeAttr(element,XSD_STRING);
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(element,doc.CreateTextNode(value));
         BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent,element);
         return element;
      }
      /// <summary>
      /// Unqualified overload that passes null for both prefix and uri.
      /// </summary>
      public static System.Xml.XmlElement CreateString(System.Xml.XmlElement parent,System.String name,System.String value) {
         return SOAP.CreateString(parent,name,value,null,null);
      }
      /// <summary>
      /// Creates the xsi:type attribute in the XML Schema instance namespace and sets it on node;
      /// typeName is written as given, for example XSD_STRING gives xsi:type="xsd:string".
      /// </summary>
      public static void AddTypeAttr(System.Xml.XmlElement node,System.String typeName) {
         System.Xml.XmlDocument doc = node.OwnerDocument;
         System.Xml.XmlAttribute xsiTypeAttr = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createAttributeNS(doc,"http://www.w3.org/2001/XMLSchema-instance",XSI_TYPE);
         xsiTypeAttr.Value = typeName;
         BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttributeNodeNS(node,xsiTypeAttr);
      }
   }
}
