using System;
using BrileRix.Wsutility.Wsdl;

namespace BrileRix.Wsutility.Wsclient
{
	/// <summary> Instances of this class identify a WSDL destination relative to some
	/// WSDL definitions to the ws client.  This includes the destination port, the binding
	/// extension (higher-level information available depending on the web service type),
	/// and optionally the operation extension and corresponding operation of a binding that
	/// governs this WSDL destination.
	/// </summary>
	public class WSDLDestination
	{
		/// <summary>
		/// The auxiliary configuration starts as null and can be supplied later through
		/// SetAuxConfig.
		/// </summary>
		public WSDLDestination(Port p, OperationExtension opExt)
		{
         M_port      = p;
         M_opExt     = opExt;
         M_auxConfig = null;
      }

      public WSDLDestination(Port p, OperationExtension opExt, EndpointAuxConfig auxConfig)
      {
         M_port      = p;
         M_opExt     = opExt;
         M_auxConfig = auxConfig;
      }

      /// <summary> Retrieves the destination address.</summary>
      public virtual AddressExtension GetAddress()
		{
         // p must not be null: this getter and the two below read through the port without
         // checking it.
         return M_port.GetAddress();
      }

      /// <summary> Retrieves the binding on which this destination depends.</summary>
      public virtual Binding GetBinding()
		{
         return M_port.GetBinding();
      }

      /// <summary> Retrieves the binding extension, containing protocol 
      /// specific information as well.</summary>
      public virtual BindingExtension GetBindingExtension()
		{
         // The port's binding must not be null either, or this call throws.
         return M_port.GetBinding().GetExtension();
      }

      /// <summary> Retrieves the operation port type on which this destination 
      /// depends.
      ///
      /// <p>There exists only one operation for each port on which this 
      /// destination depends.  On
      /// the other hand, the operation extension of an operation of a binding 
      /// depends on an operation port type of a port type of some binding which
      /// many ports may reference.  Consequently, we need to explicitly specifiy
      /// the operation port type on which this destination depends.</p>
		/// </summary>
		public virtual Operation GetOperation()
		{
         // The operation extension is optional. Without it there is no operation, so null is
         // returned instead of throwing.
         if (M_opExt == null) return null;
         
         return M_opExt.GetOperation();
      }

      /// <summary> Retrieves the operation extension, containing protocol 
      /// specific information as well.</summary>
		public virtual OperationExtension GetOperationExtension()
		{
         return M_opExt;
      }

      /// <summary> Retrieves the port on which this destination depends.</summary>
		public virtual Port GetPort()
		{
         return M_port;
      }
		
		/// <summary>Implementation hook through which custom web service clients can be 
		/// plugged in and be passed arbitrary configuration information and 
		/// additional context about a web service binding destination with which a 
		/// port and operation cannot support. e.g., WS-Security security policy. 
		/// 
		/// <p>There are several calls sites within the framework that currently pass 
		/// null values into places where the auxiliary configuration could be made 
		/// available. Any client browser could acquire a custom WSDLDestination
		/// instance and explicitly configure it prior to send and reliably be affecting
		/// the auxiliary configuration describing this endpoint. Most notably, one can 
		/// "set and forget" and be assured that it value will be used when the underlying 
		/// system is used to 'send' a message within the browser system, as well as be 
		/// available to it over JSP action dispatch, when it is instantiated by the 
		/// BrowserRunner and controller servlet.</p>
		/// </summary>
		public virtual System.Object GetAuxConfig()
		{
			// The value is stored as EndpointAuxConfig but returned as Object, so callers must
			// cast it.
			return M_auxConfig;
		}
		
      /// <summary>Sets the auxiliary configuration context object for this destination.
      /// </summary>
      public virtual void SetAuxConfig(EndpointAuxConfig auxConfig)
		{
			// This replaces the value for every later use of this destination, and passing null
			// clears it.
			M_auxConfig = auxConfig;
		}

      // variables
      private Port M_port;
      private OperationExtension M_opExt;
      private EndpointAuxConfig M_auxConfig; // WS-Security addition
   }
}
