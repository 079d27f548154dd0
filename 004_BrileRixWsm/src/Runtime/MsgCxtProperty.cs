namespace BrileRix.Wsm.Runtime
{
	using System;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Util.Text;
	using BrileRix.Wsm.Model;
	using BrileRix.Xmlaccess;

	public class MsgCxtProperty : ContextProperty
	{
		private static BrileRix.Logging.Logger Lgr;

		/// <summary>The number of messages seen since last initialization.</summary>
		internal int MMsgCount;

		/// <summary>The arrival time of the last message seen.</summary>
		internal long MArrivalTime;

		/// <summary>Indicates the URN of the node, set if message logging
		/// is enabled. Required to create a detail link</summary>
		internal String MLogAddress;

		/// <summary>The sender of the last message</summary>
		internal String MSender;

		public MsgCxtProperty( Application _app, ContextPropertyDef _cpDef ) : base( _app, _cpDef )
		{
			_AP_Init();
		}

		/// <summary>True if the last message seen must be logged
		/// </summary>
		public virtual bool HasLogAddress()
		{
			return ( ( MLogAddress != null ) && ( MLogAddress.Length > 0 ) );
		}

		/// <summary>Get the the address where this message is logged.  It is a URN.
		/// </summary>
		/// <returns>log address</returns>
		public virtual string GetLogAddress()
		{
			return MLogAddress;
		}

		/// <summary>Set the the address where this message is logged.
		///
		/// </summary>
		/// <param name="logAddress">the URN of the log address
		/// </param>
		public virtual void SetLogAddress( string logAddress )
		{
			MLogAddress = logAddress;
		}

		/// <summary>Get the sender of the message</summary>
		/// <returns>sender of last message received</returns>
		public virtual string GetSender()
		{
			return MSender;
		}

		/// <summary>Returns the 'phase' (non-resolved) name of the property
		/// </summary>
		public virtual string GetPhase()
		{
			IMsgProperty crCpDef = ( IMsgProperty )GetContextPropertyDef();
			return crCpDef.GetPhase();
		}

		/// <summary>Returns the 'phase#' (non-resolved) name of the property
		/// </summary>
		public virtual int GetPhaseCode()
		{
			IMsgProperty crCpDef = ( IMsgProperty )GetContextPropertyDef();
			return crCpDef.GetPhaseCode();
		}

		/// <summary>get logical service name</summary>
		public virtual string GetServiceName()
		{
			IMsgProperty crCpDef = ( IMsgProperty )GetContextPropertyDef();
			return crCpDef.GetServiceName();
		}

		/// <summary>get logical Operation Name</summary>
		public virtual string GetOperationName()
		{
			IMsgProperty crCpDef = ( IMsgProperty )GetContextPropertyDef();
			return crCpDef.GetOperationName();
		}

		/// <summary>Get the name of the message at this endpoint to which this
		/// message context property applies
		/// </summary>
		public virtual string GetMessageName()
		{
			MsgCxtPropertyDef crCpDef = ( MsgCxtPropertyDef )GetContextPropertyDef();
			return crCpDef.GetMessageName();
		}

		/// <summary>Return the most recent message in the form of a DocumentInstance</summary>
		public virtual DocumentInstance GetDocumentInstance()
		{
			return ( DocumentInstance )GetValue();
		}

		/// <summary>Get the arrival time of the last message seen</summary>
		public virtual long GetArrivalTime()
		{
			return MArrivalTime;
		}

		/// <summary>Get the count of messages seen since last initialization.</summary>
		public virtual int GetCount()
		{
			return MMsgCount;
		}

		public override bool HasValue()
		{
			// A property that only holds a log address still counts as having a value, because
			// SetValue drops a logged message body but keeps its address.
			return ( base.HasValue() || ( MLogAddress != null ) );
		}

		/// <summary>Set a new message value for this property</summary>
		public virtual void SetValue( MsgBundle _value )
		{
			bool debug = Lgr.IsLoggable( Level.FINER );
			// A null bundle clears only the stored document; the count, arrival time, sender and
			// log address all keep their previous values.
			if ( _value == null )
			{
				base.SetValue( null );
				return;
			}

			base.SetValue( _value.GetMsgDocument() );
			// The count rises by one for every non-null bundle, whether or not the message is
			// later logged. For example, three calls give a count of 3.
			MMsgCount++;
			MArrivalTime = _value.GetMsgArrTime();
			MSender = _value.GetSender();
			MLogAddress = _value.GetMsgLogAddr();
			if ( debug )
			{
				object [] logParams = new object [] {
					JInteger.ToString( MMsgCount ),
					TimestampMgr.GetFormattedCreateTime( MArrivalTime ),
					( MSender == null ? "<none>" : MSender ),
					( MLogAddress == null ? "<none>" : MLogAddress ) };
				Lgr.Log( Level.FINER, "setting message value, count: {0} arrival time: {1} sender: {2} logAddr: {3}", logParams );
			}
			// Dependents are told about the change while the document is still set, so they can
			// read it before a logged message is dropped.
			DependencyHasChanged();

			// a logged message is not kept in memory
			if ( HasLogAddress() )
			{
				base.SetValue( null );
			}
		}

		static MsgCxtProperty()
		{
			Lgr = BrileRix.Logging.Logger.GetLogger( "com.brilerix.wsm.runtime.MsgCxtProperty" );
		}

		private void _AP_Init()
		{
			MMsgCount = 0;
			MArrivalTime = 0L;
			MLogAddress = null;
			MSender = null;
		}
	}
}
