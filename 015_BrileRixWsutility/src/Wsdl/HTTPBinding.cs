/*
 * Models a WSDL HTTP binding extension: the factory builds one from a binding element, the
 * constructor checks that element and settles the default verb, and the operation hooks create
 * HTTPOperation objects. FILTER is one shared filter that accepts only bindings whose extension is
 * an HTTPBinding.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Wsutility.Wsdl
{
	public class HTTPBinding : BindingExtension
	{
		public class Filter : BindingFilter
		{
			public virtual bool Matches(Binding b)
			{
				return b.GetExtension() is HTTPBinding;
			}
		}

		public static readonly BindingFilter FILTER = new HTTPBinding.Filter();

		private string VerbDefault; // GET or POST

		internal class Factory : BindingExtensionFactory, ExtensionFactory
		{
			public virtual string GetExtensionNamespaceURI()
			{
				return "http://schemas.xmlsoap.org/wsdl/http/";
			}

			public virtual string GetExtensionLocalName()
			{
				return "binding";
			}

			public virtual BindingExtension Create(WSDLReader reader, Binding owningBinding, XmlElement bindingElement)
			{
				return new HTTPBinding(reader, owningBinding, bindingElement);
			}
			internal Factory()
			{
			}
		}

		internal HTTPBinding(WSDLReader reader, Binding owningBinding, XmlElement bindingElement)
		{
			string ns = NodeSupport.GetNamespaceURI(bindingElement);
			// A wrong namespace or local name is reported as not-http-binding, but reading goes on
			// with the same element.
			if ((ns == null || (!ns.Equals("http://schemas.xmlsoap.org/wsdl/http/") || !bindingElement.LocalName.Equals("binding"))))
			{
				reader.ReportErrorWithID(ErrorList.ERROR, bindingElement, null, "not-http-binding", ns, bindingElement.Name, owningBinding.GetName());
			}

			VerbDefault = XMLUtil.GetTextAttr(bindingElement, "verbDefault");
			string verb = XMLUtil.GetTextAttr(bindingElement, "verb");
			// If both verbDefault and verb are present, that is reported and verbDefault is kept.
			// With only verb="POST" the default becomes POST, and with neither attribute it stays
			// null.
			if (VerbDefault != null && verb != null)
			{
				reader.ReportErrorWithID(ErrorList.ERROR, bindingElement, null, "multiple-verb-attributes", owningBinding.GetName());
			}
			else if (VerbDefault == null)
			{
				VerbDefault = verb;
			}

			// Initialize is called last, once VerbDefault holds its final value.
			Initialize(reader, owningBinding, bindingElement);
		}

		/// <summary>
		/// One overload builds the operation extension from its WSDL element, the other from an
		/// existing Operation.
		/// </summary>
		protected internal override OperationExtension NewOpExt(WSDLReader reader, XmlElement elm)
		{
			return new HTTPOperation(reader, this, elm);
		}

		protected internal override OperationExtension NewOpExt(WSDLReader reader, Operation op)
		{
			return new HTTPOperation(reader, this, op);
		}

		public override string GetBindingName()
		{
			return "HTTP GET/POST";
		}

		public override string GetBindingNS()
		{
			return "http://schemas.xmlsoap.org/wsdl/http/";
		}

		public override string GetTransportProtocolName()
		{
			return "HTTP";
		}

		public virtual string GetVerbDefault()
		{
			return VerbDefault;
		}
	}
}
