using System;

using BrileRix.Framework.Util;
using BrileRix.DataStore.Data;
using BrileRix.Wsm.Model;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DataStore.Broker;
using BrileRix.DataStore.Store.XML;
using BrileRix.Logging;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;
using BrileRix.Metadata;
using BrileRix.System_Mappings;
using Support = BrileRix.Framework.Support;

namespace BrileRix.Wsm.Deploy.Impl
{
	
	
	/// <summary> This class is Exception instance implementation of the ExcInstance
	/// interface. </summary>
	/// 
	public class ExcInstanceImpl:ExcInstance, System.IComparable
	{
		
		
		
		internal DataHolder MProperties;
		private GroupInstance MGpInstance;
        private bool MViewed;
		private IJList MAnnotations;
		
		/// <summary> length of explanation before triggering special handling</summary>
		public const int EXPLAIN_PROP_MAXLEN = 1024 >> 1;
		
		private static Logger SLgr = Logger.GetLogger("com.brilerix.wsm.deploy.impl.ExcInstanceImpl");

		public ExcInstanceImpl(DataHolder excDH)
		{
			// InitBlock runs first so that every field starts from a known default before the
			// holder is attached.
			InitBlock();
			MProperties = excDH;
			// Wraps each annotation holder already on the record; MAnnotations stays null when the
			// record has none.
			IJList annotations = (IJList) excDH.Get(ExcInstance_Constants.ANNOS_PROP);
			if (annotations != null)
			{
				for (IJIterator i = annotations.Iterator(); i.HasNext(); )
				{
					AddAnnotation(new AnnotationImpl((DataHolder) i.Next()));
				}
			}
		}
		
		public virtual bool HasID()
		{
			// The record counts as having an ID only when the ID field holds a string.
			return !(MProperties.GetString(ExcInstance_Constants.ID_PROP) == null);
		}
		
		public virtual long GetID()
		{
			return MProperties.GetLong(ExcInstance_Constants.ID_PROP);
		}
		
		/// <summary> returns the explanation of this exception.</summary>
		public virtual System.String GetExplanation()
		{
			return MProperties.GetString(ExcInstance_Constants.EXPLAIN_PROP);
		}
		
		/// <summary> returns whether the exception has been resolved
		/// 
		/// </summary>
		/// <returns> true if the status is STATUS_RESOLVED or STATUS_AUTO_RESOLVED
		/// </returns>
		public virtual bool IsResolved()
		{
			System.String status = MProperties.GetString(ExcInstance_Constants.STATUS_PROP);
			return ExcInstance_Constants.STATUS_RESOLVED.Equals(status) || ExcInstance_Constants.STATUS_AUTO_RESOLVED.Equals(status);
		}

		public virtual void SetGroupInstance(GroupInstance gpInstance)
		{
			MGpInstance = gpInstance;
		}
		
		public virtual System.String GetKeysForDisplay()
		{
			return MProperties.GetString(ExcInstance_Constants.GROUPKEYS_PROP);
		}

		/// <summary> This method sets the correlation keys display string.
		/// </summary>
		/// <param name="correlationKeys"> A String in the form "keyname:value&#13;keyname2:value2&#13;"
		///  
		/// </param>
		public virtual void  SetKeysForDisplay(System.String correlationKeys)
		{
			MProperties.Set(ExcInstance_Constants.GROUPKEYS_PROP, correlationKeys);
		}
		
		/// <summary> return the group instance of this exception.</summary>
		public virtual GroupInstance GetGroupInstance()
		{
			return MGpInstance;
		}
		
		/// <summary> return message number of the message that matched this exception instance</summary>
		public virtual int GetMessageNum()
		{
			return MProperties.GetInt(ExcInstance_Constants.MSGNO_PROP);
		}
		
		public virtual void  SetMessageNum(int messageNum)
		{
			MProperties.Set(ExcInstance_Constants.MSGNO_PROP, messageNum);
		}
		
		/// <summary> return the group name this exception belongs to.</summary>
		public virtual System.String GetGroupName()
		{
			return MGpInstance == null?null:MGpInstance.GetName();
		}

		public virtual System.String GetCreateTime()
		{
			return TimestampMgr.GetFormattedCreateTime(this.MProperties.GetLong(ExcInstance_Constants.CTIME_PROP));
		}
		
		/// <summary>
		/// Falls back to parsing the field as a time string when GetLong throws a FormatException;
		/// returns -1 only if neither path sets a value.
		/// </summary>
		public virtual long GetCreateTimeUnformatted()
		{
			long CTime = - 1;
			try
			{
				CTime = this.MProperties.GetLong(ExcInstance_Constants.CTIME_PROP);
			}
			catch (System.FormatException)
			{
				System.String info = this.MProperties.GetString(ExcInstance_Constants.CTIME_PROP);
				CTime = TimestampMgr.ConvertToSystemTime(info);
			}
			return CTime;
		}

		public virtual void  SetCreateTime(long createTime)
		{
			MProperties.Set(ExcInstance_Constants.CTIME_PROP, createTime);
		}

		/// <summary> return the id of the group that this exception belongs to.</summary>
		public virtual long GetGroupId()
		{
			return MProperties.GetLong(ExcInstance_Constants.GROUPID_PROP);
		}

		/// <summary>
		/// Type has the form "defnId.templateName", e.g. "42.processTooLongTemplate" gives
		/// "processTooLongTemplate"; a type without a dot is returned whole. A null type throws.
		/// </summary>
		public virtual System.String GetTemplateName()
		{
			System.String typeName = MProperties.GetString(ExcInstance_Constants.TYPE_PROP);
			int index = typeName.IndexOf('.');
			if (index < 0)
				return typeName;
			else
				return BrileRix.System_Mappings.String.substring(typeName, index + 1);
		}
		
		public virtual System.String GetTemplateId()
		{
			return MProperties.GetString(ExcInstance_Constants.TYPE_PROP);
		}
		
		/// <summary>
		/// "42.processTooLongTemplate" gives 42; a type without a dot gives -1. A prefix that is
		/// not a number throws.
		/// </summary>
		public virtual int GetGroupDefnId()
		{
			System.String typeName = MProperties.GetString(ExcInstance_Constants.TYPE_PROP);
			int index = typeName.IndexOf('.');
			if (index < 0)
				return - 1;

			return JInteger.ParseInt(StringSupport.Substring(typeName, 0, index));
		}

		public virtual void  SetTemplateId(System.String templName)
		{
			MProperties.Set(ExcInstance_Constants.TYPE_PROP, templName);
		}
		
		/// <summary> Trigger message will have the format service.operation.Phase
		/// e.g. A1.A1Op.Request
		/// 
		/// </summary>
		/// <returns> the trigger message without its time
		/// 
		/// </returns>
		public virtual System.String GetTriggerMsg()
		{
			// The stored trigger is "svc.op.Phase time"; this returns the part before the first
			// space.
			System.String prop = MProperties.GetString(ExcInstance_Constants.TRIGMSG_PROP);
			int index = prop.IndexOf(' ');
			return index == - 1?prop:StringSupport.Substring(prop, 0, index);
		}
		
		/// <summary>
		/// Takes the text after the first space up to the last '+' or '-', which drops the zone
		/// offset; e.g. "2002-09-03 17:53:10-0600" gives "2002-09-03 17:53:10". Gives "" when there
		/// is no space.
		/// </summary>
		public virtual System.String GetTriggerMsgTime()
		{
			System.String retStr = "";
			System.String prop = MProperties.GetString(ExcInstance_Constants.TRIGMSG_PROP);
			int index = prop.IndexOf(' ');
			if (index != - 1)
			{
				prop = BrileRix.System_Mappings.String.substring(prop, index + 1);
				retStr = StringSupport.Substring(prop, 0, prop.LastIndexOfAny(new char[] {'+', '-'}));
			}
			return retStr;
		}
		
		/// <summary> convert it to the XML file as listed below (NOTICE: no header info!!)
		/// <exception>
		/// 	 <id>112</id>
		/// 	 <correlation-id>41</correlation-id>
		/// 	 <correlation-keys>
		/// 	 	keyName: keyValue&#13;
		/// 	 </correlation-keys>
		/// 	 <type>42.processTooLongTemplate</type>
		/// 	 <priority>SEVERE</priority>
		/// 	 <status>Open</status>
		/// 	 <detectionTime>...</detectionTime>
		/// 	 <annotations ... />
		/// 	 <trigger>service.operation.Request time</trigger>
		/// 	 <explanation>block of text</explanation>
		/// 	 <currentMessage>1</currentMessage>
		/// </exception>
		/// 
		/// </summary>
		public virtual void  ToXML(XMLCreator creator)
		{
			// Writes the holder through a broker on the "Correlation" domain into the creator,
			// with no XML header.
			Broker broker = BrokerFactory.NewInstance(Deployer.EXM_DOMAIN, new XMLConfig(creator));
			broker.Initialize();
			broker.Store(MProperties);
		}

		private static byte[] Xform(System.Xml.XmlElement elem)
		{
			IdentityTransformer it = BrileRix.Xmlaccess.XSLTFactory.NewIdentityTransformer();
			byte[] transformed_DOM = it.TransformToBytes(elem);

			return transformed_DOM;
		}
		
		/// <summary> public static factory method constructing a single ExceptionInstance
		/// from an XML element <b>excElem</b>. This entry point is used when the
		/// output of XPath query against an exception XML document, and is **not**
		/// used when you're instantiating handfuls of objects from a stream such as
		/// an HTTP POST.
		/// </summary>
		/// <param name="excElem">the &lt;exception&gt; element whose subtree is unmarshalling.
		/// </param>
		/// <returns> a new exception instance
		/// 
		/// </returns>
		public static ExcInstanceImpl ParseExcInstance(System.Xml.XmlElement excElem)
		{
			Broker broker = null;
			try
			{
				// The element is run through an identity transform to bytes so that the broker can
				// read it as a stream.
				broker = BrokerFactory.NewInstance(Deployer.EXM_DOMAIN, new XMLConfig(new JByteArrayInputStream(Xform(excElem))));
				broker.Initialize();
			}
			catch (System.Xml.Xsl.XsltException te)
			{
				SLgr.Severe(te.Message);
				return null;
			}

			IJList results = broker.ReadAll("exception");
			// Only the first "exception" record is used; a missing or empty result gives null.
			if (results == null || results.Size() <= 0)
				return null;

			DataHolder excProp = (DataHolder) results.Get(0);

			ExcInstanceImpl excInst = new ExcInstanceImpl(excProp);

			return excInst;
		}
		
		/// <summary> setViewed - true if exception has been viewed. Used by datastore for logic. </summary>	
		public virtual void SetViewed(bool val)
		{
            MViewed = val;
		}
		
		/// <summary> getViewed - true if exception has been viewed. Used by datastore for logic. </summary>	
		public virtual bool GetViewed()
		{
			//gets membervar viewed - true if viewed
            return MViewed;
		}
		
		/// <summary> Trigger message will have the format service.operation.Phase[ETime]
		/// e.g. A1.A1Op.Request 2002-09-03 17:53:10-0600
		/// 
		/// </summary>
		/// <param name="svc">op namespace</param>
		/// <param name="op">op Name</param>
		/// <param name="phase">triggering phase</param>
		/// <param name="trigTime">time in EPOC ms
		/// </param>
		public virtual void  SetTriggerMsg(System.String svc, System.String op, System.String phase, long trigTime)
		{
            // The first letter of phase is upper-cased, e.g. svc "A1", op "A1Op", phase "request"
            // gives "A1.A1Op.Request <time>". An empty or null phase throws.
            MProperties.Set(ExcInstance_Constants.TRIGMSG_PROP, Support.ToString(svc) + "." + Support.ToString(op) + "." + Support.ToString(StringSupport.Substring(phase, 0, 1).ToUpper()) + Support.ToString(BrileRix.System_Mappings.String.substring(phase, 1)) + ' ' + Support.ToString(TimestampMgr.GetFormattedCreateTime(trigTime)));
		}
		
		/// <summary> getStatus - return the status string value for this instance : 
		/// 
		/// </summary>
		/// <returns> "Open"|"Closed"|"Resolved" |"AutoResolved"
		/// 
		/// </returns>
		public virtual System.String GetStatus()
		{
			return MProperties.GetString(ExcInstance_Constants.STATUS_PROP);
		}

		/// <summary> setStatus to the param name
		/// 
		/// </summary>
		/// <param name="status">"Open"|"Closed"|"Resolved" |"AutoResolved"
		/// </param>
		public virtual void  SetStatus(System.String status)
		{
			MProperties.Set(ExcInstance_Constants.STATUS_PROP, status);
		}
		
		/// <summary> adds the annotation to the exception
		/// 
		/// </summary>
		/// <returns> the added Annotation object
		/// 
		/// </returns>
		public virtual Annotation NewAnnotation(System.String note, long cTime, System.String type, System.String user)
		{
			//create a dataholder
			AnnotationImpl anno = new AnnotationImpl(MProperties.AddInstance(ExcInstance_Constants.ANNOS_PROP));
			
			anno.SetNote(note);
			anno.SetTimeStamp(cTime);
			// SetType throws for anything except "system" or "user". Note and timestamp are
			// already written to the holder at that point, and the annotation is not added to
			// MAnnotations.
			anno.SetType(type);
			// The exception ID is copied only when this record already has one.
			if (HasID())
				anno.SetExceptionId(GetID());

			if (user != null)
				anno.SetUser(user);

			AddAnnotation(anno);
			return anno;
		}
		
		private void  AddAnnotation(Annotation annotation)
		{
			if (this.MAnnotations == null)
			{
				this.MAnnotations = new JArrayList();
			}
			MAnnotations.Add(annotation);
		}
		
		/// <summary>
		/// Returns null, not an empty list, when there are no annotations.
		/// </summary>
		public virtual IJList GetAnnotations()
		{
			return MAnnotations;
		}
		
		/// <summary> compares this object to the arg object. comparison is made on the
		/// basis of the detection times of the two exceptions.
		/// </summary>
		/// <param name="o">the object to compare against.
		/// </param>
		/// <returns> a negative number, zero or a positive number as this object's
		/// detection time is less than, equal to or greater than the arg object's.
		/// 
		/// </returns>
		public virtual int CompareTo(System.Object o)
		{
			// Throws InvalidCastException for any object that is not an ExcInstanceImpl. Ordering
			// is by detection time only.
			ExcInstanceImpl compItem = (ExcInstanceImpl) o;
			
			JLong currItemTime = new JLong(this.GetCreateTimeUnformatted());
			JLong itemTime = new JLong(compItem.GetCreateTimeUnformatted());
			return currItemTime.CompareTo(itemTime);
		}
		
		public virtual void  SetExplanation(System.String explanation)
		{
			// Strings longer than 512 (1024 >> 1) characters are cut to 511 characters. A null
			// explanation throws.
			if (explanation.Length > EXPLAIN_PROP_MAXLEN)
				explanation = StringSupport.Substring(explanation, 0, EXPLAIN_PROP_MAXLEN - 1);
			MProperties.Set(ExcInstance_Constants.EXPLAIN_PROP, explanation);
		}
		
		public virtual DataHolder GetDataHolder()
		{
			return MProperties;
		}
		
		public virtual void  SetPriority(System.String prio)
		{
			MProperties.Set(ExcInstance_Constants.PRIO_PROP, prio);
		}
		
		public virtual System.String GetPriority()
		{
			return MProperties.GetString(ExcInstance_Constants.PRIO_PROP);
		}
		
		private void  InitBlock()
		{
			MProperties = null;
			MGpInstance = null;
			MViewed = false;
			MAnnotations = null;
		}
	}
}
