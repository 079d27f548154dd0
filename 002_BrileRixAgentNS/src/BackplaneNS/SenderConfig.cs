/*
 * Holds the settings for sending to one web service: a WSDL port, a service name, an optional
 * authentication reference and at most one transport extension. Read builds an instance by
 * digesting each child element, keeps the first result that is a TransportExtension and reports
 * any later ones. The setters fill in the port, service name and authentication reference. Compile
 * is expected to run after these. It compiles the extension, builds a WSDLDestination from the
 * port and the extension's auxiliary config, and creates the endpoint that GetEndpoint returns.
 */
using System.Xml;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS {
// CR29227 : Client-side SSL access to Web Services.
/**
 * Holds configuration information for the sending of a message to
 * a web service.
 */
public class SenderConfig {

    public interface TransportExtension
    {
        EndpointAuxConfig GetAuxConfig() ;

        void Compile(AgentConfig conf);
    }

    public const string TAG = "senderConfig";
    private static readonly TextManager Errors = Package.Errors;

    private QName ServiceName;
    /// <summary>
    /// The element that supplied the extension, used only to place error reports; Compile clears it
    /// whether endpoint creation succeeds or fails.
    /// </summary>
    private XmlNode DefNode;
    private Port Port;
    private AuthenticationReference AuthnRef;

    private TransportExtension Ext;

    private WSEndpoint Endpoint;

    public SenderConfig() {
    }

    public virtual AuthenticationReference GetAuthnRef() {
        return AuthnRef;
    }

    internal virtual void SetAuthnRef(AuthenticationReference reference) {
        AuthnRef = reference;
    }

    internal virtual void SetPort(Port thePort) {
        Port = thePort;
    }

    internal virtual void SetServiceName(QName serviceName) {
        ServiceName = serviceName;
    }

    public virtual WSDLDestination GetWSDLDestination(
            BrileRix.Wsutility.Wsdl.OperationExtension op)
    {
        // Without an extension the destination carries no auxiliary endpoint configuration.
        if (Ext == null) {
            return new WSDLDestination(Port, op);
        }
        EndpointAuxConfig auxConf = Ext.GetAuxConfig();
        return new WSDLDestination(Port, op, auxConf);
    }

    public virtual void Compile(AgentConfig conf) {
        if (Ext != null) {
            Ext.Compile(conf);
        }
        // Passing null builds the destination without any particular operation.
        WSDLDestination dest = GetWSDLDestination(null);
        try {
            Endpoint = WSClient.CreateEndpoint(dest);
        } catch (BrileRix.Protocol.TransportException x) {
            // On failure Endpoint stays null, and the error names the service's local name, or
            // "(unknown)" when no service name was set.
            string serviceName = (ServiceName==null)
                ? "(unknown)"
                :ServiceName.GetLocalname();
         conf.ReportError( AgentConfig_Constants.ERROR, DefNode,
                    null, Errors,
                    "sender-config-failed",
                    new object[] { serviceName, x.Message });
        }
        DefNode = null;
    }

    public static bool MatchesTag(System.Xml.XmlElement child) {
        return BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(child, "http://namespace.brilerix.com/amf", SenderConfig.TAG);
    }


    /**
     * Read the &lt;senderConfig> element.
     */
    public static SenderConfig Read(AgentConfig conf,
                                    System.Xml.XmlElement root) {
        SenderConfig config = new SenderConfig();

        System.Xml.XmlElement child = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(root);
        while (child != null) {
            // Children whose digested result is not a TransportExtension are ignored here.
            object o = conf.Digest(child);
            if (o is TransportExtension) {
                if (config.Ext == null) {
                    config.Ext = (TransportExtension) o;
                    config.DefNode = child;
                } else {
                    conf.ReportError(
                            AgentConfig_Constants.ERROR, child,
                            null, Errors,
                            "multi-sender-config", null);
                }
            }
            child = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(child);
        }
        return config;
    }

    public virtual TransportExtension GetExtension() {
        return Ext;
    }

    public virtual WSEndpoint GetEndpoint() {
        return Endpoint;
    }

}
}
