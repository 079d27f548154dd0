using System;
using System.Security;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsm.Deploy;
using BrileRix.Wsm.Runtime;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util;
using BrileRix.Wsm.Model;
using BrileRix.Ecmascript;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.Xmlaccess;
using Xml = BrileRix.Xmlaccess.Xml;
namespace BrileRix.Wsm.Deploy.Impl
{
	public class GroupInstanceImpl:GroupInstance
	{
		private const int PropTypeXml = 5;
		
		virtual public bool IsLive()
		{
			return MIsLive;
		}
		/// <summary> users should use DeployOP goLive to set.</summary>
		virtual public void  SetLive(bool live)
		{
			MIsLive = live;
		}
		
		/// <summary>milliseconds time</summary>
		virtual public long GetStartTime()
		{
			return MStartTime;
		}
		
		/// <summary>
		/// Joins the cset keys in list order with "/", e.g. keys "A" and "B" give "A/B"; returns ""
		/// when there are no keys.
		/// </summary>
		virtual public String GetKeysForDisplay()
		{
			String result = null;
			if (MCKeys != null)
			{
				for (int i = 0, size = MCKeys.Size(); i < size; i++)
				{
					CorrelationKeyDescriptor cKey = (CorrelationKeyDescriptor) MCKeys.Get(i);
					if (result == null)
					{
						result = cKey.CsetKey;
					}
					else 
					{
						result = result + "/" + Support.ToString(cKey.CsetKey);
					}
				}
			}
			if (result == null)
			{
				result = "";
			}
			return result;
		}
		
		virtual public JArrayList GetCorrelationKeys()
		{
			return MCKeys;
		}
		
		virtual public String GetName()
		{
			return MName;
		}
		
		virtual public int GetGroupId()
		{
			return MGroupId;
		}
		
		/// <summary>
		/// Returns the first context property whose name equals qname exactly, or null when there
		/// is no match or no context entry.
		/// </summary>
		virtual public String GetPropertyValue(String qname)
		{
			if (MContextInfo == null)
			{
				return null;
			}
			IJIterator it = MContextInfo.GetPropertyList().Iterator();
			while (it.HasNext())
			{
				NameValue nv = (NameValue) it.Next();
				if (nv.GetName().Equals(qname))
				{
					return nv.GetValue();
				}
			}
			return null;
		}
		
		virtual public int GetNumMessages()
		{
			return MessageList.Size();
		}
		
		internal long MInstanceID;
		internal JArrayList MCKeys;
		internal int MGroupId;
		internal long MStartTime; /*in milliseconds*/
		internal String MName;
		IJList MessageList = new JArrayList();
		private MessageData MContextInfo;
		private bool MIsLive;
		
		
		public GroupInstanceImpl(JArrayList ckeys, String name, long instanceID, int groupId)
		{
			_AP_Init();
			MCKeys = ckeys;
			MName = name;
			MInstanceID = instanceID;
			MGroupId = groupId;
		}

		/// <summary>client side group instance : fetch messages later.</summary>
		public GroupInstanceImpl(long instanceID)
		{
			_AP_Init();
			MInstanceID = instanceID;
		}
		
		/// <summary> This is a client-side function. To get the latest group info from the
		/// server and make this group current. It is only needed for testing.
		/// Reason: The AMP messages for a live group keep streaming into the group.
		/// The group later need to refresh to get the latest info. So after calling
		/// some function such as deployer->getGroupInstanceInfo, the local group may
		/// become out of sync. It need to call this function to get updated.
		/// Performance: It creates a trip to the server for each refresh, 
		/// this should be used only for testing. For release, we should to allow
		/// the way that the server send to the client without being prompted, such as
		/// what we have in the JGroupsDeployer.
		/// </summary>
		virtual public void  MakeCurrent(DeployOps deployer)
		{
			// Groups that are not live are not refetched; their content is treated as final.
			if (!IsLive())
				return ;
			// Every field is replaced from the fetched copy, including MIsLive, so a group that
			// has ended stops refreshing on later calls.
			GroupInstanceImpl updatedOne = (GroupInstanceImpl) deployer.FetchGroup(MInstanceID);
			
			MessageList = updatedOne.MessageList;
			MContextInfo = updatedOne.MContextInfo;
			MStartTime = updatedOne.MStartTime;
			MName = updatedOne.MName;
			MCKeys = updatedOne.MCKeys;
			MIsLive = updatedOne.MIsLive;
			MGroupId = updatedOne.MGroupId;
		}
		
		public class MessageData:System.IComparable
		{
			virtual public String GetMessageName()
			{
				return Support.ToString(MServiceName) + ": " + Support.ToString(MOperationName) + " " + Support.ToString(MMessageType);
			}
			
			virtual public String GetOperationName()
			{
				return MOperationName;
			}
			
			virtual public String GetServiceName()
			{
				return MServiceName;
			}
			
			virtual public String GetMessageType()
			{
				return MMessageType;
			}
			
			virtual public String GetMessageTimeStamp()
			{
				if (MMessageTimeStamp == null)
					return "";
                return MMessageTimeStamp;
            }
			/// <summary>
			/// Gets the message timestamp in long-form format
			/// </summary>
			/// <remarks>
			/// This is useful for sorting, because it is a long.  But not sortable by humans
			/// </remarks>
			/// <returns></returns>
			public virtual long GetMessageTimeStampUnformatted()
			{
				return MMessageTimeStampUsec;
			}
			
			virtual public OmMessage GetMessage()
			{
				return MMessage;
			}
			
			virtual public IJList GetPropertyList()
			{
				return MPropertyList;
			}
			
			private String MServiceName;
			private String MOperationName;
			private String MMessageType;
			private String MMessageTimeStamp;
			private OmMessage MMessage;
			/// <summary>
			/// The timestamp
			/// </summary>
			/// <remarks>
			/// We use this to display sortable data to the user
			/// </remarks>
			private long MMessageTimeStampUsec = 0;
			private IJList MPropertyList;
			
			public MessageData(XmlElement container)
			{
				MServiceName = Xml.DOM.GetAttr(container, null, "service");
				MOperationName = Xml.DOM.GetAttr(container, null, "operation");
				MMessageType = Xml.DOM.GetAttr(container, null, "mesg");
				if (MMessageType != null && !MMessageType.Equals(""))
				{
					// Capitalizes only the first letter, e.g. "request" becomes "Request".
					MMessageType = Support.ToString(StringSupport.Substring(MMessageType, 0, 1).ToUpper()) + Support.ToString(System_Mappings.String.substring(MMessageType, 1));
				}
				MPropertyList = new JArrayList();
				SetupPropertyList(container);
			}
			
			private void  SetupPropertyList(XmlElement container)
			{
				XmlElement prop = Xml.DOM.GetFirstChildElement(container);
				while (prop != null)
				{
					if (!prop.LocalName.Equals("property"))
					{
						prop = Xml.DOM.GetNextElement(prop);
						continue;
					}
					String name = Xml.DOM.GetAttr(prop, null, "name");
					if (name != null && name.Equals("message"))
					{
						String xmlSrc;
						if (Xml.DOM.GetFirstChildElement(prop) != null)
						{
							DocumentPrettyPrinter docStringer = new DocumentPrettyPrinter();
							docStringer.SetDocument(Xml.DOM.GetFirstChildElement(prop));
							xmlSrc = docStringer.ToStringBuffer().ToString();
						}
						else
						{
							xmlSrc = "";
						}
						// The request flag relies on the capitalized message type, so a "mesg" of
						// "request" becomes "Request" here; a message property with no "mesg"
						// attribute would fail at this call.
						MMessage = new OmMessageImpl(xmlSrc, MMessageType.Equals("Request"), xmlSrc.Length);
					}
					else if (name != null)
					{
						
						// determine the type of the value
						String stype = Xml.DOM.GetAttr(prop, null, "type");
						// A missing or empty type becomes -1; a non-numeric type throws out of the
						// constructor.
						int type = ((stype != null) && (stype.Length > 0))?JInteger.ParseInt(stype): - 1;
						
						// XML-typed values are read from the first child element, others from the
						// first child node, which is usually the text.
						XmlNode valueNode = type == PropTypeXml?Xml.DOM.GetFirstChildElement(prop):prop.FirstChild;
						String value = null;
						if (valueNode == null)
						{
							// A property with no value node is stored with the display value "N/A"
							// rather than null.
							value = "N/A";
						}
						else if (type == PropTypeXml)
						{ 
							// XML type properties represent serialized xml, want to show the unserialized form to humans
							System.Text.StringBuilder xmlValue = new System.Text.StringBuilder();
							DocumentPrettyPrinter printer = (new DocumentPrettyPrinter(valueNode));
							printer.SetXMLDeclaration(false);
							StringUtil.XmlEscape(xmlValue, 0, printer.ToString());
							value = xmlValue.ToString();
						}
						else
						{
							value = valueNode.Value;
						}
						
						NameValue nameValue = new NameValue(name, value, type);
						MPropertyList.Add(nameValue);

						//save off a parsable timestamp
						if (name.EndsWith("arrivalTime"))
						{
							//in usec
							MMessageTimeStampUsec = TimestampMgr.ConvertToSystemTime(value);
							
							
							//The idea here is to trim off the weird Java TimeZone in the middle of the string
							//Otherwise, in startTime, the lastindexof(':') carries you into the java GMT time zone
							//and you end up with the empty string when you SS_TimeFormat errr, Timestamp::Format()
							String allOfIt = TimestampMgr.GetFormattedCreateTime(MMessageTimeStampUsec);
							// The arrival time is shown trimmed of a trailing zone part when the
							// last '-' sits exactly three characters before the last ':', e.g.
							// "...12:30:45 GMT-08:00" cuts at that '-'; any other layout is kept
							// whole.
							int tzPos = allOfIt.LastIndexOf('-');
							int colonPos = allOfIt.LastIndexOf(':');
							if (colonPos - tzPos == 3)
							{
								MMessageTimeStamp = StringSupport.Substring(allOfIt, 0, tzPos);
							}
							else
							{
								MMessageTimeStamp = allOfIt;
							}
						}
						
					}
					prop = Xml.DOM.GetNextElement(prop);
				}
			}
			
			/// <summary>
			/// Orders messages by the microsecond arrival time so the sort in ParseMessages yields
			/// arrival order; it throws if given anything other than a MessageData.
			/// </summary>
			public virtual int CompareTo(Object o)
			{
				MessageData other = (MessageData) o;
				JLong a, b;
				a = new JLong(GetMessageTimeStampUnformatted());
				b = new JLong(other.GetMessageTimeStampUnformatted());
				return a.CompareTo(b);
			}
		}
		
		
		
		virtual public IJList GetMessageList()
		{
			return MessageList;
		}
		
		/// <summary>
		/// Returns a fresh empty list when there is no context entry, so callers never get null
		/// here.
		/// </summary>
		virtual public IJList GetContextProperties()
		{
			if (MContextInfo != null)
			{
				return MContextInfo.GetPropertyList();
			}
			else
			{
				return new JArrayList();
			}
		}
		
		/// <summary>milliseconds time </summary>
		virtual public void  SetStartTime(long startTime)
		{
			MStartTime = startTime;
		}
		
		protected internal static void  ParseMessages(GroupInstanceImpl group, XmlElement groupElm)
		{
			XmlElement child = Xml.DOM.GetFirstChildElement(groupElm);
			while (child != null)
			{
				MessageData msgItem = new MessageData(child);
				String service = child.GetAttribute("service");
				String operation = child.GetAttribute("operation");
				// A child with neither service nor operation holds the group's context properties
				// rather than a message; if several appear, the last one wins.
				if (service.Equals("") && operation.Equals(""))
				{
					group.MContextInfo = msgItem;
				}
				else if (msgItem.GetMessage() != null)
				{
					group.MessageList.Add(msgItem);
				}
				
				child = Xml.DOM.GetNextElement(child);
			}
			// Sorting runs after all children are added, since arrival order is only known once
			// each MessageData has parsed its properties.
			JCollections.Sort(group.MessageList);
		}
		
		public class NameValue
		{
			virtual public String GetName()
			{
				return Name;
			}
			
			virtual public String GetValue()
			{
				return Value;
			}
			
			virtual public int getType()
			{
				return Type;
			}
			
			private String Name;
			private String Value;
			private int Type;
			
			public NameValue(String name, String value, int type)
			{
				this.Name = name;
				this.Value = value;
				this.Type = type;
			}
		}
		
		//client-server communication protocol
		public static GroupInstanceImpl ParseGroupInstance(XmlElement gpElem)
		{
			JArrayList cKeys = null;
			for (XmlNode ckNode = gpElem.FirstChild; ckNode != null; ckNode = ckNode.NextSibling)
			{
				if (!(ckNode is XmlElement))
					continue;
				XmlElement ckey = (XmlElement) ckNode;
				if (!ckey.LocalName.Equals("correlationKey"))
					continue;
				for (XmlNode csetNode = ckey.FirstChild; csetNode != null; csetNode = csetNode.NextSibling)
				{
					if (!(csetNode is XmlElement))
						continue;
					XmlElement cset = (XmlElement) csetNode;
					if (!cset.LocalName.Equals("cset"))
						continue;
					String index = cset.GetAttribute("index");
					String _key = cset.GetAttribute("key");
					if (index == null || _key == null)
						continue;
					int indexNum = - 1;
					try
					{
						indexNum = JInteger.ParseInt(index);
					}
					catch (System.FormatException)
					{
					}
					// Keys with a missing, negative or unparsable index are skipped, and cKeys
					// stays null when none remain, so GetCorrelationKeys may return null.
					if (indexNum > - 1)
					{
						if (cKeys == null)
						{
							cKeys = new JArrayList();
						}
						cKeys.Add(new CorrelationKeyDescriptor(indexNum, _key));
					}
				}
			}
			
			// Missing or malformed instanceId or groupId throws, unlike startTime below, which
			// falls back to 0.
			long instanceID = JLong.ParseLong(Xml.DOM.GetAttr(gpElem, null, "instanceId"));
			int groupId = JInteger.ParseInt(Xml.DOM.GetAttr(gpElem, null, "groupId"));
			String isLive = Xml.DOM.GetAttr(gpElem, null, "isLive");
			
			GroupInstanceImpl group = new GroupInstanceImpl(cKeys, Xml.DOM.GetAttr(gpElem, null, "name"), instanceID, groupId);
			// The live flag is set inside the try, so a bad start time leaves the group live, as
			// _AP_Init sets it true by default.
			try
			{
				group.SetStartTime(JLong.ParseLong(Xml.DOM.GetAttr(gpElem, null, "startTime")));
				group.SetLive(isLive != null && isLive.Equals("true"));
			}
			catch (System.FormatException e)
			{
				log.Severe("badly formatted group instance start time: " + Support.ToString(e.Message));
				group.SetStartTime(0L);
			}
			
			//parse AMP messages
			ParseMessages(group, gpElem);
			
			return group;
		}
		private static Logger log;
		static GroupInstanceImpl()
		{
			{
				log = Logger.GetLogger("com.brilerix.wsm.deploy.impl.GroupInstanceImpl");
			}
		}
		/// <summary>
		/// Groups start out live until SetLive or a server response says otherwise.
		/// </summary>
		private void  _AP_Init()
		{
			this.MIsLive = true;
		}
	}
}
