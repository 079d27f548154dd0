using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Wsdl;
using System;
using System.Text;
using System.Xml;

namespace BrileRix.AgentNS.BackplaneNS {

	/// <summary>
	/// There will be between one and three <see cref="ProtocolGroup"/>s per runtime URL.  One for
	/// the SOAP-level stuff, the WS-A-level stuff, and the catch-all.  This class is
	/// abstract and the child classes represent the actual levels 
	/// </summary>
	public abstract class ProtocolGroup : IComparable {

		//<summary> the fully qualified class name for logging
		internal static readonly string
			CLASS_NAME =
				BrileRix.Framework.Support.ToString(
						"com.brilerix.agent.backplane") +
				".ProtocolGroup";
		
		/// <summary>
		/// the logger for this protocol group.
		/// </summary>
		internal static readonly BrileRix.Logging.Logger Logger =
				BrileRix.Logging.Logger.GetLogger(ProtocolGroup.CLASS_NAME);

		/// <summary>
		/// The text manager holding warning/error messages.
		/// </summary>
		static readonly TextManager TxtMgr = Package.Errors;

		/// <summary>
		/// String representing the endpoint URL where this group is defined.
		/// </summary>
		//<summary> string representing the endpoint URL where this group is defined
		private string RuntimeURL;
		
		/// <summary>
		/// Protocol associated with this group.
		/// </summary>
		//<summary> AbstractProtocol being run at this level.
		protected internal Protocol Protocol;
		
		/// <summary>
		/// Next group with the same runtime URL for the same agent instance.
		/// </summary>
		//<summary> the 'next' pointer for managing the buckets
		internal ProtocolGroup Next;
		
		//<summary> the web services that have operations on this group
		private JArrayList WebServices /* of UserWebService */;
		
		//<summary> names of the web services in WebServices
		private JArrayList WebServiceNames /* of String */;


		/// <summary>
		/// Add an operation to the group.  If the operation is not within the scope
		/// of this group, this should return false without performing any processing. 
		/// </summary>
		/// <param name="conf">The <see cref="AgentConfig"/> to work with at the time of the call.</param>
		/// <param name="protocol">The protocol of the group.</param>
		/// <param name="ws">The web service instance to add this operation to.</param>
		/// <param name="opExt">The {@link org.brilerix.instruments.wsdl.OperationExtension}
		/// containing the protocol info for this operation.  It should also be the same
		/// as the op.getExtension(1).</param>
		/// <param name="op">The WSDL Operation object representing the operation to add.</param>
		/// <returns>The corresponding {@link Operation} created by this group,
		/// if one was created and registered, or <code>null</code> if this Operation was
		/// skipped and not registered.</returns>
		/// <exception cref="FatalConfigurationException"> if there is an unrecoverable
		/// problem with adding this operation.</exception>
		/// <exception cref="WSDLExtensionException"> if the operation extension from
		/// op is corrupt or missing such that a specific implementation of the <see cref="OperationExtension"/> class
		/// cannot be obtained from this operation.  Note that some missing values
		/// default rather than causing an parse exception to be thrown.</exception>
		//<summary> transfer a WSDL operation to the runtime backplane structure
		public abstract Operation AddOperation(AgentConfig conf,
												Protocol protocol,
												UserWebService ws,
												BrileRix.Wsutility.Wsdl.OperationExtension opExt,
												Operation op);
		
		
		/// <summary>
		/// returns an operation for the given <see cref="RequestMessage"/> at the given
		/// configuration and group or returns null if none can be found.  If null is
		/// returned, the caller should generically return a null object to its caller.
		/// </summary>
		//<summary> retrieves an operation from this group.
		public abstract Operation GetOperationFor(AgentConfigStandard curConfig, 
													AgentMessageProcessor processor,
													RequestMessage req, 
													bool log);

		
		/// <summary>
		/// A utility function to get the level of this group for comparison
		/// purposes.  If two levels are the same, the first is said to be
		/// 'lower'.
		/// </summary>
		//<summary> returns the GroupLevel of this group
		protected internal abstract GroupLevel GetLevel();
		
		
		/// <summary>
		/// Adds all the operations from this group to the given set. 
		/// This is for the notification of valid actions on the
		/// blocked notice pages. WS-A 
		/// groups should not append WS-A operations since this should only
		/// be called for plain groups only. 
		/// </summary>
		//<summary> adds all plain operations from this grouop to the given list.
		public abstract void AddOpsToSet(IJSet s);
		
		
		/// <summary>
		/// This is meant as a safe final 'protocol' for messages that cannot
		/// be handled any other way (i.e. those messages which fall outside of the
		/// WSDL).  If this method is given a valid <c>body</c> and a valid
		/// <c>req</c>, it will attempt to place a valid SOAP fault within the
		/// body element if it can while marking the message as a fault.  If the message
		/// is already a fault or the <c>body</c> element is otherwise occupied,
		/// this method should return false.<p>
		/// 
		/// This method is used by the Web Service Signature Protocol to determine if a
		/// SOAP Fault (or null) is to be returned.
		/// </summary>
		//<summary> adds a fault to the given messsage if possible (used for WSSig).
		public abstract bool AddFaultTo(AgentConfigStandard curConfig,
										 XmlElement body,
										 RequestMessage req,
										 bool onlyGroup);

		
		internal ProtocolGroup(Protocol protocol, string runtimeURL):base() {
			// The lists must exist before any subclass runs its own init, because AddOperation can
			// call AddWebService as soon as the group is built.
			this._AP_Init();
			this.Protocol = protocol;
			this.RuntimeURL = runtimeURL;
		}
		
		/// <summary>
		/// Getter for the runtime URL assocaited with this group.
		/// </summary>
		public virtual string GetRuntimeURL() {
			return RuntimeURL;
		}
		
		/// <summary>
		/// returns true if the given agent protocol is the one used by this
		/// protocol group.
		/// </summary>
		public virtual bool UsesProtocol(Protocol protocol) {
			return this.Protocol == protocol;
		}
		
		/// <summary>
		/// Groups order by level alone, so two groups of the same level compare as equal. Passing
		/// anything that is not a ProtocolGroup throws InvalidCastException.
		/// </summary>
		public virtual int CompareTo(Object other) {
			ProtocolGroup o = ((ProtocolGroup)(other));
			// A negative result puts this group first, for example a SOAP_LEVEL group sorts before
			// an XML_LEVEL one.
			return this.GetLevel().CompareTo(o.GetLevel());
		}

		/// <summary>
		/// This method will register a given web service with this group.
		/// It is safe to call it
		/// repeatedly with the same web service without keeping flags to
		/// check how many times it has been called.<p>
		/// 
		/// JWSDL-specific operations will invoke this automatically as they 
		/// find operations on the given web service to add.  The web service names
		/// can then be retrieved for logging purposes later through the
		/// <see cref="GetWebServiceNames"/> method.
		/// 
		/// </summary>
		protected internal virtual void AddWebService(UserWebService ws) {
			
			// Duplicates are found by reference identity, not by name, so two distinct service
			// objects that share a name are both kept and the name appears twice in
			// WebServiceNames.
			int I = 0;
			for (I = 0; I < WebServices.Size(); I++) {
				if (WebServices.Get(I) == (object)ws) {
					return ;
				}
			}
			WebServices.Add(ws);
			WebServiceNames.Add(ws.GetName());				
		}
		
		/// <summary>
		/// This method will return true if this group is controlling the endpoints
		/// of more than one service record.
		/// </summary>
		protected internal virtual bool HasMultipleWebServices() {
			// This counts distinct service objects. One service whose operations were added
			// several times still counts once.
			return (WebServices.Size() > 1);
		}
		
		/// <summary>
		/// This method will return a string consisting of all the service records
		/// added to this group.  It can be used for logging purposes.
		/// </summary>
		protected internal virtual string GetWebServiceNames() {
			return BuildWebServiceNames(WebServiceNames);
		}
		
		
		/// <summary>
		/// Produces the string that list the names of the webservice.  For example:
		/// (a, b, c).
		/// </summary>
		//<summary> utility functor to produce a display of web services.
		protected internal static string BuildWebServiceNames(JArrayList names) {
			// An empty list yields a placeholder rather than "()", so log lines always name
			// something.
			if (names.Size() == 0) {
				return "(no service defined)";
			}
			else if (names.Size() == 1) {
				// A single name comes back bare, without parentheses, and the list is left
				// unsorted.
				return (string)names.Get(0);
			}
			
			StringBuilder sb = new StringBuilder();
			// This sorts the caller's list in place, so it also reorders WebServiceNames when
			// called from GetWebServiceNames.
			JCollections.Sort(names);
			
			BrileRix.System_Mappings.StringBuilder.append(sb, "(");
			
			int I;
			for (I = 0; I < names.Size(); I++) {
				if (I > 0) {
					BrileRix.System_Mappings.StringBuilder.append(sb, ", ");
				}
				
				BrileRix.System_Mappings.StringBuilder.append(sb, (string)names.Get(I));
			}
			
			BrileRix.System_Mappings.StringBuilder.append(sb, ")");
			
			// For example, names c, a, b give "(a, b, c)".
			return sb.ToString();
		}
		
		/// <summary>
		/// Adds the Web Service names from this protocol to the given
		/// list.  This is used when we could have many protocol groups on one
		/// endpoint.
		/// </summary>
		//<summary> loads the web service names into the given list.
		public virtual void AddWebServiceNames(JArrayList names) {
			// This copies names in insertion order and does not remove duplicates, so names shared
			// by several groups on one endpoint repeat.
			names.AddAll(WebServiceNames);
		}

		private void _AP_Init() {
			WebServices = new JArrayList();
			WebServiceNames = new JArrayList();
		}
		
		#region P R I O R I T Y _ C L A S S
		/// <summary>
		/// Super simple class to help comparisons between group levels.
		/// PriorityClass.SOAP_LEVEL.isLowerThan(PriorityClass.WSA_LEVEL).
		/// </summary>
		//<summary> an immutable number to help three-way compares
		public class GroupLevel {
			private int Level;
			protected internal static readonly GroupLevel SOAP_LEVEL =
				new GroupLevel(1);

			protected internal static readonly GroupLevel XPATH_LEVEL =
				new GroupLevel(2);
				
			protected internal static readonly GroupLevel XML_LEVEL =
				new GroupLevel(3);
			
			/// <summary>
			/// The constructor is private so the three static instances are the only levels.
			/// Comparisons therefore always stay within 1 to 3.
			/// </summary>
			private GroupLevel(int level) {
				this.Level = level;
			}
			
			/// <summary>
			/// Subtracting levels is safe here because the levels are only 1 to 3. For example,
			/// SOAP_LEVEL against XML_LEVEL gives 1 - 3 = -2, which means lower.
			/// </summary>
			public virtual int CompareTo(Object other) {
				GroupLevel o = ((GroupLevel)(other));
				

				return this.Level - o.Level;
			}
		}
		#endregion

	}
}
