namespace BrileRix.TeeFilter
{
	using System;
	using JXmlNode = System.Xml.XmlNode;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Misc;
	using BrileRix.Framework.Util;
	using BrileRix.Util;
	using BrileRix.Xmlaccess;

	/// <summary>
	/// Parses a SOAP 1.1 envelope and caches its envelope, header, header children, body and first
	/// body child.
	/// </summary>
	public class SOAPHelper
	{
		private static readonly String NL = JSystem.GetProperty("line.separator");
		/// <summary>
		/// Skeleton with empty Header and Body, used by EmptySoapEnvelope; a parse failure of this
		/// fixed text is treated as impossible.
		/// </summary>
		private static readonly String SOAP_ENV_TEXT =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>"+
			NL+"<soap:Envelope "+
			"       xmlns=\"http://www.w3.org/1999/XMLSchema\""+
			NL+"        xmlns:ap=\"http://namespace.brilerix.com/amf\""+
			NL+"        xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\""+
			NL+"        soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">"+
			"<soap:Header />"+
			"<soap:Body />"+
			"</soap:Envelope>";
		/**
		 * The DocumentInstnance from which the document was loaded
		 */
		private BrileRix.Xmlaccess.DocumentInstance DocInst;
		/**
		 * The DOM document which is the SOAP mesage.
		 */
		private System.Xml.XmlDocument Doc;
		/**
		 * The root element of the document
		 */
		private System.Xml.XmlElement EnvElem;
		/**
		 * The &lt;Header&gt; element
		 */
		private System.Xml.XmlElement HdrElem;
		/**
		 * The list of element children of the &lt;Header&gt; element
		 */
		private IJList HdrElems;
		/**
		 * The &lt;Body&gt; element
		 */
		private System.Xml.XmlElement BodyElem;
		/**
		 * The method element
		 */
		private System.Xml.XmlElement OpElem;
		/// <summary> Returns the DocumentInstance
		/// </summary>
		public virtual BrileRix.Xmlaccess.DocumentInstance GetDocInst()
		{
			return DocInst;
		}
		/// <summary> Returns the DOM document.
		/// </summary>
		public virtual System.Xml.XmlDocument GetDoc()
		{
			return Doc;
		}
		/// <summary> Returns the Envelope element 
		/// </summary>
		public virtual System.Xml.XmlElement GetEnvElem()
		{
			return EnvElem;
		}
		/// <summary> Returns the SOAP &lt;Header&gt; element.  If there is no &lt;Header&gt; element,
		/// returns null.
		/// </summary>
		public virtual System.Xml.XmlElement GetHdrElem()
		{
			return HdrElem;
		}
		/// <summary>Returns the List of elements which appear in the header
		/// </summary>
		public virtual IJList GetHdrElems()
		{
			return HdrElems;
		}
		/// <summary> Returns the &lt;Body&gt; of the SOAP message
		/// </summary>
		public virtual System.Xml.XmlElement GetBodyElem()
		{
			return BodyElem;
		}
		/// <summary> Returns the method element of the message
		/// </summary>
		public virtual System.Xml.XmlElement GetOpElem()
		{
			return OpElem;
		}
		/// <summary> Creates a SOAPHelper with an empty SOAP message.
		/// </summary>
		public static SOAPHelper EmptySoapEnvelope()
		{
			SOAPHelper r = null;
			try 
			{
				r = new SOAPHelper(SOAP_ENV_TEXT);
			}
			catch (SOAPHelperException e) 
			{
				throw new RuntimeExceptionWithCause("Impossible, but it happened: ", e);
			}
			return r;
		}
		/// <summary>
		/// Creates a SOAPHelper containing the SOAP message from the input stream.
		/// </summary>
		public SOAPHelper(BrileRix.Framework.IO.JInputStream inStrm)
		{
			try 
			{
				DocInst = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(inStrm,false);
			}
			catch (Exception e) 
			{
				// Every parse failure is wrapped, so callers handle only SOAPHelperException from
				// the constructors.
				throw new SOAPHelperException(this, "Could not create DocumentInstance.", e);
			}
			InitFields();
		}
		/// <summary>
		/// Creates a SOAPHelper containing the SOAP message from the byte array.
		/// </summary>
		public SOAPHelper(System.Byte[] xmlBytes)
		{
			try 
			{
				DocInst = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(xmlBytes,false);
			}
			catch (Exception e) 
			{
				throw new SOAPHelperException(this, "Could not create DocumentInstance.", e);
			}
			InitFields();
		}
		/// <summary>
		/// Creates a SOAPHelper containing the SOAP message in the argument.
		/// </summary>
		public SOAPHelper(String xml)
		{
			try 
			{
				DocInst = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(xml,false);
			}
			catch (Exception e) 
			{
				throw new SOAPHelperException(this, "Could not create DocumentInstance.", e);
			}
			InitFields();
		}
		/// <summary>
		/// Creates a SOAPHelper using the DocumentInstance argument.
		/// </summary>
		public SOAPHelper(BrileRix.Xmlaccess.DocumentInstance di)
		{
			DocInst = di;
			InitFields();
		}
		/// <summary>
		/// Initializes the DOM and important elements, after creation.
		/// </summary>
		private void InitFields()
		{
			// Each stage is checked so that a failure names the missing part: instance, document
			// or root element.
			if (DocInst == null) 
			{
				throw new SOAPHelperException(this, "No DocumentInstance.");
			}
			Doc = DocInst.GetDOM();
			if (Doc == null) 
			{
				throw new SOAPHelperException(this, "No Document.");
			}
			EnvElem = Doc.DocumentElement;
			if (EnvElem == null) 
			{
				throw new SOAPHelperException(this, "No Document Element.");
			}
			// The root must be Envelope in the SOAP 1.1 namespace; a SOAP 1.2 envelope is rejected
			// here.
			if (!BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(EnvElem, "http://schemas.xmlsoap.org/soap/envelope/", "Envelope")) 
			{
				throw new SOAPHelperException(this, "Not a SOAP Envelope.");
			}
			// HdrElems stays null, not empty, when there is no Header element; callers must tell
			// null apart from a Header with no children.
			HdrElems = null;
			HdrElem = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(EnvElem, "http://schemas.xmlsoap.org/soap/envelope/", "Header");
			if (HdrElem != null) 
			{
				HdrElems = new JArrayList();
				JXmlNode n = HdrElem.FirstChild;
				// Only element children are kept, so whitespace, comments and text between header
				// entries are skipped.
				while (n != null) 
				{
					if (n.NodeType == System.Xml.XmlNodeType.Element) 
					{
						HdrElems.Add(n);
					}
					n = n.NextSibling;
				}
			}
			BodyElem = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(EnvElem, "http://schemas.xmlsoap.org/soap/envelope/", "Body");
			// With no Body element OpElem stays null; with an empty Body the first-child lookup
			// decides what is stored.
			if (BodyElem != null) 
			{
				OpElem = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(BodyElem);
			}
		}

		[Serializable]
		public class SOAPHelperException : ExceptionWithCause, JThrowableWithCauseIntf
		{
			public SOAPHelperException(SOAPHelper _AP_this)
			{
				InitBlock(_AP_this);
			}
			private void  InitBlock(SOAPHelper enclosingInstance)
			{
				this._AP_this = enclosingInstance;
			}
			public SOAPHelperException(SOAPHelper _AP_this, String message) : base(message)
			{
				InitBlock(_AP_this);
			}
			public SOAPHelperException(SOAPHelper _AP_this, String message, Exception cause) : base(message, cause)
			{
				InitBlock(_AP_this);
			}
			/// <summary>
			/// With a null cause the message is null, otherwise it is the cause's ToString text.
			/// </summary>
			public SOAPHelperException(SOAPHelper _AP_this, Exception cause) : base(cause == null?null:cause.ToString(), cause)
			{
				InitBlock(_AP_this);
			}
			private SOAPHelper _AP_this;
		}
	}
}
