/*
 * Combines several ScheduleDef children into one schedule and answers the same queries they do by
 * asking every child in the order added and merging the answers. Conjunction ops 0 and 3 take the
 * same path; any other op value makes each query throw AgentTimerException with "comp-op-notimp"
 * and the op's name from XMLScheduleParser.VALID_CONJUNCTION_ELEMENT. Since MConjunctionOp starts
 * at 0, a new object queries its children unless SetConjunctionOp changes it. Periods and times
 * are appended into caller-owned lists, while alerts are reduced to a single latest or earliest
 * date.
 */
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
namespace BrileRix.Timerutil
{
	/// <summary>
	/// This is the scheduling logic behind an object representation of all
	/// the scheduling elements in a time-map.
	/// </summary>
	public class CompoundScheduleDef
	{
		private const int CONJUNCTION_TYPE_OR = 0;
		private const int CONJUNCTION_TYPE_NOT = 3;

		/// <summary>
		/// Only stored and returned here; no scheduling method reads it.
		/// </summary>
		private int MType;
		private int MConjunctionOp;
		/// <summary>
		/// Children in insertion order, which is the order their results are appended.
		/// </summary>
		private JArrayList MScheduleDefs;

	

		public CompoundScheduleDef() 
		{
			_AP_Init();
		}

		public virtual void SetType(int newType) {
			MType = newType;
		}

		public virtual void SetConjunctionOp(int op) 
		{
			MConjunctionOp = op;
		}

		public virtual void AddASchedule(ScheduleDef sched)
		{
			MScheduleDefs.Add(sched);
		}

		public virtual int getType() {
			return(MType);
		}

		public virtual int GetConjunctionOp() 
		{
			return(MConjunctionOp);
		}

		public virtual int GetScheduleCount()
		{
			return(MScheduleDefs.Size());
		}

		/// <summary>
		/// An out-of-range index yields null rather than an exception, so callers must null-check.
		/// </summary>
		public virtual ScheduleDef GetSchedule(int index)
		{
			if (index < 0 || index >= MScheduleDefs.Size()) 
			{
				return(null);
			} 
			return((ScheduleDef)(MScheduleDefs.Get(index)));
		}

		/// <summary>
		/// Neither clears nor sorts starts and stops, so they hold whatever the caller passed in
		/// plus each child's entries in child order.
		/// </summary>
		public virtual void GetScheduledTimes(ScheduleDate start, ScheduleDate stop, JArrayList starts, JArrayList stops)
		{
			if (MConjunctionOp == CONJUNCTION_TYPE_OR || MConjunctionOp == CONJUNCTION_TYPE_NOT) 
			{
				for (int i = 0; i < MScheduleDefs.Size(); i++) 
				{
					ScheduleDef schedule = (ScheduleDef)((BaseList)MScheduleDefs).Get(i);
					schedule.GetScheduledTimes(start, stop, starts, stops);
				} 
			}
			else 
			{
				throw new AgentTimerException("comp-op-notimp", new object[] {XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]});
			}
		}

		/// <summary>
		/// Delegates with isReverseDuration set to false.
		/// </summary>
		public virtual void GetEnclosingPeriods(ScheduleDate inquiryTime, JArrayList starts, JArrayList stops)
		{
			GetEnclosingPeriods(inquiryTime, starts, stops, false);
		}

		public virtual void GetEnclosingPeriods(ScheduleDate inquiryTime, JArrayList starts, JArrayList stops, bool isReverseDuration)
		{
			if (MConjunctionOp == CONJUNCTION_TYPE_OR || MConjunctionOp == CONJUNCTION_TYPE_NOT) 
			{
				for (int i = 0; i < MScheduleDefs.Size(); i++) 
				{
					ScheduleDef schedule = (ScheduleDef)((BaseList)MScheduleDefs).Get(i);
					schedule.GetEnclosingPeriods(inquiryTime, starts, stops, isReverseDuration);
				} 
			}
			else 
			{
				throw new AgentTimerException("comp-op-notimp", new object[] {XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]});
			}
		}

		/// <summary>
		/// Keeps the latest non-null child answer: children giving 10:00, null and 09:30 yield
		/// 10:00. The strict comparison keeps the first of equal times, and no children gives null.
		/// </summary>
		public virtual ScheduleDate GetPreviousAlert(ScheduleDate inquiryTime)
		{
			ScheduleDate prevAlert = null;
			if (MConjunctionOp == CONJUNCTION_TYPE_OR || MConjunctionOp == CONJUNCTION_TYPE_NOT) 
			{
				for (int i = 0; i < MScheduleDefs.Size(); i++) 
				{
					ScheduleDef schedule = (ScheduleDef)((BaseList)MScheduleDefs).Get(i);
					ScheduleDate newPrevAlert = schedule.GetPreviousAlert(inquiryTime);
					if (newPrevAlert != null) 
					{
						if (prevAlert == null || prevAlert.GetTime() < newPrevAlert.GetTime()) 
						{
							prevAlert = newPrevAlert;
						}
					}
				} 
			}
			else 
			{
				throw new AgentTimerException("comp-op-notimp", new object[] {XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]});
			}
			return(prevAlert);
		}

		/// <summary>
		/// Keeps the earliest non-null child answer; for 10:00 and 09:30 the result is 09:30, and
		/// an empty list returns null.
		/// </summary>
		public virtual ScheduleDate GetNextAlert(ScheduleDate inquiryTime)
		{
			ScheduleDate nextAlert = null;
			if (MConjunctionOp == CONJUNCTION_TYPE_OR || MConjunctionOp == CONJUNCTION_TYPE_NOT) 
			{
				for (int i = 0; i < MScheduleDefs.Size(); i++) 
				{
					ScheduleDef schedule = (ScheduleDef)((BaseList)MScheduleDefs).Get(i);
					ScheduleDate newNextAlert = schedule.GetNextAlert(inquiryTime);
					if (newNextAlert != null) 
					{
						if (nextAlert == null || nextAlert.GetTime() > newNextAlert.GetTime()) 
						{
							nextAlert = newNextAlert;
						}
					}
				} 
			}
			else 
			{
				throw new AgentTimerException("comp-op-notimp", new object[] {XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]});
			}
			return(nextAlert);
		}


		/// <summary>
		/// Creating the list here lets queries run with no children without a null check.
		/// </summary>
		private void _AP_Init()
		{
			MScheduleDefs = new JArrayList();
		}
	}
}
