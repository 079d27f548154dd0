using System;
using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Protocol;
using BrileRix.Wsutility.Wsdl;
using Wsdl = BrileRix.Wsutility.Wsdl;
using Object = System.Object;

namespace BrileRix.Wsutility.Wsclient.Http
{

	/// <summary>
	/// <tt>BasicEndpoint</tt> is the an implementation of the
	/// <tt>WSEndpoint</tt> interface to handle HTTP roles.
	/// </summary>
	/// <seealso cref= WSEndpoint
	/// </seealso>
	public abstract class BasicHTTPEndpoint : AbstractEndpoint
	{
		/// <summary>
		/// Defaults to POST; only an HTTP binding replaces it, from the binding default or the
		/// operation.
		/// </summary>
		private System.String M_verb;

		/// <summary>
		/// The destination matched by an HTTP binding, whose converter builds the request; null
		/// for SOAP.
		/// </summary>
		private WSDLDestination M_httpDest;
		
		/// <summary>
		/// Creates an endpoint from a URI.
		/// 
		/// @since Wsutility 2.2
		/// </summary>
		public BasicHTTPEndpoint(JUri uri, System.String soapAction) : base(uri, soapAction)
		{
			_AP_Init();
		}

		/// <summary>
		/// Creates an endpoint from a <tt>WSDLDestination</tt>. The binding can
		/// be either SOAP or HTTP.
		/// </summary>
		public BasicHTTPEndpoint(WSDLDestination dest)
		{
			_AP_Init();
			// _AP_Init must run first so M_verb has its POST default before any binding is
			// checked.
			Set(dest);
		}
		
		/// <summary>
		/// Gets the HTTP request method (verb). In the case of RPC, the verb can
		/// change depending on the WSDL configuration.
		/// </summary>
		/// <returns> the HTTP verb. </returns>
		public virtual System.String GetVerb()
		{
			return M_verb;
		}

		public virtual WSDLDestination GetHTTPDestination()
		{
			return M_httpDest;
		}
		
		/// <summary>
		/// Helper method to set location URI and verb from an
		/// <tt>HTTPAddress</tt>, if applicable.
		/// </summary>
		/// <param name="dest">    the WSDL destination </param>
		/// <returns> <code>true</code> if the destination was matched by
		///         the HTTP extension elements </returns>
		protected internal virtual bool MatchesHttpBinding(WSDLDestination dest)
		{
			BindingExtension binding = dest.GetBindingExtension();
			OperationExtension operation = dest.GetOperationExtension();

			if (binding is HTTPBinding)
			{
				System.String location;
				System.String httpLocation;

				location = ((HTTPAddress)dest.GetAddress()).GetLocation();
				if (location == null)
				{
					throw new TransportException(4, 268435456, "Missing address location in HTTP address for WSDL port " + Support.ToString(dest.GetPort().GetName()));
				}

				// get default verb if operation does not have an override
				M_verb = ((HTTPBinding)binding).GetVerbDefault();

				if (operation != null)
				{
					// The operation's verb replaces the binding default when it declares one.
					if (((HTTPOperation)operation).GetVerb() != null)
						M_verb = ((HTTPOperation)operation).GetVerb();
					httpLocation = ((HTTPOperation)operation).GetLocation();
					if (httpLocation != null)
					{
						location = Support.ToString(location) + Support.ToString(httpLocation);
					}
				}
				// HTTP bindings carry no SOAPAction, so it is cleared.
				Set(location, null);
				M_httpDest = dest;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Helper method to set location URI and SOAPAction from a
		/// <tt>WSDLDestination</tt>, if applicable.
		/// </summary>
		/// <param name="dest">  the destination </param>
		/// <exception cref="TransportException">   if location could not be determined </exception>
		protected internal virtual void Set(WSDLDestination dest)
		{
			// SOAP is tried first; the HTTP check runs only when the binding is not SOAP.
			if (!(MatchesSoapBinding(dest) || MatchesHttpBinding(dest)))
			{
				Binding binding = dest.GetBinding();
				throw new TransportException(4, 268435456, "Unknown binding type " + Support.ToString(binding.GetBindingName()));
			}

			// Runs last because Set resets the operation type to request-response.
			SetOpType(dest);
		}
		
		private void _AP_Init()
		{
			M_verb = "POST";
		}
	}
}
