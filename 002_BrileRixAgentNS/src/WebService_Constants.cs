namespace BrileRix.AgentNS
{


/// <summary> This class contains constants for accessing and managing the status of a 
/// Web service.
/// </summary>
public abstract class WebService_Constants
{
	/// <summary> Management style constant for a web service not yet assigned
	/// a style.
	/// </summary>
	public const int MGMT_STYLE_UNKNOWN = 0;

	/// <summary> Management style constant for a web service that is registered
	/// by some entity external to the agent.
	/// </summary>
	public const int MGMT_STYLE_REGISTERED = 1;

	/// <summary> Management style constant for a web service whose status is determined
	/// by reading log entries.
	/// </summary>
	public const int MGMT_STYLE_LOG_READING = 2;

	/// <summary> Management style constant for a web service that
	/// is running in the same SOAP engine as the agent and that
	/// whose status can be accessed by sending SOAP messages.
	/// </summary>
	public const int MGMT_STYLE_SYNTHETIC = 3;

	/// <summary> Management style constant for a web service that is
	/// running in the same process as the agent. The agent communicates directly
	/// to the service using direct method calls rather than SOAP messages.
	/// </summary>
	public const int MGMT_STYLE_EMBEDDED = 4;

	/// <summary> Management style constant for a web service whose
	/// management interface is being proxied by another service.
	/// If this constant is used, then other entity has reported
	/// this service using a specfied management object. This 
	/// could occur, for example, if a MIB aware management proxy
	/// reports the SNMP status of web services that do not have their own
	/// SNMP interface.
	/// </summary>
	public const int MGMT_STYLE_PROXIED = 5;

	/// <summary> A useful string constant for printing the management style of a Web
	/// service.
	/// </summary>
   public static readonly string[] MGMT_STYLES =
                                     { "unknown" ,
                                       "registered" ,
                                       "logReading" ,
                                       "synthetic" ,
                                       "embedded" ,
                                       "proxied"} ;
}
}
