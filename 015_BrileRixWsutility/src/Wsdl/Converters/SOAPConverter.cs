/*
 * Converts between the child elements of an abstract document's root and a SOAP envelope, for
 * ports whose binding extension is a SOAPBinding. Both directions first find the SOAPPhase by
 * matching the operation's base name and then the phase type and name, and read the body's use to
 * see whether it is encoded. ToConcrete builds a new envelope and copies the elements into its
 * body, inside an operation-named wrapper for RPC style. ToAbstract reverses this: it steps into
 * the RPC wrapper and, when use is encoded and SetEncode(true) was called, first inlines
 * multi-reference values in the received document. The binding is fixed at construction and the
 * encode flag starts false.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsdl.Converters;
using BrileRix.Wsutility.Messaging;

namespace BrileRix.Wsutility.Wsdl.Converters
{
	public class SOAPConverter : Converter
	{
		/// <summary>
		/// Reports SOAPBinding as the binding extension type it handles and creates one converter
		/// for each port it is given.
		/// </summary>
		public class Factory : ConverterFactory
		{
			public Factory()
			{
			}

			public virtual Type GetBindingExtensionClass()
			{
				return typeof(SOAPBinding);
			}

			public virtual Converter Create(WSDLReader reader, Port port)
			{
				return new SOAPConverter(reader, port);
			}
		}

		private SOAPBinding _binding;
		/// <summary>
		/// When true, ToAbstract inlines SOAP-encoded multi-reference values; ToConcrete does not
		/// read it.
		/// </summary>
		private bool _encode;

		public SOAPConverter(WSDLReader reader, Port port) : base(reader, port)
		{
			// _AP_Init clears both fields, so the binding has to be assigned after it.
			_AP_Init();
			// The cast through object compiles for any extension type; a port whose binding
			// extension is not a SOAPBinding throws InvalidCastException here.
			_binding = (SOAPBinding)(object)port.GetBinding().GetExtension();
		}

		public virtual bool IsEncode()
		{
			return _encode;
		}

		public virtual void SetEncode(bool encode)
		{
			_encode = encode;
		}

		/// <summary>
		/// Creates a new document with an Envelope holding a Header and then a Body; with
		/// includeEncoding the envelope goes through SOAP.AddSOAPEncoding before the header and
		/// body are added.
		/// </summary>
		private DocumentInstance BuildSOAPWrapper(bool includeEncoding)
		{
			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			XmlElement envl = SOAP.CreateEnvelope(doc);
			if (includeEncoding)
			{
				SOAP.AddSOAPEncoding(envl);
			}

			XmlElement hdr = SOAP.CreateHeader(envl);
			XmlElement body = SOAP.CreateBody(envl);
			return DocumentInstanceFactory.Create(doc, false);
		}

		/// <summary>
		/// Evaluates the Envelope/Body path from the document element and casts the first node
		/// found to an element; used both on a newly built wrapper and on a received document.
		/// </summary>
		private XmlElement GetSOAPBody(DocumentInstance instance)
		{
			XPathExpression xpath = XPathExpressionFactory.Create("/soapenv:Envelope/soapenv:Body", new BrileRix.Xmlaccess.Xml.Namespace());
			XPathObject body = instance.Evaluate(xpath, instance.GetDOM().DocumentElement);
			return (XmlElement)body.AsNodeSet().NextNode();
		}

		/// <summary>
		/// Linear search of the binding's operations by base name; the first match wins and null
		/// means this binding has no such operation.
		/// </summary>
		private SOAPOperation GetSOAPOperation(Operation operation)
		{
			IJIterator it = _binding.GetOperations().Iterator();
			while (it.HasNext())
			{
				SOAPOperation so = (SOAPOperation)it.Next();
				if (operation.GetBaseName().Equals(so.GetOperation().GetBaseName()))
				{
					return so;
				}
			}

			return null;
		}

		/// <summary>
		/// Fault phases match on type alone, so the first fault listed is returned whatever its
		/// name; input and output phases also need equal names, and object.Equals counts two null
		/// names as equal. A null result is reported by both converters as an unknown phase.
		/// </summary>
		private SOAPPhase GetSOAPPhase(Phase phase)
		{
			SOAPOperation soapop = GetSOAPOperation(phase.GetOperation());
			if (soapop == null)
			{
				return null;
			}

			IJIterator it = soapop.GetPhases().Iterator();
			while (it.HasNext())
			{
				SOAPPhase soaphase = (SOAPPhase)it.Next();
				if (phase.getType() == soaphase.GetPhase().getType())
				{
					if (phase.getType() == Phase.Type.FAULT)
						return soaphase;
					if (object.Equals(phase.GetName(), soaphase.GetPhase().GetName()))
						return soaphase;
				}
			}

			return null;
		}

		/// <summary>
		/// Fault bodies are never wrapped or unwrapped, even in an RPC-style operation.
		/// </summary>
		private bool IsRPC(SOAPPhase phase)
		{
			return phase.GetSOAPOperation().GetStyle() == SOAPBinding.Style.RPC && phase.GetPhase().getType() != Phase.Type.FAULT;
		}

		public override void ToConcrete(Phase phase, DocumentInstance abstractDocument, BrileRix.Wsutility.Messaging.Messages.Message message)
		{
			try
			{
				SOAPPhase soapPhase = GetSOAPPhase(phase);
				if (soapPhase == null)
				{
					throw new ConverterException("Unknown SOAP Phase: " + Support.ToString(phase));
				}

				SOAPBody soapBody = soapPhase.GetSOAPBody();
				if (soapBody == null)
				{
					throw new ConverterException("SOAP Body not found in phase: " + Support.ToString(soapPhase));
				}

				// Encoded use makes the envelope go through AddSOAPEncoding; literal use leaves
				// that step out.
				bool enc = soapBody.GetUse() == SOAPBody.Use.ENCODED;
				DocumentInstance instance = BuildSOAPWrapper(enc);
				XmlElement soapBodyEl = GetSOAPBody(instance);
				// For RPC the parts go inside a wrapper in the body's namespace with prefix tns:
				// an operation Op gives Op for input and OpResponse for output, and soapBodyEl is
				// repointed so the loop below fills the wrapper.
				if (IsRPC(soapPhase))
				{
					string wrapperName = phase.GetOperation().GetBaseName();
					if (phase.getType() == Phase.Type.OUTPUT)
					{
						wrapperName += "Response";
					}

					XmlElement wrapper = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(instance.GetDOM(), soapBody.GetNamespace(), "tns", wrapperName);
					System_Mappings.Xml_Mappings.XmlNode.appendChild(soapBodyEl, wrapper);
					soapBodyEl = wrapper;
				}

				// Only child elements of the abstract root are copied, and each is imported first
				// because a node from another document cannot be appended directly.
				XmlElement root = abstractDocument.GetDOM().DocumentElement;
				IJIterator it = GetChildElements(root).Iterator();
				while (it.HasNext())
				{
					XmlElement child = (XmlElement)it.Next();
					XmlElement imported = (XmlElement)XMLUtils.ImportNode(child, instance.GetDOM());
					System_Mappings.Xml_Mappings.XmlNode.appendChild(soapBodyEl, imported);
				}

				// Nothing is written to the message before this point, so an exception thrown
				// earlier leaves its content as it was.
				message.GetMessageContent().SetDocumentContent(instance);
			}
			catch (XsltException ex)
			{
				// XSLT and message-conversion failures reach callers wrapped in a
				// ConverterException.
				Exception exx = new ConverterException(ex);
				if (exx == ex)
				{
					throw;
				}

				throw exx;
			}
			catch (MessageConversionException ex)
			{
				Exception exx = new ConverterException(ex);
				if (exx == ex)
				{
					throw;
				}

				throw exx;
			}
		}

		public override DocumentInstance ToAbstract(Phase phase, BrileRix.Wsutility.Messaging.Messages.Message concreteMessage)
		{
			try
			{
				SOAPPhase soapPhase = GetSOAPPhase(phase);
				if (soapPhase == null)
				{
					throw new ConverterException("Unknown SOAP Phase: " + Support.ToString(phase));
				}

				SOAPBody soapBody = soapPhase.GetSOAPBody();
				if (soapBody == null)
				{
					throw new ConverterException("SOAP Body not found in phase: " + Support.ToString(soapPhase));
				}

				bool enc = soapBody.GetUse() == SOAPBody.Use.ENCODED;
				// The received document itself is used, so Unencode below changes the message's
				// own content in place.
				DocumentInstance instance = concreteMessage.GetMessageContent().GetDocumentContent();
				XmlElement soapBodyEl = GetSOAPBody(instance);
				// Unencoding needs both encoded use and SetEncode(true); otherwise href and
				// multi-reference elements pass into the abstract document as they are.
				if (enc && IsEncode())
				{
					Unencode(soapBodyEl);
				}

				// For RPC the first child element of the body is taken as the wrapper without
				// checking its name, and its children become the parts.
				if (IsRPC(soapPhase))
				{
					soapBodyEl = (XmlElement)GetChildElements(soapBodyEl).Get(0);
				}

				// The parts are imported as children of the root of the document
				// BuildMessageWrapper makes for this phase.
				DocumentInstance msgdi = BuildMessageWrapper(phase);
				XmlElement root = msgdi.GetDOM().DocumentElement;
				IJIterator it = GetChildElements(soapBodyEl).Iterator();
				while (it.HasNext())
				{
					XmlElement child = (XmlElement)it.Next();
					XmlElement imported = (XmlElement)XMLUtils.ImportNode(child, msgdi.GetDOM());
					System_Mappings.Xml_Mappings.XmlNode.appendChild(root, imported);
				}

				return msgdi;
			}
			catch (XsltException ex)
			{
				Exception exx = new ConverterException(ex);
				if (exx == ex)
				{
					throw;
				}

				throw exx;
			}
			catch (MessageConversionException ex)
			{
				Exception exx = new ConverterException(ex);
				if (exx == ex)
				{
					throw;
				}

				throw exx;
			}
		}

		/// <summary>
		/// Direct children with soapenc:root="0" are indexed by id and lose their id and root
		/// attributes; every other child is a root whose href elements are filled from that index
		/// or from another root with that id. Then the roots inlined into others and all indexed
		/// elements are removed from the body. Example: root &lt;a href="#r1"/&gt; with sibling
		/// &lt;b id="r1" soapenc:root="0"&gt;&lt;x/&gt;&lt;/b&gt; leaves only
		/// &lt;a&gt;&lt;x/&gt;&lt;/a&gt;.
		/// </summary>
		private static void Unencode(XmlElement root)
		{
			IJCollection roots = new JLinkedList();
			IJMap ids = new JHashMap();
			XmlNode node = root.FirstChild;
			while (node != null)
			{
				if (NodeSupport.GetNodeType(node) == (int)XmlNodeType.Element)
				{
					XmlElement el = (XmlElement)node;
					if (IsEncodingRoot(el))
					{
						roots.Add(el);
					}
					else
					{
						ids.Put(el.GetAttribute("id"), el);
						System_Mappings.Xml_Mappings.XmlElement.removeAttribute(el, "id");
						System_Mappings.Xml_Mappings.XmlElement.removeAttributeNS(el, "http://schemas.xmlsoap.org/soap/encoding/", "root");
					}
				}

				node = node.NextSibling;
			}

			IJCollection removes = new JLinkedList();
			IJIterator it = roots.Iterator();
			while (it.HasNext())
			{
				XmlElement el = (XmlElement)it.Next();
				// A root that was already inlined into an earlier root is dropped from the list
				// instead of being expanded.
				if (removes.Contains(el))
				{
					it.Remove();
				}
				else
				{
					removes.AddAll(Unencode(ids, el, roots));
				}
			}

			// Removal waits until every root is expanded, because hrefs are resolved against the
			// index and the root list while the tree is walked.
			it = removes.Iterator();
			while (it.HasNext())
			{
				XmlElement el = (XmlElement)it.Next();
				System_Mappings.Xml_Mappings.XmlNode.removeChild(root, el);
			}

			it = ids.Values().Iterator();
			while (it.HasNext())
			{
				XmlElement el = (XmlElement)it.Next();
				System_Mappings.Xml_Mappings.XmlNode.removeChild(root, el);
			}
		}

		/// <summary>
		/// Only an explicit soapenc:root value of "0" marks an element as not being a root.
		/// </summary>
		private static bool IsEncodingRoot(XmlElement el)
		{
			string rootVal = el.GetAttribute("root", "http://schemas.xmlsoap.org/soap/encoding/");
			if (rootVal != null && rootVal.Equals("0"))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fills el from its referent when it has a non-empty href and no children, strips
		/// xsi:type, then recurses into its child elements, including those just copied in, so
		/// references inside a referent are resolved too. Returns the roots that were inlined, for
		/// removal by the caller.
		/// </summary>
		private static IJCollection Unencode(IJMap ids, XmlElement el, IJCollection roots)
		{
			IJCollection removes = new JLinkedList();
			string href = el.GetAttribute("href");
			if (href != null && href.Length > 0 && !el.HasChildNodes)
			{
				// The leading fragment marker of href is dropped, so "#r1" looks up id r1.
				string refid = System_Mappings.String.substring(href, 1);
				XmlElement referenced = (XmlElement)ids.Get(refid);
				if (referenced != null)
				{
					RebuildNode(el, referenced);
					System_Mappings.Xml_Mappings.XmlElement.removeAttribute(el, "href");
				}
				else
				{
					// A referent that is not in the index is searched for among the other roots,
					// and a matching root is inlined and returned for removal.
					IJIterator it = roots.Iterator();
					while (it.HasNext())
					{
						XmlElement root = (XmlElement)it.Next();
						if (root == el)
						{
							continue;
						}

						if (refid.Equals(root.GetAttribute("id")))
						{
							RebuildNode(el, root);
							System_Mappings.Xml_Mappings.XmlElement.removeAttribute(el, "href");
							removes.Add(root);
							break;
						}
					}
				}
			}

			if (el.GetAttribute("xsi:type") != null)
			{
				System_Mappings.Xml_Mappings.XmlElement.removeAttribute(el, "xsi:type");
			}

			XmlNode childNode = el.FirstChild;
			while (childNode != null)
			{
				if (NodeSupport.GetNodeType(childNode) == (int)XmlNodeType.Element)
				{
					removes.AddAll(Unencode(ids, (XmlElement)childNode, roots));
				}

				childNode = childNode.NextSibling;
			}

			return removes;
		}

		/// <summary>
		/// Copies the referent's attributes except those ShouldSkip rejects and appends deep clones
		/// of its child nodes, so the referent stays intact and can fill several hrefs.
		/// </summary>
		private static void RebuildNode(XmlElement shell, XmlElement reference)
		{
			XmlNamedNodeMap attrs = reference.Attributes;
			for (int a = 0; a < attrs.Count; a++)
			{
				XmlAttribute attr = (XmlAttribute)attrs.Item(a);
				if (ShouldSkip(attr))
				{
					continue;
				}

				ElementSupport.SetAttributeNS(shell, NodeSupport.GetNamespaceURI(attr), attr.Name, attr.Value);
			}

			XmlNode node = reference.FirstChild;
			while (node != null)
			{
				System_Mappings.Xml_Mappings.XmlNode.appendChild(shell, node.CloneNode(true));
				node = node.NextSibling;
			}
		}

		/// <summary>
		/// Any attribute with local name id, in any namespace, and soapenc:arrayType are left out;
		/// all other attributes are copied.
		/// </summary>
		private static bool ShouldSkip(XmlAttribute attr)
		{
			string nsref = NodeSupport.GetNamespaceURI(attr);
			string localname = attr.LocalName;
			if ("id".Equals(localname))
			{
				// remove id attribute
				return true;
			}
			else if ("http://schemas.xmlsoap.org/soap/encoding/".Equals(nsref) && "arrayType".Equals(localname))
			{
				// remove encoding attributes
				return true;
			}

			return false;
		}

		/// <summary>
		/// Runs first in the constructor, so encoding stays off until SetEncode(true) is called.
		/// </summary>
		private void _AP_Init()
		{
			_binding = null;
			_encode = false;
		}
	}
}
