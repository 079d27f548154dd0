namespace BrileRix.Wsutility.Wsdl {
  using System;
  using BrileRix.Framework.Util;
  using BrileRix.Framework.Net;
  using BrileRix.Logging;
  using BrileRix.Util.Text;

  public class WSDLUtils
  {
    private static readonly String CLASS_NAME = "com.brilerix.util.wsdl" + ".WSDLUtils";
    private static Logger Logger;
    private static TextManager Errors;

    /// <summary>
    /// Finds the BrileRix management service endpoint in the given WSDL document.
    /// Throws WSDLReadingException when the URL is malformed, the document cannot be read or parsed,
    /// or no endpoint can be found.
    /// </summary>
    public static String FindBrileRixMgmtEndpoint(String wsdl)
    {
      // A null location returns null without reading anything. All other failures throw
      // WSDLReadingException.
      if (wsdl == null) {
        return null;
      }
      String val = null;
      String errMsg = null;
      JUrl wsdlUrl = null;
      try {
        wsdlUrl = new JUrl(wsdl);
      } catch (UriFormatException)         {
        WSDLReadingException ex = new WSDLReadingException(
          Errors.GetText("wsdl-url-malformed", wsdl)
        );
        throw ex;
      }
      Logger.Fine(Errors.GetText("wsdl-read-starting", wsdlUrl));
      WSDLReader reader = new WSDLReader();
      try {
        reader.Read(wsdlUrl);
      } catch (System.IO.IOException e) {
        WSDLReadingException ex = new WSDLReadingException(
          Errors.GetText("wsdl-reader-exception", "IOException", wsdlUrl, e), e
        );
        throw ex;
      } catch (WSDLReader.WSDLFileException e) {
        WSDLReadingException ex = new WSDLReadingException(
          Errors.GetText(
            "wsdl-reader-exception",
            "WSDLFileException",
            wsdlUrl,
            e
          ), 
          e
        );
        throw ex;
      } // all other exceptions are thrown normally
      IJCollection services = reader.GetServices(SOAPBinding.HTTP_FILTER);
      if ((services == null) || (services.Size() == 0)) {
        throw new WSDLReadingException(
          Errors.GetText("wsdl-no-soap-services", wsdlUrl)
        );
      }
      IJIterator servicesIter = services.Iterator();
      while (servicesIter.HasNext()) {
        Service service = (Service) servicesIter.Next();
        // Only services in this namespace are examined. Others are skipped without a warning.
        if (!service.GetNamespace().Equals("http://namespace.brilerix.com/amf")) {
          continue;
        }
        IJCollection soapPorts = service.GetPorts(SOAPBinding.HTTP_FILTER);
        if ((soapPorts == null) || (soapPorts.Size() == 0)) {
          errMsg = Errors.GetText("wsdl-no-soap-ports", service.GetLocalname());
          Logger.Warning(errMsg);
          continue;
        }
        IJIterator portsIter = soapPorts.Iterator();
        while (portsIter.HasNext()) {
          Port soapPort = (Port) portsIter.Next();
          SOAPAddress soapAddr = (SOAPAddress)soapPort.GetAddress();
          // val is reassigned for every port with an address, so the value returned comes from the
          // last such port visited in the last matching service.
          String location = soapAddr.GetLocation();
          if (location != null) {
            val = location;
          } else {
            errMsg = Errors.GetText("wsdl-no-endpoint", service.GetLocalname());
            Logger.Warning(errMsg); // no endpoint in this port, keep looking to be robust against WSDL generators that include redundant ports
            continue;
          }
        }
      }
      // Also reached when no service matched the namespace, or when every matching service had no
      // SOAP ports.
      if (val == null) {
        throw new WSDLReadingException(
          Errors.GetText("wsdl-no-agent", wsdlUrl)
        );
      }
      return val;
    }
    /// <summary>
    /// Runs before any static method, so Logger and Errors are set before FindBrileRixMgmtEndpoint
    /// uses them.
    /// </summary>
    static WSDLUtils() {
      Logger = Logger.GetLogger(CLASS_NAME);
      Errors = Package.Errors;
    }
  }
}
