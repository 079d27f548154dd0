/*
 * Finds and builds the WS-Security header inside a SOAP 1.1 envelope DOM. EnsureSecurityElement
 * checks that the root is a soapenv Envelope, then finds or creates the Header and its Security
 * child. PrependSignature and PrependEncryption use it to insert a signature or an xenc
 * ReferenceList as the first element child of Security. The Get methods only read the document and
 * return null, or an empty list, when the Header or Security element is absent.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Common.MsgSec.XmlDSig;

using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.AgentSec.MsgSec
{
  public class WSSecurity
  {

    private const string SOAP_ENV_TAG = "Envelope";
    private const string SOAP_HDR_TAG = "Header";
    private const string WS_SEC_TAG = "Security";
    internal const string WS_USR_TOKEN_TAG = "UsernameToken";
    private const string XENC_REF_LIST_TAG = "ReferenceList";
    private const string XENC_DATA_REF_TAG = "DataReference";
    private const string URI_ATTR = "URI";
    private static readonly string CLASS_NAME = Package.NAME + ".SignedData";
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static TextManager Errors = Package.Errors;

    /// <summary>
    /// These qualified names use fixed prefixes, and each created element also gets an explicit
    /// xmlns attribute so the prefix is declared on the element itself.
    /// </summary>
    private static readonly string SOAP_ENV_QTAG = "soapenv" + ":" + SOAP_ENV_TAG;
    private static readonly string SOAP_HDR_QTAG = "soapenv" + ":" + SOAP_HDR_TAG;
    private static readonly string WS_SEC_QTAG = "wsse" + ":" + WS_SEC_TAG;
    private static readonly string XENC_REF_LIST_QTAG = "xenc" + ":" + XENC_REF_LIST_TAG;
    private static readonly string XENC_DATA_REF_QTAG = "xenc" + ":" + XENC_DATA_REF_TAG;
    private static readonly string NS_SOAP_ENV_ATTR = "xmlns:" + "soapenv";
    private static readonly string NS_WSSE_ATTR = "xmlns:" + "wsse";
    private static readonly string NS_XENC_ATTR = "xmlns:" + "xenc";

    /// <summary>
    /// Changes the document when the Header or Security element is missing, and throws
    /// ArgumentException when the root element is not an Envelope in the SOAP envelope namespace.
    /// </summary>
    public static XmlElement EnsureSecurityElement(XmlDocument doc)
    {
      string errMsg = null;
      XmlElement soapEnvElem = null;
      XmlElement soapHeaderElem = null;
      XmlElement secElem = null;
      // The FINE check is done once, so message text is looked up only when it will actually be
      // logged.
      bool isFine = Logger.IsLoggable(Level.FINE);

      soapEnvElem = doc.DocumentElement;

      if (!XMLUtils.IsElementNamed(soapEnvElem, "http://schemas.xmlsoap.org/soap/envelope/", SOAP_ENV_TAG))
      {
	string reqDescr = "the top-most Element in a document to be a <" + Framework.Support.ToString(SOAP_ENV_QTAG) + ">";
	errMsg = FmtReqElemErrorMsg(reqDescr , soapEnvElem);
	Logger.Warning(errMsg);
	throw new System.ArgumentException(errMsg);
      }

      // A null result is treated as "absent"; when the Header is missing, secElem also stays null,
      // so both creation blocks below run.
      soapHeaderElem = XMLUtils.GetRequiredChildElem(soapEnvElem, "http://schemas.xmlsoap.org/soap/envelope/", SOAP_HDR_TAG);
      if (soapHeaderElem != null)
      {
	secElem = XMLUtils.GetRequiredChildElem(soapHeaderElem, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_SEC_TAG);
      }

      if (soapHeaderElem == null)
      { // create new SOAP Header
	if (isFine)
	{
	  errMsg = Errors.GetText("creating-soap-header");
	  Logger.Fine(errMsg);
	}
	soapHeaderElem = Xml_Mappings.XmlDocument.createElementNS(doc, "http://schemas.xmlsoap.org/soap/envelope/", SOAP_HDR_QTAG);
	Xml_Mappings.XmlElement.setAttribute(soapHeaderElem, NS_SOAP_ENV_ATTR, "http://schemas.xmlsoap.org/soap/envelope/");
	// Skips text and comment nodes to find the first element child, usually the Body, so the new
	// Header goes ahead of it; when there is no element child, a null reference node is passed.
	XmlNode ref2Insert = soapEnvElem.FirstChild;
	while (ref2Insert != null && (!(ref2Insert is XmlElement)))
	{
	  ref2Insert = ref2Insert.NextSibling;
	}
	Xml_Mappings.XmlNode.insertBefore(soapEnvElem, soapHeaderElem, ref2Insert);
      }

      if (secElem == null)
      { // create new WS-Sec Header
	if (isFine)
	{
	  errMsg = Errors.GetText("creating-wsse-security");
	  Logger.Fine(errMsg);
	}

	secElem = Xml_Mappings.XmlDocument.createElementNS(doc, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_SEC_QTAG);
	Xml_Mappings.XmlElement.setAttribute(secElem, NS_WSSE_ATTR, "http://schemas.xmlsoap.org/ws/2002/04/secext");
	// Security is appended after any header entries that are already present.
	Xml_Mappings.XmlNode.appendChild(soapHeaderElem, secElem);
      }

      return secElem;
    }

    /// <summary>
    /// Picks the message key from what the bad element has: no prefix gives "req-elem" with only
    /// the tag; a prefix with a null namespace gives "req-elem-ns"; otherwise "req-elem-ns-prefix"
    /// carries tag, namespace and prefix, e.g. foo:Body in some namespace.
    /// </summary>
    private static string FmtReqElemErrorMsg(string reqDescr, XmlElement badElem)
    {
      string errMsg = null;
      string tag = badElem.LocalName;
      string ns = NodeSupport.GetNamespaceURI(badElem);
      string prefix = NodeSupport.GetPrefix(badElem);
      if (prefix == null)
      {
	errMsg = Errors.GetText("req-elem", reqDescr, tag);
      }
      else if (ns == null)
      {
	errMsg = Errors.GetText("req-elem-ns", reqDescr, tag, ns);
      }
      else
      {
	errMsg = Errors.GetText("req-elem-ns-prefix", reqDescr, tag, ns, prefix);
      }
      return errMsg;
    }

    public static void PrependSignature(XmlElement sigElem)
    {
      //REMEMBER that WS-Security does not permit Security header to be
      //         able to support multiple actors signing the same Result
      XmlDocument doc = sigElem.OwnerDocument;
      // Despite its name, this variable holds the Security element returned by
      // EnsureSecurityElement, so the signature becomes Security's first element child, ahead of
      // any tokens.
      XmlElement soapHeaderElem = EnsureSecurityElement(doc);
      XmlNode ref2Insert = soapHeaderElem.FirstChild;
      while (ref2Insert != null && (!(ref2Insert is XmlElement)))
      {
	ref2Insert = ref2Insert.NextSibling;
      }
      Xml_Mappings.XmlNode.insertBefore(soapHeaderElem, sigElem, ref2Insert);
    }
      
    public static void PrependEncryption(XmlElement encDataElem)
    {
      string errMsg = null;
      bool isFine = Logger.IsLoggable(Level.FINE);
	    
      // The ID is required because the DataReference points to it as a fragment URI; an ID of
      // "ed1" gives URI "#ed1".
      string eDataID = XMLUtils.GetElementID(encDataElem);
      if ("".Equals(eDataID))
      {
	errMsg = Errors.GetText("missing-id-on-encdata");
	Logger.Warning(errMsg);
	throw new System.ArgumentException(errMsg);
      }
	    
      XmlDocument doc = encDataElem.OwnerDocument;
      // As in PrependSignature, this is the Security element, not the SOAP Header.
      XmlElement soapHeaderElem = EnsureSecurityElement(doc);
	    
      if (isFine)
      {
	errMsg = Errors.GetText("creating-xenc-reflist");
	Logger.Fine(errMsg);
      }
      // Each call builds a new ReferenceList holding exactly one DataReference, so two calls leave
      // two ReferenceLists, with the most recent first.
      XmlElement refListElem = Xml_Mappings.XmlDocument.createElementNS(doc, "http://www.w3.org/2001/04/xmlenc#", XENC_REF_LIST_QTAG);
      Xml_Mappings.XmlElement.setAttribute(refListElem, NS_XENC_ATTR, "http://www.w3.org/2001/04/xmlenc#");
	    
      if (isFine)
      {
	errMsg = Errors.GetText("creating-xenc-dataref");
	Logger.Fine(errMsg);
      }
      XmlElement dataRefElem = Xml_Mappings.XmlDocument.createElementNS(doc, "http://www.w3.org/2001/04/xmlenc#", XENC_DATA_REF_QTAG);
      Xml_Mappings.XmlElement.setAttribute(dataRefElem, NS_XENC_ATTR, "http://www.w3.org/2001/04/xmlenc#");
      Xml_Mappings.XmlElement.setAttribute(dataRefElem, URI_ATTR, "#"+Framework.Support.ToString(eDataID));
	    
      Xml_Mappings.XmlNode.appendChild(refListElem, dataRefElem);

      XmlNode ref2Insert = soapHeaderElem.FirstChild;
      while (ref2Insert != null && (!(ref2Insert is XmlElement)))
      {
	ref2Insert = ref2Insert.NextSibling;
      }
      Xml_Mappings.XmlNode.insertBefore(soapHeaderElem, refListElem, ref2Insert);
    }

    public static void RemoveEncryption(string eDataID)
    {
    }

    /// <summary>
    /// Read-only counterpart of EnsureSecurityElement: it makes the same root check and throws in
    /// the same way, but returns null instead of creating a missing Header or Security element.
    /// </summary>
    public static XmlElement GetSecurityElement(XmlDocument doc)
    {
      string errMsg = null;
      XmlElement secElem = null;
      XmlElement soapEnvElem = doc.DocumentElement;
      if (!XMLUtils.IsElementNamed(soapEnvElem, "http://schemas.xmlsoap.org/soap/envelope/", SOAP_ENV_TAG))
      {
	string reqDescr = "the top-most Element in this document is not a <" + Framework.Support.ToString(SOAP_ENV_QTAG) + ">";
	errMsg = FmtReqElemErrorMsg(reqDescr, soapEnvElem);
	Logger.Warning(errMsg);
	throw new System.ArgumentException(errMsg);
      }

      XmlElement soapHeaderElem = XMLUtils.GetRequiredChildElem(soapEnvElem, "http://schemas.xmlsoap.org/soap/envelope/", SOAP_HDR_TAG);
      if (soapHeaderElem != null)
      {
	secElem = XMLUtils.GetRequiredChildElem(soapHeaderElem, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_SEC_TAG);
      }

      return secElem;
    }

    /// <summary>
    /// Returns the UsernameToken child of Security, or null when Security or the token is absent.
    /// </summary>
    public static XmlElement GetUsernameTokenElement(XmlDocument doc)
    {
      XmlElement
	usrTokElement = null;
      XmlElement
	secElem = GetSecurityElement(doc);
      if (secElem != null)
      {
	usrTokElement = XMLUtils.GetRequiredChildElem(secElem, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_USR_TOKEN_TAG);
      }
      return usrTokElement;
    }

    /// <summary>
    /// Wraps the token element in a WSSecUsernameToken, so a missing token gives null and not an
    /// empty object.
    /// </summary>
    public static WSSecUsernameToken GetUsernameTokenObject(XmlDocument doc)
    {
      WSSecUsernameToken
	usrTokObj = null;
      XmlElement
	usrTokElement = GetUsernameTokenElement(doc);
      if (usrTokElement != null)
      {
	usrTokObj = new WSSecUsernameToken(usrTokElement);
      }
      return usrTokObj;
    }

    /// <summary>
    /// Lists the Security children that match the namespace and local name in document order; when
    /// there is no Security element it returns an empty JArrayList, so callers can call Size()
    /// without a null check.
    /// </summary>
    public static IJList GetAllSecurityTokenElements(XmlDocument doc, string ns, string localTagName)
    {
      IJList 
	tokenElements = null;
      XmlElement
	secElem = GetSecurityElement(doc);
      if (secElem != null)
      {
	XmlNode
	  [] nodes = BrileRix.Xmlaccess.Xml.DOM.GetChildren(secElem, ns, localTagName);
	tokenElements = Arrays.AsList(nodes);
      }
      else
      {
	tokenElements = new JArrayList();
      }
      return tokenElements;
    }

    /// <summary>
    /// nth is zero-based: with two matching tokens, nth 1 returns the second one, while with only
    /// one token it returns null.
    /// </summary>
    public static XmlElement GetSecurityTokenElement(XmlDocument doc, string ns, string localTagName, int nth)
    {
      XmlElement
	tokenElement = null;
      IJList
	allTokens = GetAllSecurityTokenElements(doc, ns, localTagName);
      if (allTokens.Size() > nth)
      {
	tokenElement = (XmlElement)allTokens.Get(nth);
      }
      return tokenElement;
    }

    /// <summary>
    /// Shorthand for the first matching token, index 0.
    /// </summary>
    public static XmlElement GetSecurityTokenElement(XmlDocument doc, string ns, string localTagName)
    {
      return GetSecurityTokenElement(doc,ns,localTagName, 0);
    }
  }
}
