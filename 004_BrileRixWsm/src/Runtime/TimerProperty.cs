namespace BrileRix.Wsm.Runtime
{
	using BrileRix.Framework;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Wsm.Model;


	/// <summary>A TimerProperty de facto contains a boolean that indicates whether
	/// or not the result of the evaluation of a condition i.e. boolean
	/// expression that is required to be true for the timer to be started.
	/// The boolean that is used for this is the boolean value that is contained
	/// in the ComputedContextProperty class.
	/// </summary>
	public class TimerProperty : ComputedContextProperty
	{
		private const byte PENDING = 0;
		private const byte RUNNING = 1;
		private const byte EXPIRED = 2;

		/// <summary>Property type code of a timer property</summary>
		private const int TYPE_TIMER = 3;

		private static BrileRix.Logging.Logger Lgr;

		/// <summary>The task scheduled to fire when the timer expires.</summary>
		private TimerProperty.TimeoutTask TheTimeoutTask;

		/// <summary>0 - PENDING, 1 - RUNNING, 2 - EXPIRED</summary>
		internal byte State;

		/// <summary>TimerProperty constructor.</summary>
		/// <param name="_app">specifies Application</param>
		/// <param name="_cpDef">specifies contextPropertyDef</param>
		public TimerProperty( Application _app, ContextPropertyDef _cpDef ) : base( _app, _cpDef )
		{
			// A new timer starts out pending and holds a FALSE value.
			SetValue( JBoolean.FALSE );
		}

		/// <summary>Called when this property has timed out.
		/// </summary>
		protected internal virtual void TimerHasExpired()
		{
			TimerPropertyDef tpDef = ( TimerPropertyDef )CpDef;
			Lgr.Fine( "*** Timer " + Support.ToString( tpDef.GetFullName() ) + " has Expired *** (FIXME - WRONG TASK!!!!)" );
			// Dependents are told only after the state is set to expired, so when they re-evaluate
			// they see the timer as expired.
			State = EXPIRED;
			DependencyHasChanged();
		}

		public virtual void CancelTimer()
		{
			TimerPropertyDef tpDef = ( TimerPropertyDef )CpDef;
			switch ( State )
			{
				case PENDING:
					Lgr.Fine( "Timer " + Support.ToString( tpDef.GetFullName() ) + " was never started and so cannot be canceled" );
					break;

				case RUNNING:
					// Cancelling does not move the state back, so the timer stays RUNNING and
					// cannot be restarted by EvaluationComplete.
					TheTimeoutTask.Cancel();
					Lgr.Fine( "Timer " + Support.ToString( tpDef.GetFullName() ) + " has been canceled" );
					break;

				case EXPIRED:
					Lgr.Fine( "Timer " + Support.ToString( tpDef.GetFullName() ) + " has already expired and so cannot be canceled" );
					break;
			}
		}

		/// <summary>Start the timer if the rule evaluated to TRUE and the timer is
		/// still pending; otherwise do nothing.
		/// </summary>
		protected internal override void EvaluationComplete( object result )
		{
			TimerPropertyDef tpDef = ( TimerPropertyDef )CpDef;
			SetValue( result );
			Lgr.Fine( "Timer " + Support.ToString( tpDef.GetFullName() ) + " Expression '" + Support.ToString( tpDef.GetExpression() ) + "' evaluates to " + Support.ToString( base.GetValue() ) );
			if ( GetValueAsBoolean() )
			{
				switch ( State )
				{
					// A timer is only ever scheduled from the pending state, so it fires at most
					// once per property.
					case PENDING:
						long timeout = tpDef.GetDurationMsec();

						TheTimeoutTask = new TimerProperty.TimeoutTask( this );
						// The state is set to running before the task is scheduled, so a
						// re-evaluation that happens during scheduling does not start a second
						// task.
						State = RUNNING;
						Lgr.Fine( "  Schedule " + Support.ToString( tpDef.GetFullName() ) + " Timeout for " + timeout + " milliseconds" );
						App.GetAppDef().GetExceptionEngine().GetTimer().Schedule( TheTimeoutTask, timeout );
						break;

					case RUNNING:
						Lgr.Fine( "  Timer " + Support.ToString( tpDef.GetFullName() ) + " IS ALREADY RUNNING" );
						break;

					case EXPIRED:
						Lgr.Fine( "  Timer " + Support.ToString( tpDef.GetFullName() ) + " HAS ALREADY EXPIRED" );
						break;
				}
			}
			else
			{
				Lgr.Fine( "Timer Expression FALSE; do nothing" );
			}
		}

		public override object GetValue()
		{
			// The value seen by readers is the state name, not the stored boolean. Any state
			// outside the three known ones gives null.
			switch ( State )
			{
				case PENDING:
					return "pending";

				case RUNNING:
					return "running";

				case EXPIRED:
					return "expired";
			}
			return null;
		}

		public override string GetValueAsString()
		{
			// This throws if the state is unknown, because GetValue then returns null.
			return GetValue().ToString();
		}

		public override int getType()
		{
			return TYPE_TIMER;
		}

		static TimerProperty()
		{
			Lgr = BrileRix.Logging.Logger.GetLogger( "com.brilerix.wsm.runtime.TimerProperty" );
		}

		internal class TimeoutTask : JTimerTask
		{
			private TimerProperty _AP_this;

			public TimeoutTask( TimerProperty _AP_this )
			{
				this._AP_this = _AP_this;
			}

			public override void Run()
			{
				_AP_this.TimerHasExpired();
			}
		}
	}
}
