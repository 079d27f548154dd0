/*
 * Holds the configuration of one message listener, whose transport behaviour comes from a
 * pluggable extension. Instances come either from Read, which digests the child elements of a
 * listener element through the AgentConfig, or from CreateDefault; both give the extension a
 * back-reference to its owning config through SetParent. Compile has to run before GetListener
 * returns anything: it compiles the extension, which may set Name, checks that a name exists, then
 * creates and initializes the listener. The URL, WSDL address, endpoint and passive queries are
 * passed straight through to the extension.
 */
using System;
using System.Xml;
using System.Web;

using BrileRix.Util;
using BrileRix.Util.Text;

using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;

using BrileRix.Framework;
using BrileRix.Framework.Text;
using BrileRix.Logging;

using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.Wsdl;

using BrileRix.Framework.Util;

namespace BrileRix.AgentNS.BackplaneNS
{
    public class ListenerConfig
    {
	public const string TAG = "listenerConfig";
	private static readonly TextManager Errors = Package.Errors;

	private string Name;
	private WebServiceRegistration WsReg;
	private TransportExtension Ext;
	private AgentMessageListener Listener;

        private ListenerConfig()
        {
        }

	public virtual string GetName()
	{
	    return Name;
	}

	public virtual void SetName(string name)
	{
	    Name = name;
	}

	internal virtual WebServiceRegistration GetWsReg()
	{
	    return WsReg;
	}

	internal virtual void SetWsReg(WebServiceRegistration wsReg)
	{
	    WsReg = wsReg;
	}

	public virtual string GetOrigSoapLocation() { return WsReg.GetLocation();  }

	/// <summary>
	/// Two configs are equal when their names and extensions match. WsReg and the created listener
	/// are ignored, and GetHashCode combines the same two fields so that it stays consistent with
	/// this method.
	/// </summary>
	public override bool Equals(object o)
	{
	    if (o is ListenerConfig)
	    {
		ListenerConfig other = (ListenerConfig)o;
		return
		    ObjectUtil.Equals2(Name, other.Name) &&
		    ObjectUtil.Equals2(Ext, other.Ext);
	    }
	    else
		return false;
	}

	public override int GetHashCode()
	{
	    int h = ObjectUtil.HashCode(Name, 0);
	    h = ObjectUtil.HashCode(Ext, h);
	    return h;
	}

	public virtual AgentMessageListener GetListener()
	{
	    return Listener;
	}

	/// <summary>
	/// The extension is compiled before the name check because the extension may be what sets Name;
	/// DefaultExtension sets it to "defaultListener". A null listener from the extension is
	/// allowed, and Init is skipped in that case.
	/// </summary>
	public virtual void Compile(AgentConfig conf, SenderConfig sender)
	{
	    if (Ext != null)
	    {
		Ext.Compile(conf, sender);

		Assert.IsNotNull(Name, "listener name (as set by transport listener extension)");
		Listener = Ext.CreateListener();
		if (Listener != null)
		{
		    Listener.Init(conf);
		}
	    }
	}

	/// <summary>
	/// Fallback transport used when no extension is configured. It names the listener
	/// "defaultListener", supplies a listener whose lifecycle methods do nothing, and reports
	/// itself as not passive.
	/// </summary>
	internal class DefaultExtension : TransportExtension
	{
	    private ListenerConfig Parent;
	    private Backplane Backplane;

	    internal DefaultExtension()
	    {
	    }

	    public virtual ListenerConfig GetParent()
	    {
		return Parent;
	    }

	    public virtual void SetParent(ListenerConfig parent)
	    {
		Parent = parent;
	    }

	    /// <summary>
	    /// Must run after SetParent, because it writes the parent's Name. It must also run before
	    /// CreateTargetEndpoint, which reads the backplane captured here.
	    /// </summary>
	    public virtual void Compile(AgentConfig conf, SenderConfig sender)
	    {
		this.Backplane = conf.GetBackplane();
		Parent.Name = "defaultListener";
	    }

	    public virtual AgentMessageListener CreateListener()
	    {
		return new DefaultMessageListener();
	    }

	    public virtual string GenerateDefaultRelativeURL(string serviceName)
	    {
		return OperationTable.MakeDefaultRuntimeURL(serviceName);
	    }

	    public virtual string GenerateWSDLRelativeURL(string serviceName, string relativeURL)
	    {
		return relativeURL;
	    }

	    public virtual string GenerateWsdlAddressElement(UserWebService svc, string soapAddress)
	    {
		return GenerateSoapAddressElement(soapAddress);
	    }

	    /// <summary>
	    /// The location is the backplane base URL with the relative URL appended, then passed
	    /// through the operation's ModifyLocation. For example, base "B/" and relative "svc" give
	    /// "B/svc" before modification. The SOAP action is taken only from a SOAPOperation; for any
	    /// other operation it stays null.
	    /// </summary>
	    public virtual WSEndpoint CreateTargetEndpoint(string serviceRelativeURL, OperationExtension opExt)
	    {
		string baseURL = Support.ToString(this.Backplane.GetBaseURL())+Support.ToString(serviceRelativeURL);
		string location = opExt.ModifyLocation(baseURL);
		string soapAction = null;
		if (opExt is SOAPOperation)
		{
		    SOAPOperation soapOp = (SOAPOperation) opExt;
		    soapAction = soapOp.GetSOAPAction();
		}
		return WSClient.CreateEndpoint(location, soapAction);
	    }

	    public virtual bool IsPassive()	{return false;}
        }

	public static ListenerConfig CreateDefault()
	{
	    ListenerConfig pt = new ListenerConfig();
	    pt.Ext = new DefaultExtension();
	    pt.Ext.SetParent(pt);
	    return pt;
	}

	public static bool MatchesTag(XmlElement child)
	{
	    return BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(child, "http://namespace.brilerix.com/amf", TAG);
	}

	/// <summary>
	/// Only child elements that digest to a TransportExtension count. The first one found is kept
	/// and bound to this config. Each later one is reported as "multi-listener-config" and ignored.
	/// </summary>
	public static ListenerConfig Read(AgentConfig conf, XmlElement root)
	{
	    ListenerConfig pt = new ListenerConfig();

	    for (XmlElement child=BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(root); child!=null; child=BrileRix.Xmlaccess.Xml.DOM.GetNextElement(child))
	    {
		Object o = conf.Digest(child);
		if (o is TransportExtension)
		{
		    if (pt.Ext == null)
		    {
			pt.Ext= (TransportExtension) o;
			pt.Ext.SetParent(pt);
		    }
		    else
		    {
			conf.ReportError(AgentConfig_Constants.ERROR, child, null, Errors, "multi-listener-config", null);
		    }
		}
	    }

	    // When no extension was found, the missing configuration is reported and DefaultExtension
	    // is installed, so the delegating methods still have an extension to call.
	    if (pt.Ext == null)
	    {
		conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "missing-listener-config", null);
		pt.Ext = new DefaultExtension();
		pt.Ext.SetParent(pt);
	    }

	    return pt;
	}

	/// <summary>
	/// Unlike the other delegates, this one rejects a null result by throwing
	/// InvalidOperationException, which names the service.
	/// </summary>
	public virtual string GenerateDefaultRelativeURL(string serviceName)
	{
	    string url = Ext.GenerateDefaultRelativeURL(serviceName);
	    if (url == null)
	    {
		throw new InvalidOperationException(
		    "Listener implementation returned a null runtimeURL for service '"+Support.ToString(serviceName)+"'");
	    }
	    return url;
	}

	public virtual string GenerateWSDLRelativeURL(string serviceName, string relativeURL)
	{
	    return Ext.GenerateWSDLRelativeURL(serviceName, relativeURL);
	}

	public virtual string GenerateWsdlAddressElement(UserWebService svc, string soapAddress)
	{
	    return Ext.GenerateWsdlAddressElement(svc, soapAddress);
	}

	public virtual WSEndpoint CreateTargetEndpoint(string serviceRelativeURL, OperationExtension opExt)
	{
	    return Ext.CreateTargetEndpoint(serviceRelativeURL, opExt);
	}

	/// <summary>
	/// The address is inserted as given, so "x" yields &lt;soap:address location="x"/&gt;.
	/// </summary>
	public static string GenerateSoapAddressElement(string soapAddress)
	{
	    return JMessageFormat.Format("<soap:address location=\"{0}\"/>", new object[] { soapAddress });
	}

	public virtual bool IsPassive()
	{
	    return Ext.IsPassive();
	}

	internal class DefaultMessageListener : AgentMessageListener
	{
	    internal DefaultMessageListener() { }
	    public virtual void Init(AgentConfig conf) { }
	    public virtual void Start(AgentConfig conf) { }
	    public virtual void Stop(AgentConfig conf) { }
	    public virtual void Dispose() { }
	}

       /// <summary>
       /// Contract each transport must meet. SetParent binds the extension to its owning config,
       /// and Compile runs before CreateListener.
       /// </summary>
       public interface TransportExtension
       {
		ListenerConfig GetParent();
		void SetParent(ListenerConfig parent);

		void Compile(AgentConfig conf, SenderConfig sender);
		AgentMessageListener CreateListener();

		string GenerateDefaultRelativeURL(string serviceName);
		string GenerateWSDLRelativeURL(string serviceName,
									   string relativeURL);
		string GenerateWsdlAddressElement(UserWebService svc,
										  string soapAddress);
		WSEndpoint CreateTargetEndpoint(string serviceRelativeURL,
										OperationExtension opExt);
		bool IsPassive();
	}


    }
}
