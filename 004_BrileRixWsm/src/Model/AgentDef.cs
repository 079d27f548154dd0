namespace BrileRix.Wsm.Model
{
  using System;
  using System.Xml;
  using BrileRix.Framework;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Util;
  using BrileRix.DataStore.Broker.Query;
  using BrileRix.Xmlaccess.Xml;
  using BrileRix.Logging;
  using BrileRix.Metadata.Impl;
  /// <summary>
  /// An agent with an optional endpoint URL, which is kept in the XML form as the "endpoint"
  /// attribute.
  /// </summary>
  [Serializable()]
  public class AgentDef : AgentImpl, Validatable
  {
    /** 
     *  Global logger
     **/
    private static Logger Lgr;
    
    private String MEndpoint;

    //////////////////////////////////////////////////
    //
    // Static init
    //
    //////////////////////////////////////////////////
    static AgentDef() 
    {
      Lgr = Logger.GetLogger("com.brilerix.wsm.model.AgentDef");
    }
    
    public AgentDef()
    {
      _AP_Init();
      
    }
    
    /** 
     * Constructor.
     * @param            name the name of this agent.
     * @param            url the management URL for this agent
     **/
    public AgentDef(String name, String url) : base(name, url)
    {
      _AP_Init();
      
    }
    
    /** 
     * Clone this agent.
     * @return           the clone object.
     **/
    public virtual System.Object Clone()
    {
      // Clone round-trips through XML, so only state that PopulateDocument writes and Init reads
      // is copied.
      XmlDocument factory = BrileRix.Xmlaccess.DocumentInstanceFactory.NewDocument();
      XmlElement agentElem = this.PopulateDocument(factory, factory.CreateDocumentFragment(), "exm", "urn:com.brilerix.exm");
      AgentDef a = new AgentDef();
      try
      {
        // Init reads the endpoint back from the attribute, so the clone keeps it only if it was
        // non-null.
        a.Init(agentElem);
        
      }catch(UriFormatException)
      {
        //
        // Should never get this exception because if we don't
        // have a valid WSDL URL we will never get an agent object
        //
        Lgr.Severe("couldn't init agent due to bad agent url? " + Support.ToString(this.GetWsdlUrlString()));
      }
      return a;
      
    }
    
    /** 
     * Validate this OM object for errors.
     * @param            model the object model.
     * @param            errors the vector in which to add Strings describing the errors.
     **/
    public virtual void Validate(ExceptionManager model, IJCollection errors)
    {
      String agName = this.GetFullName();
      // An empty name is reported just like a null one.
      bool valid = agName != null && 0 < agName.Length;
      if(!valid)
      {
        errors.Add("Agent name is null or empty");
      }
      // Only the management URL is checked; a null endpoint is not reported.
      valid = !(this.GetURL() == null);
      if(!valid)
      {
        errors.Add("Agent " + Support.ToString(agName) + " has a null management URL");
      }
    }
    
    /** 
     * Return the endpoint host.
     * @return           The endpoint host name of this agent.
     **/
    public virtual String GetEndpointHost()
    {
      if(this.MEndpoint == null)
      {
        return null;
      }
      int index = this.MEndpoint.IndexOf('/', this.MEndpoint.IndexOf('/', this.MEndpoint.IndexOf('/') + 1) + 1);
      return index < 0 ? this.MEndpoint : StringSupport.Substring(this.MEndpoint, 0, index);
      
    }
    
    public virtual String GetEndpointProxy()
    {
      if(this.MEndpoint == null)
      {
        return null;
      }
      int index = this.MEndpoint.IndexOf("/management");
      return index < 0 ? this.MEndpoint : StringSupport.Substring(this.MEndpoint, 0, index);
      
    }
    
    /** 
     * Set this agent's endpoint url
     * @param            endpointURL endpointURL to set
     **/
    public virtual void SetEndpointURL(String endpointURL)
    {
      this.MEndpoint = endpointURL;
      
    }
    
    /** 
     * Populate an XML document with the details of this agent 
     * as a {@link XmlElement XmlElement}., reflecting this object's state.
     * @param            doc the Document in context
     * @param            parent the parent node of the returned XmlElement
     * @param            prefix the namespace prefix to use for this element
     * @param            namespace the namespace identifier for this element
     * @return           An XmlElement that represents this management object.
     **/
    public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, String prefix, String @namespace)
    {
      XmlElement agentElem = base.PopulateDocument(doc, parent, prefix, @namespace);
      // The attribute is left out when there is no endpoint, so reading it back restores null.
      if(this.MEndpoint != null)
      {
        BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(agentElem, "endpoint", this.MEndpoint);
        
      }
      return agentElem;
      
    }
    
    public override void Init(XmlElement agElement)
    {
      base.Init(agElement);
      // Run after base.Init so the endpoint is taken from the same element the base fields came
      // from.
      this.MEndpoint = DOM.GetAttr(agElement, null, "endpoint");
      
    }
    private void _AP_Init()
    {
      this.MEndpoint = null;
      
    }

  }
}
