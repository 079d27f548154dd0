/*
 * Registers the SOAP WSDL support: the binding and address factories, the SOAP converter, the HTTP
 * binding filter, and the HTTP and SMTP transport URIs. The module loads either on demand through
 * EnsureLoaded or when the module manager calls Initialize with its backplane.
 */
using System;
using BrileRix.Modman;
using BrileRix.Wsutility.Wsdl.Converters;

namespace BrileRix.Wsutility.Wsdl {
  public class SOAPModule : ModmanModule {
    private static SOAPModule ModuleInstance;

    /// <summary>
    /// Creates and initializes a single instance on the first call; later calls do nothing while
    /// the instance is set.
    /// </summary>
    public static void EnsureLoaded() {
      if (ModuleInstance == null) {
        ModuleInstance = new SOAPModule();
        ModuleInstance.Initialize();
      }
    }
    
    public virtual void Initialize() {
      BindingExtension.Register(new SOAPBinding.Factory());
      AddressExtension.Register(new SOAPAddress.Factory());
      Converter.Register(new SOAPConverter.Factory());
      
      BindingFilters.AddSupportedFilter(SOAPBinding.HTTP_FILTER);
      SOAPTransportProtocol.Register(new SOAPTransportProtocol("HTTP", "http://schemas.xmlsoap.org/soap/http" ));
      SOAPTransportProtocol.Register(new SOAPTransportProtocol("SMTP", "http://schemas.xmlsoap.org/soap/smtp" ));
    }
    
    public virtual void Initialize(ModmanBackplane modmanBackplane) {
      ModuleInstance = this;
      Initialize();
    }
    
    public virtual void InitializationComplete(ModmanBackplane modmanBackplane) {  
    }
    
    public virtual void Destroy(ModmanBackplane bp) { 
    }
  }
}
