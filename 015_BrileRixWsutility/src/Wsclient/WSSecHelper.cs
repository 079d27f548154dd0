/*
 * Finds or creates the WS-Security header of a SOAP 1.1 message. GetWSSecHdr checks that the
 * document root is a SOAP 1.1 Envelope. It then calls EnsureSoapHdr to get or add the Header
 * element, and EnsureWSSecHdr to get or add the Security element inside it. The token lookups go
 * through GetWSSecHdr, so even a read adds these headers to the document when they are absent.
 */
using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Util.Stdio;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using Xml = BrileRix.Xmlaccess.Xml;

namespace BrileRix.Wsutility.Wsclient
{
   /// <summary>
   /// Helper methods for the WSSE module.
   /// </summary>
   public class WSSecHelper
   {
      private WSSecHelper()
      {
      }

      /// <summary>
      /// Accepts either a whole document or any node in it, and resolves both to the owning
      /// document. It throws ArgumentException unless the root is an Envelope in the SOAP 1.1
      /// namespace; a SOAP 1.2 envelope is rejected.
      /// </summary>
      public static XmlElement GetWSSecHdr(XmlNode n)
      {
         bool isSoapMsg = false;
         XmlDocument doc = null;
         if (n is XmlDocument)
         {
            doc = (XmlDocument)n;
         }
         else
         {
            doc = n.OwnerDocument;
         }

         XmlElement soapEnv = doc.DocumentElement;
         if (soapEnv != null)
         {
            if (Xml.DOM.IsNodeNamed(soapEnv, "http://schemas.xmlsoap.org/soap/envelope/", SOAP_ENV_TAG))
            {
               isSoapMsg = true;
            }
         }

         if (!isSoapMsg)
         {
            throw (new System.ArgumentException("Message is not a SOAP message."));
         }

         // The envelope itself is passed on, because EnsureSoapHdr searches the envelope's
         // children for the Header.
         XmlElement soapHdr = soapEnv;
         XmlElement wsseHdr = EnsureSoapHdr(soapHdr);
         XmlElement securityHdr = EnsureWSSecHdr(wsseHdr);
         return securityHdr;
      }

      public static XmlElement EnsureSoapHdr(XmlElement soapEnv)
      {
         XmlElement soapHdr = Xml.DOM.GetChildElement(soapEnv, "http://schemas.xmlsoap.org/soap/envelope/", SOAP_HDR_TAG);
         if (soapHdr == null)
         {
            XmlDocument doc = soapEnv.OwnerDocument;
            // Creates the element with the qualified name "soapenv:Header" and also writes an
            // explicit xmlns:soapenv declaration on it.
            soapHdr = doc.CreateElement(SOAP_HDR_QTAG, "http://schemas.xmlsoap.org/soap/envelope/");

            soapHdr.SetAttribute(NS_SOAP_ENV_ATTR, "http://schemas.xmlsoap.org/soap/envelope/");

            // insert SOAP Header as the first child 
            // element of the SOAP Envelope
            XmlNode n = soapEnv.FirstChild;
            while ((n != null) && (!(n is XmlElement))) n = n.NextSibling;
            soapEnv.InsertBefore(soapHdr, n);
         }
         return soapHdr;
      }

      /// <summary>
      /// Works like EnsureSoapHdr but one level down, under the 2002/04 secext namespace, and
      /// returns an existing Security element unchanged.
      /// </summary>
      public static XmlElement EnsureWSSecHdr(XmlElement soapHdr)
      {
         XmlElement wsseHdr = Xml.DOM.GetChildElement(soapHdr, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_SEC_TAG);
         if (wsseHdr == null)
         {
            XmlDocument doc = soapHdr.OwnerDocument;
            wsseHdr = doc.CreateElement(WS_SEC_QTAG, "http://schemas.xmlsoap.org/ws/2002/04/secext");

            wsseHdr.SetAttribute(NS_WSSE_ATTR, "http://schemas.xmlsoap.org/ws/2002/04/secext");

            // insert WS Security header as the first child 
            // element of the SOAP Header
            XmlNode n = soapHdr.FirstChild;
            while ((n != null) && (!(n is XmlElement))) n = n.NextSibling;
            soapHdr.InsertBefore(wsseHdr, n);
         }
         return wsseHdr;
      }

      /// <summary>
      /// Returns the Security header's direct children that match the namespace and local name, in
      /// document order.
      /// </summary>
      public static IJList GetAllSecurityTokenElements(XmlDocument doc, string ns, string localTagName)
      {
         IJList listToReturn = null;
         XmlElement wsheader = GetWSSecHdr(doc);
         if (wsheader != null)
         {
            XmlNode[] nodes = Xml.DOM.GetChildren(wsheader, ns, localTagName);
            listToReturn = Arrays.AsList(nodes);
         }
         else
         {
            listToReturn = new JArrayList();
         }
         return listToReturn;
      }

      public static XmlElement GetSecurityTokenElement(XmlDocument doc, string ns,
         string localTagName, int nth)
      {
         XmlElement elementToReturn = null;
         IJList allTokens = GetAllSecurityTokenElements(doc, ns, localTagName);
         // Out-of-range indexes give null instead of an exception; with two matching tokens, nth 0
         // returns the first and nth 2 returns null.
         if (allTokens.Size() > nth)
         {
            elementToReturn = (XmlElement) allTokens.Get(nth);
         }
         return elementToReturn;
      }

      public static XmlElement GetSecurityTokenElement(XmlDocument doc, string ns,
         string localTagName)
      {
         return GetSecurityTokenElement(doc, ns, localTagName, 0);
      }

      /// <summary>
      /// Evaluates to "soapenv:Header"; WS_SEC_QTAG below evaluates to "wsse:Security".
      /// </summary>
      public static readonly string SOAP_HDR_QTAG =
         "soapenv" +
         ":" +
         SOAP_HDR_TAG;
      public static readonly string WS_SEC_QTAG =
         "wsse" +
         ":" +
         WS_SEC_TAG;
      /// <summary>
      /// Name of the namespace attr declaring the soap env ns.
      /// </summary>
      public static readonly string NS_SOAP_ENV_ATTR =
         "xmlns" +
         ":" +
         "soapenv";

      /// <summary>
      /// Name of the namespace attr declaring the ws sec ns.
      /// </summary>
      public static readonly string NS_WSSE_ATTR =
         "xmlns" +
         ":" +
         "wsse";

      /// <summary>
      /// Name of the namespace attr declaring the wsu ns.
      /// </summary>
      public static readonly string NS_WSU_ATTR =
         "xmlns" +
         ":" +
         "wsu";

      public const string SOAP_ENV_TAG = "Envelope";
      public const string SOAP_HDR_TAG = "Header";
      public const string WS_SEC_TAG = "Security";
   }
}
