using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.AgentNS.Subscribe;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Monitoring {

  /// <summary>@AMF-SPI</summary>
  /// This class implements notification that instrument has been update and should
  /// be sent to all subscribers.
  ///
  internal class InstrumentUpdatePublisher
    : ChangeListener, ChangeNotification.SourceID {
    private const string CLASS_LOCAL = "InstrumentUpdatePublisher";
    private static readonly string CLASS_NAME = String.Concat("com.brilerix.agent.monitoring", ".", CLASS_LOCAL);
    private static Logger Logger = Logger.GetLogger("com.brilerix.agent.monitoring");
    private static TextManager Errors = Package.Errors;

    internal Publisher M_publisher;
    internal Xmlaccess.Xml.QName M_source;
    internal AgentConfig M_config;

    /// <summary>
    /// Registers this object as value and state listener and as change source, so creating it is
    /// enough to wire it; the caller need not keep the reference.
    /// </summary>
    internal InstrumentUpdatePublisher(AgentConfig config, QName name, Instruments.Instrument inst, Publisher pub) : base() {
      this.M_publisher = pub;
      this.M_source = name;
      this.M_config = config;
      inst.AddValueChangeListener(this);
      inst.AddStateChangeListener(this);
      inst.SetChangeSource(this);
    }

    /// <summary>
    /// Reports inactive while no one subscribes to this source name, so changes need not be built
    /// for publishing.
    /// </summary>
    public virtual bool IsActive() {
      return M_publisher.HasSubscribers(M_source);
    }


    public virtual void InstrumentChanged(ChangeNotification note) {
      Logger.Log(Level.FINE, Errors.GetText("change-received"), new object[] { M_source });
      // Publishes under the source name given at construction, for indexed members the name with
      // the bracketed index suffix.
      M_publisher.Publish(M_source, note.GetDocument().GetSource());
    }


    /// <summary>Return the "source" name of this reactor.
    /// Method is part of the SourceIDlistener interface.
    /// </summary>
    public virtual string GetSourceName() {
      return M_source.ToString();
    }

    /// <summary>returns the value of the sourceID for any outgoing SOAP messages 
    /// Method is part of the SourceIDlistener interface.    
    /// </summary>
    public virtual void GetSourceId(XmlElement parent) {
      // Adds sender information for this source under the parent element, then marks it with SOAP
      // encoding.
      XmlElement sender = XMLUtil.AddSenderInformation(M_config, parent, M_source);
      SOAP.AddSOAPEncoding(sender);

    }

  } // class

} // package
