/*
 * Pairs a WSDL port with an optional operation extension and optional binding details, and reads
 * the binding, binding extension, address and operation through that port. The constructors and
 * setters check that the port is non-null and that any operation extension uses the same binding
 * as the port. The binding details are stored as given, with no check.
 */
using System;
using System.Text;

using BrileRix.Framework;
using BrileRix.Wsutility.Wsdl;

namespace BrileRix.Wsutility.Messaging.Transports
{
	public class WsdlEndpoint : Endpoint
	{
		private const string CLASS = "WsdlEndpoint";
		
		protected internal Port M_port;
		protected internal OperationExtension M_opExt;
		protected internal BindingDetails M_details;
		
		public WsdlEndpoint (Port port) : this (port, null, null) {}
		public WsdlEndpoint (Port port, OperationExtension opExt) : this (port, opExt, null) {}
		/// <summary>
		/// CheckPort has to run before CheckOp, because CheckOp calls GetBinding on the port and
		/// would otherwise fail on a null port with a less specific error.
		/// </summary>
		public WsdlEndpoint (Port port, OperationExtension opExt, BindingDetails details)
		{
			CheckPort (port);
			CheckOp (port, opExt);

			M_port = port;
			M_opExt = opExt;
			M_details = details;
		}
		
		public virtual Port GetPort ()
		{
			return M_port;
		}
		
		public virtual void SetPort (Port port)
		{
			CheckPort (port);
			M_port = port;
		}
		
		public virtual OperationExtension GetOperationExtension ()
		{
			return M_opExt;	
		}
		
		public virtual void SetOperationExtension (OperationExtension opExt)
		{
			// The new extension is checked against the port already held, so when both change, the
			// port should be set first.
			CheckOp (M_port, opExt);
			M_opExt = opExt;
		}
		
		public virtual Binding GetBinding ()
		{
			return M_port.GetBinding ();
		}
		
		public virtual BindingExtension GetBindingExtension ()
		{
			return M_port.GetBinding ().GetExtension ();
		}
		
		public virtual AddressExtension GetAddressExtension ()
		{
			return M_port.GetAddress ();
		}
		
		public virtual Operation GetOperation ()
		{
			// With no operation extension the endpoint has no operation, so null is returned
			// instead of an exception.
			if (M_opExt == null) {
				return null;
			}
			return M_opExt.GetOperation ();
		}
		
		public virtual BindingDetails GetBindingDetails ()
		{
			return M_details;
		}
		
		public virtual void SetBindingDetails (BindingDetails details)
		{
			M_details = details;
		}
		
		/// <summary>
		/// Binding details are not written out; only the port and, when present, the operation
		/// extension appear.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder buffer = new StringBuilder ();
			buffer.Append (CLASS);
			buffer.Append (": port=");
			buffer.Append (M_port.ToString ());
			
			if (M_opExt != null) {
				buffer.Append (", opExt=");
				buffer.Append (M_opExt.ToString ());     
			}
			
			return buffer.ToString ();
		}
		
		private static void CheckPort (Port port)
		{
			if (port == null) {
				throw new NullReferenceException ("port is null");       
			}
		}
		
		private static void CheckOp (Port port, OperationExtension opExt)
		{
			// A null extension is allowed. A non-null extension is rejected when its binding and
			// the port's binding differ under the != operator.
			if (opExt != null && port.GetBinding () != opExt.GetBinding ()) {
				throw new ArgumentException ("Operation Extension " + Support.ToString (opExt) + 
				                             " doesn't belong to the binding that port " + 
				                             Support.ToString (port) + " uses");
			}
		}    
	}
}
