namespace BrileRix.Wsm.Runtime
{
	using System;
	using BrileRix.Framework;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Wsm.Model;


	/// <summary>An instance of a MsgCxtProperty that is used for expressions used for
	/// message matching.  This variable can hold select properties
	/// of the messages seen so far at this endpoint, such as "count", "time", "sender"
	/// and whether a message has arrived.
	/// </summary>
	public class InternalContextProperty : MsgCxtProperty
	{
		/// <summary>Internal property type: number of messages seen</summary>
		private const int T_COUNT = 0;
		/// <summary>Internal property type: whether a message has been seen</summary>
		private const int T_NEW = 1;
		/// <summary>Internal property type: arrival time of the last message</summary>
		private const int T_TIME = 2;
		/// <summary>Internal property type: sender of the last message</summary>
		private const int T_SENDER = 3;

		private static BrileRix.Logging.Logger Lgr;

		/// <summary></summary>
		/// <param name="_app"></param>
		/// <param name="_cpDef"></param>
		public InternalContextProperty( Application _app, ContextPropertyDef _cpDef ) : base( _app, _cpDef )
		{
			InternalContextPropertyDef ipDef = ( InternalContextPropertyDef )_cpDef;
			// Properties that must always have a value are evaluated straight away, so their first
			// read does not depend on a message having arrived.
			if ( ipDef.AlwaysHasValue() )
			{
				Evaluate();
			}
		}

		/// <summary>Get the value of this property.  If not yet calculated, call Evaluate to
		/// calculate the value
		/// </summary>
		/// <returns> value
		/// </returns>
		public override object GetValue()
		{
			if ( !HasValue() )
				Evaluate();
			return base.GetValue();
		}

		/// <summary>Evaluate the expression for this property, resolving the dependencies.</summary>
		public override void Evaluate()
		{
			InternalContextPropertyDef ipDef = ( InternalContextPropertyDef )CpDef;
			object val = null;
			// Every internal property reads the message property of the same context and phase,
			// looked up by its generated name.
			String msgName = MsgCxtPropertyDef.GenMsgPropertyName( ipDef.GetContextDef(), ipDef.GetPhase() );
			MsgCxtProperty msgProp = ( MsgCxtProperty )App.GetContextProperty( msgName );

			int count;
			BrileRix.Framework.Util.IJIterator it;
			MsgCxtProperty prop;

			switch ( ipDef.GetInternalPropType() )
			{
				case T_NEW:
					// "new" is false until at least one message has been counted.
					val = ( msgProp == null || msgProp.GetCount() <= 0 ) ?
							JBoolean.FALSE : JBoolean.TRUE;
					break;
				case T_TIME:
					// The time stays null until a message has arrived, so a reading of zero is
					// never reported as an arrival time.
					if ( msgProp != null && msgProp.GetCount() > 0 )
						val = new JLong( msgProp.GetArrivalTime() );
					break;
				case T_SENDER:
					// The sender stays null while the message property does not exist.
					if ( msgProp != null )
						val = msgProp.GetSender();
					break;
				case T_COUNT:
					// The count is the sum over all message properties this property depends on.
					// For example, counts of 2 and 3 give 5.
					count = 0;
					if ( ( Dependencies != null ) )
					{
						it = Dependencies.Iterator();
						while ( it.HasNext() )
						{
							prop = ( MsgCxtProperty )it.Next();
							count += prop.GetCount();
						}
					}
					val = new JInteger( count );
					break;
			}
			SetValue( val );
			Lgr.Fine( "'" + Support.ToString( GetQualifiedName() ) + "' evaluates to '" + Support.ToString( base.GetValue() ) + "'" );
		}

		public override void ForceDependencySearch()
		{
			InternalContextPropertyDef ipDef = ( InternalContextPropertyDef )CpDef;
			if ( ipDef.GetInternalPropType() != T_COUNT )
			{
				// case where msg property is needed to evaluate, e.g. 'new'
				base.ForceDependencySearch();
				return;
			}
			// Count properties clear the found flag instead of searching, so their dependencies
			// are looked for again later.
			AllDependenciesFound = false;
		}

		static InternalContextProperty()
		{
			Lgr = BrileRix.Logging.Logger.GetLogger( "com.brilerix.wsm.runtime.InternalContextProperty" );
		}
	}
}
