using System;
using System.Xml;

using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Xml
{
	#region Class Namespace

	/// <summary>
	/// This class provides prefixes and namespaces.
	/// </summary>
	public class Namespace : NamespaceMap
	{
		#region Constants

		/// <summary>ap namespaces</summary>
		public const System.String BRILERIX_ROOT = "http://namespace.brilerix.com";

		/// <summary>prefix for ap namespaces</summary>
		public const System.String AP_PREFIX = "ap";
		/// <summary>ap namespace</summary>
		public const System.String AP = "http://namespace.brilerix.com/amf";
		/// <summary>ap namespace version 1</summary>
		public const System.String AP_V1 = "http://namespace.brilerix.com/amf/1/0";


		/// <summary>Prefix for SOAP namespaces.</summary>
		public const System.String SOAP_PREFIX = "soap";
		/// <summary>SOAP namespace.</summary>
		public const System.String SOAP = "http://schemas.xmlsoap.org/wsdl/soap/";

		/// <summary>soap 1.1 envelope prefix</summary>
		public const System.String SOAP_11_ENV_PREFIX = "soapenv";
		/// <summary>soap 1.1 envelope</summary>
		public const System.String SOAP_11_ENV = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>soap 1.1 encoding prefix</summary>
		public const System.String SOAP_11_ENC_PREFIX = "soapenc";
		/// <summary>soap 1.1 encoding</summary>
		public const System.String SOAP_11_ENC = "http://schemas.xmlsoap.org/soap/encoding/";

		/// <summary>soap 1.2 envelope prefix</summary>
		public const System.String SOAP_12_ENV_PREFIX = "soap12env";
		/// <summary>soap 1.2 envelope</summary>
		public const System.String SOAP_12_ENV = "http://www.w3.org/2003/05/soap-envelope";

		/// <summary>soap 1.2 encoding prefix</summary>
		public const System.String SOAP_12_ENC_PREFIX = "soap12enc";
		/// <summary>soap 1.2 encoding</summary>
		public const System.String SOAP_12_ENC = "http://www.w3.org/2003/05/soap-encoding";

		/// <summary>soap 1.2 rpc prefix</summary>
		public const System.String SOAP_12_RPC_PREFIX = "soap12rpc";
		/// <summary>soap 1.2 rpc</summary>
		public const System.String SOAP_12_RPC = "http://www.w3.org/2003/05/soap-rpc";


		/// <summary>SOAP envelope prefix. Equivalent to SOAP_11_ENV_PREFIX.</summary>
		public const System.String SOAP_ENV_PREFIX = "soapenv";
		/// <summary>SOAP envelope. Equivalent to SOAP_11_ENV.</summary>
		public const System.String SOAP_ENV = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>SOAP encoding prefix. Equivalent to SOAP_11_ENC_PREFIX.</summary>
		public const System.String SOAP_ENC_PREFIX = "soapenc";
		/// <summary>SOAP encoding. Equivalent to SOAP_11_ENC.</summary>
		public const System.String SOAP_ENC = "http://schemas.xmlsoap.org/soap/encoding/";


		/// <summary>Prefix for WSDL namespaces.</summary>
		public const System.String WSDL_PREFIX = "wsdl";
		/// <summary>WSDL namespace.</summary>
		public const System.String WSDL = "http://schemas.xmlsoap.org/wsdl/";

		/// <summary>Prefix for XML namespaces.</summary>
		public const System.String XML_PREFIX = "xml";
		/// <summary>XML namespace.</summary>
		public const System.String XML = "http://www.w3.org/XML/1998/namespace";

		/// <summary>Prefix for XML Namespace namespaces.</summary>
		public const System.String XMLNS_PREFIX = "xmlns";
		/// <summary>XML Namespace namespace.</summary>
		public const System.String XMLNS = "http://www.w3.org/2000/xmlns/";


		/// <summary>Prefix for XML Schema namespaces.</summary>
		public const System.String XSD_PREFIX = "xsd";
		/// <summary>XML Schema namespace.</summary>
		public const System.String XSD = "http://www.w3.org/2001/XMLSchema";

		/// <summary>Prefix for XML Schema Instance namespaces.</summary>
		public const System.String XSI_PREFIX = "xsi";
		/// <summary>XML Schema Instance namespace.</summary>
		public const System.String XSI = "http://www.w3.org/2001/XMLSchema-instance";




		/// <summary>Prefix for XML Schema 1999 namespaces.</summary>
		public const System.String XSD99_PREFIX = "xsd99";
		/// <summary>XML Schema namespace.</summary>
		public const System.String XSD99 = "http://www.w3.org/1999/XMLSchema";

		/// <summary>Prefix for XML Schema Instance 1999 namespaces.</summary>
		public const System.String XSI99_PREFIX = "xsi99";
		/// <summary>XML Schema Instance namespace.</summary>
		public const System.String XSI99 = "http://www.w3.org/1999/XMLSchema-instance";

		/// <summary>Prefix for XSLT namespaces.</summary>
		public const System.String XSLT_PREFIX = "xslt";
		/// <summary>XSLT namespace.</summary>
		public const System.String XSLT = "http://www.w3.org/1999/XSL/Transform";

		/// <summary>Prefix for XML Digital Signature namespaces.</summary>
		public const System.String DS_PREFIX = "ds";
		/// <summary>XML Digital Signature namespace.</summary>
		public const System.String DS = "http://www.w3.org/2000/09/xmldsig#";

		/// <summary>Prefix for XML Encryption namespaces.</summary>
		public const System.String XENC_PREFIX = "xenc";
		/// <summary>XML Encryption namespace.</summary>
		public const System.String XENC = "http://www.w3.org/2001/04/xmlenc#";

		/// <summary>Prefix for WS-Security namespaces.</summary>
		public const System.String WSSE_PREFIX = "wsse";
		/// <summary>WS-Security namespace.</summary>
		public const System.String WSSE = "http://schemas.xmlsoap.org/ws/2002/04/secext";

		/// <summary>Prefix for WS-Security utility namespaces.</summary>
		public const System.String WSU_PREFIX = "wsu";
		/// <summary>WS-Security utility namespace.</summary>
		public const System.String WSU = "http://schemas.xmlsoap.org/ws/2002/04/utility";
		
		#endregion


		/// <summary>User-added mappings</summary>
		private JHashMap NsMap = new JHashMap();



		#region Constructors

		/// <summary>
		/// Registers the four built-in mappings on every new instance; prefixes declared here are
		/// known before any user call to AddNamespace.
		/// </summary>
		public Namespace()
		{
			// AP is the unversioned namespace; AP_V1 is not registered by default, so callers that
			// need it must add it themselves.
			AddNamespace(AP_PREFIX, AP);
			AddNamespace(SOAP_PREFIX, SOAP);
			// SOAP_ENV_PREFIX and SOAP_ENV are the same strings as the SOAP 1.1 envelope
			// constants, so this also covers the SOAP 1.1 envelope pair.
			AddNamespace(SOAP_ENV_PREFIX, SOAP_ENV);
			AddNamespace(XSLT_PREFIX,XSLT);
		}

		#endregion


		#region Methods

		/// <summary>
		/// Add a prefix/namespace pair to the list of namespaces this instance
		/// knows about.
		/// </summary>
		/// <param name="prefix">Prefix of the namespace.</param>
		/// <param name="ns">Namespace to add.</param>
		public virtual void AddNamespace(System.String prefix, System.String ns)
		{
			// Storage and the handling of a repeated prefix are left to the base NamespaceMap; the
			// NsMap field is not touched here.
			base.Add(prefix, ns);
		}

		/// <summary>
		/// Construct a fully-qualified name given a particular namespace
		/// and local name prefix pair.
		/// </summary>
		/// <param name="namespace">Namespace to construct the qname.</param>
		/// <param name="name">Local name prefix of the qname.</param>
		/// <returns>A fully qualified name constructed from the namespace and name.</returns>
		public static System.String GetQname(System.String @namespace, System.String name)
		{
			// Pure delegation to DOM; the string format of the result is whatever DOM.GetQname
			// produces.
			return DOM.GetQname(@namespace, name);
		}

		/// <summary>
		/// Returns the local part of a prefix-qualified name.  For example,
		/// if name is <code>wsdl:Definitions</code>, the local part
		/// is <code>Definitions</code>.
		/// </summary>
		/// <param name="name">name for which to get the local part</param>
		/// <returns>The local part</returns>
		public static System.String GetLocalPart(System.String name)
		{
			// A colon at index 0 is not treated as a prefix separator, so ":x" is returned whole;
			// for "wsdl:Definitions" the colon is at 4 and "Definitions" is returned. A null name
			// throws NullReferenceException.
			int colon = name.IndexOf(':');
			if (colon > 0) 
			{
				return name.Substring(colon+1);
			}
			return name;
		}

		/// <summary>
		/// Determines if a node has a given namespace and node name. Can be used to check if the node is
		/// a particular type of node in an XML document.
		/// </summary>
		/// <param name="node">The node to examine.</param>
		/// <param name="namespace">The namespace that should be matched.</param>
		/// <param name="name">The node name that should be matched.</param>
		/// <returns>true if the node is of the specified type, false otherwise.</returns>
		public static bool IsNodeNamed(XmlNode node, System.String @namespace, System.String name)
		{
			// Matching rules, including how a null namespace is compared, come from
			// DOM.IsNodeNamed.
			return DOM.IsNodeNamed(node, @namespace, name);
		}

		#endregion
	}
	#endregion
}
