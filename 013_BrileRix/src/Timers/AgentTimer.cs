using System;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;

namespace BrileRix.Timers {
	/// <summary>
	/// 	This interface defines the basic functionality required for a cron service -- set, cancel, and check
	/// 	timers.
	/// </summary>
	public interface AgentTimer {
		/// <summary>
		/// Schedules the timer described by the request; the id given to CancelTimer and CheckTimer
		/// names the timer set here.
		/// </summary>
		void SetTimer(TimerRequest req);
		void CancelTimer(String id);
		/// <summary>
		/// Returns a long for the named timer; the shown contract does not fix its unit or its
		/// value for an unknown id.
		/// </summary>
		long CheckTimer(String id);
		/// <summary>
		/// Redeclared here so timer implementations state their own equality.
		/// </summary>
		bool Equals(Object agentTimer);
	}
	
	/// <summary>
	/// 	Basic alert interface of timer.
	/// </summary>
	public interface TimerAlert : Framework.Lang.IRunnable {
		/// <summary>
		/// 		Called on the scheduled time to let the alert code handle the timer being triggered.
		/// </summary>
		int TimerAlert(String timerId, JDate scheduledTime);
	}

	/// <summary>
	/// 	A variant of the TimerAlert interface that works with a Context.
	/// </summary>
	public interface ContextTimerAlert : TimerAlert, Framework.Lang.IRunnable {
		/// <summary>
		/// 		Alert the Context used for this timer.
		/// </summary>
		int TimerAlert(String timerId, JDate scheduledTime, BrileRix.AgentNS.Context cxt);
	}

	/// <summary>
	/// Callback interface for the timers service.
	/// </summary>
	public interface InternalCallback {
		void Call(QName timerName, JDate alertTime);
	}

	/// <summary>
	/// Interface for callbacks that are passed in as scheduled tasks.
	/// </summary>
	public interface DelayedCallback {
		/// <summary>
		/// Receives the agent context when the delayed task runs, unlike InternalCallback, which
		/// gets the timer name and alert time.
		/// </summary>
		void Call(BrileRix.AgentNS.Context context);
	}
}
