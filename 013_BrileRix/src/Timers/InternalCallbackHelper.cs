/*
 * Adapts an InternalCallback to timer alerts: TimerAlert only records the scheduled time and
 * returns 1, and a later Run passes the timer name and that recorded time to the callback. A Run
 * before any alert passes a null time.
 */
using BrileRix.Xmlaccess.Xml;
using BrileRix.Timerutil;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Security;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Wsutility;
using BrileRix.AgentNS;
using BrileRix.Logging;
namespace BrileRix.Timers
{
using BrileRix.Instruments;
	public class InternalCallbackHelper : TimerAlert, IRunnable
	{
		internal XMLDateTimeFormat Xmf;
		private static Logger SLogger;
		private static int SGeneratedCount;
		private static object SGeneratedLock;
		private InternalCallback MCallbackObj;
		private QName MTimerName;
		private JDate MLastAlert;
		internal InternalCallbackHelper( QName tName, InternalCallback dcb)
		{
			_AP_Init();
			MCallbackObj = dcb;
			MTimerName = tName;
		}
		/// <summary>
		/// The counter is static and incremented under a shared lock, so each call across all
		/// helpers in the process gets a distinct number appended to the timer's full name.
		/// </summary>
		public virtual string GenerateId()
		{
			int cnt;
			lock(SGeneratedLock)
			{
				cnt = SGeneratedCount++;
			}
			return MTimerName.GetFullname() + JInteger.ToString(cnt);
		}
		public virtual int TimerAlert( string timerId, JDate scheduledTime)
		{
			bool isLoggable = SLogger.IsLoggable(Level.FINER);
			if(isLoggable)
			{
				SLogger.Finer(timerId + " internal callback timer alert @ "
										+ Xmf.SimpleFormat(scheduledTime));
			}
			MLastAlert = scheduledTime;
			return 1;
		}
		public virtual void Run()
		{
			MCallbackObj.Call(MTimerName, MLastAlert);
		}
		static InternalCallbackHelper()
		{
			SLogger = Logger.GetLogger("com.brilerix.agent.timers."+
									      "InternalCallbackHelper");
			SGeneratedCount = 0;
			SGeneratedLock = new object();
		}
		private void _AP_Init()
		{
			Xmf = new XMLDateTimeFormat();
		}
	}
}
