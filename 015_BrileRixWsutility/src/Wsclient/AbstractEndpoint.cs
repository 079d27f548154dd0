using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;
using BrileRix.Protocol;
using BrileRix.Wsutility.Wsdl;
using Wsdl = BrileRix.Wsutility.Wsdl;
using Object = System.Object;

namespace BrileRix.Wsutility.Wsclient
{
	/// <summary>
	/// <tt>AbstractEndpoint</tt> is an abstract implementation of the 
	/// <tt>WSEndpoint</tt> interface.
	/// </summary>
	/// 
	/// 
	/// <seealso cref="AbstractSender">
	/// <seealso cref="AbstractListener">
	public abstract class AbstractEndpoint : WSEndpoint
  {

		/// <summary>
		/// The operation type is unknown
		/// </summary>
		public const int OPTYPE_UNKNOWN = 0;

		/// <summary>
		/// The operation has zero or one input and zero or one output messages
		/// </summary>
		/// <seealso cref="Type#REQUEST_RESPONSE">
		public const int OPTYPE_REQUEST_RESPONSE = 1;

		/// <summary>
		/// The operation has just one input message and no associated output
		/// messages
		/// </summary>
		/// <seealso cref="Type#ONE_WAY">
		public const int OPTYPE_ONE_WAY = 2;

		/// <summary>
		/// the operation type
		/// </summary>
		protected internal int M_opType;

		/// <summary>
		/// the location URI
		/// </summary>
		protected internal JUri M_locationURI;

		/// <summary>
		/// the location URI as a string
		/// </summary>
		protected internal System.String M_location;

		/// <summary>
		/// the SOAPAction header
		/// </summary>
		protected internal System.String M_soapAction;

		/// <summary>
		/// Indexed by the OPTYPE_ constants, so those values must stay 0, 1 and 2.
		/// </summary>
		private static readonly System.String[] OP_TYPE_NAMES;

		/// <summary>
		/// Creates a sender for this endpoint.
		/// </summary>
		/// <param name="session">  the session </param>
		/// <returns> the sender </returns>
		public abstract WSSender CreateSender(WSSession session);

		/// <summary>
		/// Creates a listener for this endpoint.
		/// </summary>
		/// <param name="processor">  the request processor </param>
		/// <returns> the listener </returns>
		public abstract WSListener CreateListener(WSRequestProcessor processor);

		/// <summary>
		/// Create an <tt>AbstractEndpoint</tt> with no specified location.  Be sure
		/// to call <code>setLocationURI</code> before invoking
		/// <code>getLocationURI</code> or using this endpoint to send a message.
		/// </summary>
		public AbstractEndpoint()
		{
		}

		/// <summary>
		/// Create an <tt>AbstractEndpoint</tt> with the location specified as a
		/// <code>String</code>.
		/// </summary>
		/// <param name="location">  the location URI
		/// @since Wsutility 2.2 
		/// </param>
		/// <exception cref="TransportException">       if the location is invalid </exception>
		public AbstractEndpoint(System.String location, System.String soapAction)
		{
			// A malformed location surfaces here as a TransportException from the string overload
			// of Set.
			Set(location, soapAction);
		}

		/// <summary>
		/// Create an <tt>AbstractEndpoint</tt> with the location specified as a
		/// <code>JUri</code>.
		/// </summary>
		/// <param name="locationURI">  the location URI
		/// @since Wsutility 2.2 </param>
		public AbstractEndpoint(JUri locationURI, System.String soapAction)
		{
			Set(locationURI, soapAction);
		}

		/// <summary>
		/// Returns the defined operation type of this listener.
		/// </summary>
		/// <returns> either <tt>OPTYPE_UNKNOWN</tt>, <tt>OPTYPE_REQUEST_RESPONSE</tt>,
		///         or <tt>OPTYPE_ONE_WAY</tt> </returns>
		/// <seealso cref= #OPTYPE_UNKNOWN
		/// @since Wsutility 2.7 </seealso>
		public virtual int GetOpType()
		{
			return M_opType;
		}

		/// <summary>
		/// Returns the target location URI of this endpoint as a <code>String</code>.
		/// </summary>
		/// <returns> the target location URI </returns>
		public virtual System.String GetLocation()
		{
			return M_location;
		}

		/// <summary>
		/// Returns the target location URI of this endpoint as a <code>JUri</code>.
		/// </summary>
		/// <returns> the target location URI
		/// @since Wsutility 2.2 </returns>
		public virtual JUri GetLocationURI()
		{
			return M_locationURI;
		}

		/// <summary>
		/// Returns the SOAPAction of this endpoint.
		/// </summary>
		/// <returns> the SOAPAction </returns>
		public virtual System.String GetSOAPAction()
		{
			return M_soapAction;
		}

		/// <summary>
		/// Set the location URI and SOAPAction of this endpoint.
		/// </summary>
		/// <param name="locationURI">  the new location URI
		/// @since Wsutility 2.2 </param>
		public virtual void SetLocation(JUri locationURI, System.String soapAction)
		{
			Set(locationURI, soapAction);
		}

		/// <summary>
		/// Helper method which sets the location URI and SOAPAction of this
		/// endpoint and performs a bit of error checking.
		/// </summary>
		/// <param name="locationURI">  the new location URI </param>
		protected internal virtual void Set(JUri locationURI, System.String soapAction)
		{
			// The URI is dereferenced without a null check, so a null locationURI throws before
			// any field changes.
			M_locationURI = locationURI;
			M_location = locationURI.ToString();
			M_soapAction = soapAction;
			// Every Set resets the operation type to request-response; callers that know better
			// must call SetOpType afterwards.
			M_opType = OPTYPE_REQUEST_RESPONSE;
		}

		/// <summary>
		/// Helper method which sets the location URI and SOAPAction of this endpoint
		/// and performs a bit of error checking.
		/// </summary>
		/// <param name="location">  the new location URI </param>
		/// <exception cref="TransportException">  if the specified location is invalid </exception>
		protected internal virtual void Set(System.String location, System.String soapAction)
		{
			try
			{
				// A UriFormatException from encoding is rewrapped as a TransportException with the
				// offending location in the text.
				Set(BrileRix.Util.UriBuilderSupport.EncodeJUri(location), soapAction);
			}
			catch (System.UriFormatException exc)
			{
				MessageException wrapper = new TransportException(4, 268435456, "Invalid location URI '" + Support.ToString(location) + "': " + Support.ToString(exc.Message));
				// The wrapper is freshly built, so this comparison never holds and the wrapper is
				// always thrown.
				if ((object) exc == wrapper)
				{
					throw;
				}
				throw wrapper;
			}
		}

		/// <summary>
		/// Helper method to set the location URI and SOAPAction from a
		/// <tt>SOAPAddress</tt>, if applicable.
		/// </summary>
		/// <param name="dest">    the WSDL destination </param>
		/// <returns> <code>true</code> if the destination was matched by
		///         the SOAP extension elements </returns>
		protected internal virtual bool MatchesSoapBinding(WSDLDestination dest)
		{
			BindingExtension binding = dest.GetBindingExtension();
			OperationExtension operation = dest.GetOperationExtension();

			if (binding is SOAPBinding)
			{
				System.String location;
				System.String soapAction;

				// Assumes a SOAP binding always comes with a SOAPAddress; any other address type
				// makes this cast throw.
				location = ((SOAPAddress)dest.GetAddress()).GetLocation();
				if (location == null)
				{
					throw new TransportException(4, 268435456, "Missing address location in SOAP address for WSDL port " + Support.ToString(dest.GetPort().GetName()));
				}
				// Without an operation extension the location is still applied, with no
				// SOAPAction, and the binding counts as matched.
				soapAction = null;
				if (operation != null)
				{
					soapAction = ((SOAPOperation)operation).GetSOAPAction();
				}
				Set(location, soapAction);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Helper method to set the operation type from a destination.
		/// Can be overridden by subclasses to handle bindings besides SOAP.
		/// </summary>
		public virtual void SetOpType(WSDLDestination dest)
		{
			Operation operation = dest.GetOperation();
			// A null operation yields OPTYPE_UNKNOWN rather than an exception.
			M_opType = MatchWsdlOpType(operation);
		}

		/// <summary>
		/// Matches the WSDL operation-type to an internal type.
		/// Null operations, the operation is set to "unknown".
		/// Request-Response operations are type REQUEST_RESPONSE. One-way operations 
		/// are translated to ONE_WAY.
		/// </summary>
		/// <param name="op">   The WSDL operation that has been set. </param>
		/// <returns> the operation constant for the op </returns>
		public static int MatchWsdlOpType(Operation op)
		{
			int retVal = OPTYPE_UNKNOWN;
			Operation.Type type;

			if (op != null)
			{
				// Any WSDL type other than one-way or request-response, such as notification, maps
				// to OPTYPE_UNKNOWN.
				type = op.getType();
				if (Operation.Type.ONE_WAY == type)
				{
					retVal = OPTYPE_ONE_WAY;
				}
				else if (Operation.Type.REQUEST_RESPONSE == type)
				{
					retVal = OPTYPE_REQUEST_RESPONSE;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Gets a string representation for the operation type.
		/// </summary>
		/// <param name="opType">  the type from
		///                  <seealso cref="WSDLDestination#getOpType"> </param>
		/// <returns> a string representation </returns>
		public static System.String GetOpTypeName(int opType)
		{
			// No range check: a value outside 0 to 2 throws IndexOutOfRangeException.
			return OP_TYPE_NAMES[opType];
		}

		static AbstractEndpoint()
		{
			{
				// Size 3 matches the number of OPTYPE_ constants; adding a type means enlarging
				// this array.
				OP_TYPE_NAMES = new System.String[3];
				OP_TYPE_NAMES[OPTYPE_UNKNOWN] = "(unknown)";
				OP_TYPE_NAMES[OPTYPE_REQUEST_RESPONSE] = Operation.Type.REQUEST_RESPONSE.GetName();
				OP_TYPE_NAMES[OPTYPE_ONE_WAY] = Operation.Type.ONE_WAY.GetName();
			}
		}
  }
}
