using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.System_Mappings;
using Object = System.Object;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Timerutil {
/// 
/// Define the main structure for Schedule
/// 
	public class ScheduleDef {
		public ScheduleDef() {
			_AP_Init();
		}
	
		/// 
		/// Returns the start time of this.
		/// 
		/// the start time
		/// 
		public virtual ScheduleDate GetStartTime() {
			return MStartTime;
		}
	
		/// 
		/// Returns the stop time of this.
		/// 
		/// the stop time
		/// 
		public virtual ScheduleDate GetStopTime() {
			return MStopTime;
		}
	
		/// 
		/// Returns the patterns in this.
		/// 
		/// the patterns
		/// 
		public virtual SchedulePattern[] GetSchedulePatterns() {
			return MPatterns;
		}
	
		/// 
		/// Returns the duration of this.
		/// 
		/// the duration
		/// 
		public virtual DurationDef GetDuration() {
			return MDuration;
		}
	
		/// 
		/// Returns the description of this.
		/// 
		/// the description
		/// 
		public virtual string GetDescription() {
			return MDescription;
		}
	
		/// 
		/// Returns the timer name of this.
		/// 
		/// the timer name
		/// 
		public virtual QName GetTimerName() {
			return MTimerName;
		}
	
		/// 
		/// Returns the type of this.
		/// 
		/// the type
		/// 
		public virtual int getType() {
			return MType;
		}
	
		/// 
		/// Returns the schedule requests for all patterns.
		/// 
		/// Vector
		/// 
		public virtual JArrayList GetSchedReqs() {
			return MSchedReqs;
		}
	
		/// 
		/// Returns the offset to the next schedule.
		/// 
		/// long.
		/// 
		public virtual long GetSchedOffs() {
			return MSchedOffs;
		}
	
		/// 
		/// Sets new start time to this.
		/// 
		/// new start time
		/// 
		public virtual void SetStartTime(ScheduleDate newStartTime) {
			MStartTime = newStartTime;
		}
	
		/// 
		/// Sets new stop time to this.
		/// 
		/// new stop time
		/// 
		public virtual void SetStopTime(ScheduleDate newEndTime) {
			MStopTime = newEndTime;
		}
	
		/// 
		/// Sets new patterns to this.
		/// 
		/// new patterns
		/// 
		public virtual void SetSchedulePatterns(SchedulePattern[] newPatterns) {
			MPatterns = newPatterns;
		}
	
		/// 
		/// Sets new duration to this.
		/// 
		/// new duration
		/// 
		public virtual void SetDuration(DurationDef newDuration) {
			MDuration = newDuration;
		}
	
		/// 
		/// Validates this.
		/// 
		/// <code>true</code> if this is valid
		/// 
		public virtual void SetValid(bool ok) {
			MValid = ok;
		}
	
		/// 
		/// Sets new description to this.
		/// 
		/// new description
		///
		public virtual void SetDescription(string newDesc) {
			MDescription = newDesc;
		}
	
		/// 
		/// Sets new timer name to this.
		/// 
		/// new timer name
		/// 
		public virtual void SetTimerName(QName tName) {
			MTimerName = tName;
		}
	
		/// 
		/// Sets new schedule requests to this.
		/// 
		/// new list of schedule requets
		/// 
		public virtual void SetSchedRequest(JArrayList reqs) {
			MSchedReqs = reqs;
		}
	
		/// 
		/// Sets new schedule offset to this
		/// 
		/// new list of schedule offset
		/// 
		public virtual void SetSchedOffs(long newOffs) {
			MSchedOffs = newOffs;
		}
	
		/// 
		/// Sets the type to this.
		/// 
		/// 
		public virtual void SetType() {
			/*
			 * decide the type of the schedule from the highest pattern
			 * that is not empty; if that pattern does not contain all
			 * values, the schedule is a one time schedule; otherwise it
			 * is a regular one when an offset can be calculated
			 */
	
			int p = ScheduleUtil.FindNonEmptyPattern(MPatterns);
	
			// Only the day-of-week (7), day-of-month (6) and hour (4) patterns can make the
			// schedule irregular; a lower top pattern is taken as specific.
			bool specificPatterns = true;
			if (p == 7 
				|| p == 6 
				|| p == 4) {
				specificPatterns = MPatterns[p].ContainsAll();
			}
	
			if (!specificPatterns) {
				MType = TimerConsts.CRON_SCHEDULE;
				return;
			}
	
			// The type starts at 1 (one-time / cron) and becomes 2 (regular) only when an offset
			// other than -1 can be calculated.
			MType = TimerConsts.CRON_SCHEDULE;
			int multiple = -1;
	
			// A single value in the top pattern repeats once per unit of the next higher pattern;
			// for example, one value in the hour pattern means once a day, so the step is 1 day.
			if (MPatterns[p].NumValues() == 1) {
				multiple = 1;
				p = SchedulePattern.NextHigherPattern(p);
			} else {
				multiple = MPatterns[p].FindMultiple();
			}
	
			int prevId;
			long schoff;
			if (multiple != -1) {
				schoff = ScheduleUtil.CalcOffset(p, MPatterns, MTimerName);
				if (schoff != -1) {
					MType = TimerConsts.REPEAT_SCHEDULE;
				}
			} else {
				schoff = 0;
				prevId = SchedulePattern.NextLowerPattern(p);
				// With no lower pattern the timer fires every minute and needs no offset.
				if (prevId == -1) {
					// this is 1 minute timer
					schoff = 0;
				} else {
					schoff = ScheduleUtil.CalcOffset(p, MPatterns, MTimerName);
				}
				if (schoff != -1) {
					MType = TimerConsts.REPEAT_SCHEDULE;
				}
			}
		}
	
		/// 
		/// Checks whether this is valid
		/// 
		/// a <code>boolean</code> value
		/// 
		public virtual bool IsValid() {
			return MValid;
		}
	
	
		/// 
		/// Returns a vector of scheduled time request
		/// 
		/// a <code>Vector</code> object
		/// 
		public virtual JArrayList GetRequest() {
			JArrayList reqs = new JArrayList();
	
			long strt = JSystem.CurrentTimeMillis();
	
			// Requests never begin before the configured start time or before the current time,
			// whichever is later.
			if (MStartTime.GetTime() > strt) {
				strt = MStartTime.GetTime();
			}
	
			ScheduleDate start2 = new ScheduleDate(strt, MStartTime.GetTimeZone());
			if (!FindRegularRepeat(reqs, start2, MStopTime, 0L)) {
	            if (!ScheduleUtil.CronScheduleImpl(this) && !CronScheduleImpl())
	            {
	                throw new AgentTimerException("schedule-enoimp", new object[] { MTimerName });
	            }
	            
				// Cron requests always use the offset of the hour pattern, and that offset is stored in
				// MSchedOffs.
				MSchedOffs = ScheduleUtil.CalcOffset(SchedulePattern.HOURS_PATTERN,
					    MPatterns, MTimerName);
				ScheduledTimeRequest req;
				req = GenNextCronRequest(start2, MStopTime, false, MSchedOffs, 0L);
				reqs.Add(req);
			}
	
			return reqs;
		}
	
		/// 
		/// Returns the alert time immediately before the inquiryTime.
		/// 
		/// inquiryTime
		/// alert time immediately before inquiryTime
		/// 
		public virtual ScheduleDate GetPreviousAlert(ScheduleDate inquiryTime) {
			bool trace = SLogger.IsLoggable(Level.FINER);
			ScheduleDate alertTime = null;
	
			alertTime = GetPrevAndNextAlerts(inquiryTime, true);
	
			if (trace) {
				if (alertTime != null) {
					SLogger.Finer("The previous alert realtive to "
							   + inquiryTime + " is " + alertTime);
				} else {
					SLogger.Finer("No previous alert realtive to " 
							   + inquiryTime);
				}
			}
	
			return alertTime;
		}
	
		/// 
		/// Returns the alert time immediately after the inquiryTime.
		/// 
		/// inquiryTime
		/// alert time immediately after inquiryTime
		/// 
		public virtual ScheduleDate GetNextAlert(ScheduleDate inquiryTime) {
			bool trace = SLogger.IsLoggable(Level.FINER);
			ScheduleDate alertTime = null;
	
			alertTime = GetPrevAndNextAlerts(inquiryTime, false);
	
			if (trace) {
				if (alertTime != null) {
					SLogger.Finer("The next alert realtive to "
							   + inquiryTime + " is " + alertTime);
				} else {
					SLogger.Finer("No next alert realtive to " 
							   + inquiryTime);
				}
			}
	
			return alertTime;
		}
	
		private ScheduleDate GetPrevAndNextAlerts(ScheduleDate inquiryTime,
	                                   bool isPrevious) {
			JArrayList scheduleTimes = new JArrayList();
			JArrayList scheduleStops = new JArrayList();
	
			// The far-future sentinel is used as the stop, so the search has no upper limit; a
			// null zone falls back to the default zone.
			JTimeZone stopZone = inquiryTime.GetTimeZone() == null ? 
				JTimeZone.GetDefault() : inquiryTime.GetTimeZone();
			ScheduleDate stopTime 
				= new ScheduleDate(TimerConsts.NEVER_MILLIS, stopZone);
	
			GetScheduledTimes(inquiryTime, stopTime, 
						  scheduleTimes, scheduleStops, 1);
	
			ScheduleDate alert = null;
			
			// Times come back sorted, so the last time at or before the inquiry is the previous
			// alert and the first later one is the next.
			if (scheduleTimes.Size() > 2) {
				ScheduleDate alert1 = null;
				ScheduleDate alert2 = null;
				for (int i = 0; i < scheduleTimes.Size(); i++) {
					ScheduleDate candidate = (ScheduleDate)scheduleTimes.Get(i);
					if (candidate.GetTime() <= inquiryTime.GetTime()) {
						if(alert1==null || candidate.GetTime()>alert1.GetTime())
							alert1 = candidate;
					} else {  // candidate > inquiryTime
						if(alert2==null)
						{
							alert2 = candidate;
							break;
						}
					}
				}
	
				if (isPrevious) {
					alert = alert1;
				} else {
					alert = alert2;
				}
			} else if (scheduleTimes.Size() == 2) { // at most two alerts
				ScheduleDate alert1 = (ScheduleDate)scheduleTimes.Get(0);
				ScheduleDate alert2 = (ScheduleDate)scheduleTimes.Get(1);
				// Both times may be after the inquiry (no previous alert yet) or before it (no
				// next one); a second time equal to the inquiry is taken as the next.
				if (alert1.GetTime() > inquiryTime.GetTime()) {
					alert2 = alert1;
					alert1 = null;
				} else if (alert2.GetTime() < inquiryTime.GetTime()) {
					alert1 = alert2;
					alert2 = null;
				}
				alert = isPrevious ? alert1 : alert2;
			} else if (scheduleTimes.Size() == 1) {
				ScheduleDate candidate = (ScheduleDate)scheduleTimes.Get(0);
	
				if (isPrevious) {
					if (candidate.GetTime() <= inquiryTime.GetTime())
						alert = candidate;
				} else {
					// With a single time, a time equal to the inquiry counts as both previous and
					// next.
					if (candidate.GetTime() >= inquiryTime.GetTime())
						alert = candidate;
				}
			}
	
			return alert;
		}
	
		///
		/// Returns both start and stop dates, in milliseconds.
		///
		/// @param inquiryTime the time which is one boundary condition 
		///        for the list returned
		/// @param starts start date-times of enclosing duration(s)
		/// @param stops  stop date-times of enclosing duration(s)
		/// 
		public virtual void GetEnclosingPeriods(ScheduleDate inquiryTime,
                JArrayList starts,
                JArrayList stops) {
			GetEnclosingPeriods(inquiryTime, starts, stops, false);
		}

		///
		/// Returns both start and stop dates, in milliseconds.
		///
		/// @param inquiryTime the time which is one boundary condition 
		///        for the list returned
		/// @param starts start date-times of enclosing duration(s)
		/// @param stops  stop date-times of enclosing duration(s)
		/// @param isReverseDuration indicates that the alert times are
		///        stop times and the duration is subtracted from 
		///        the stop time to impute the period.
		/// 
		public virtual void GetEnclosingPeriods(ScheduleDate inquiryTime,
			JArrayList starts,
			JArrayList stops, 
			bool isReverseDuration)
        {
			JTimeZone stopZone = inquiryTime.GetTimeZone() == null ? 
				JTimeZone.GetDefault() : inquiryTime.GetTimeZone();
			ScheduleDate stopTime 
				= new ScheduleDate(TimerConsts.NEVER_MILLIS, stopZone);
			if(! isReverseDuration) {
				// we need schedules which begin at or before the inquiry time
				if (MStartTime.GetTime() <= inquiryTime.GetTime()) {
					GetScheduledTimes(inquiryTime, stopTime, starts, stops, 0);
				}
			}
			else {
				// we have to retrieve the alert times of the schedule and
				// subtract the duration (reverse of the forward scheduling
				// logic).
				JArrayList scheduleTimes = new JArrayList();
				JArrayList scheduleStops = new JArrayList();
				GetScheduledTimes(inquiryTime, stopTime, 
							  scheduleTimes, scheduleStops, 1);
	
				for(int n=0; n<scheduleTimes.Size(); n++)
				{
					ScheduleDate sDate = (ScheduleDate)scheduleTimes.Get(n);
					long durationInMillis 
						= MDuration.GetReverseDurationInMillis(sDate);
					ScheduleDate realStartTime 
						= new ScheduleDate(sDate.GetTime() - durationInMillis, 
							sDate.GetTimeZone());
					// The period is open at its start and closed at its stop, so an inquiry
					// exactly at the computed start is not enclosed.
					if (inquiryTime.GetTime() > realStartTime.GetTime()
						&& inquiryTime.GetTime() <= sDate.GetTime())
					{
						// if the realStartTime is before the Timer's startTime,
						// change it to startTime
						if(realStartTime.GetTime() < MStartTime.GetTime())
							realStartTime.SetTime(MStartTime.GetTime());
						AddToSortedReturnList(starts, stops, 
							realStartTime, sDate); 
					}
				}
			}
		}

	
		///
		/// Returns the start alert times and stop alert times for a given period.
		///
		/// @param start a given start time
		/// @param stop a given end time
		/// @param starts store those start alert times within the specified period
		/// @param stops store those stop alert times for those start alert times
		/// 
		public virtual void GetScheduledTimes(ScheduleDate start, 
			ScheduleDate stop, JArrayList starts, JArrayList stops) {
			GetScheduledTimes(start, stop, starts, stops, 
				int.MaxValue);
		}
	
		///
		/// Returns the start alert times and stop alert times for a given period.
		///
		/// @param start a given start time
		/// @param stop a given end time
		/// @param starts store those start alert times within the specified period
		/// @param stops store those stop alert times for those start alert times
		/// @param loopCnt number of loops to perform on this request
		/// 
		public virtual void GetScheduledTimes(ScheduleDate start, ScheduleDate stop,
				JArrayList starts, JArrayList stops, int loopCnt) {
			JTimeZone zn = start.GetTimeZone() == null ? 
				JTimeZone.GetDefault() : start.GetTimeZone();
			ScheduleDate realStart = new ScheduleDate(start.GetTime(), zn);
			JArrayList requests = new JArrayList(); // per the pattern req
			JArrayList scheduleTimes = new JArrayList(); // stores date
			// we may add values to the requests we are using, so we need a temp to  
			// hold the changes we have to make after iteration.   
			JArrayList tmpReqs = new JArrayList();
			JArrayList tmpSchedTimes = new JArrayList();   
			
			if (MStartTime != null && MStartTime.GetTime() > start.GetTime()) {
				realStart.SetTime(MStartTime.GetTime());
				realStart.SetTimeZone(MStartTime.GetTimeZone());
			}
			// No time past the schedule's own stop time is given; the regular requests are still
			// found up to the asked stop, so the alert before realStart can be looked back on, and
			// past the stop time the next and previous alert look back from just after it.
			ScheduleDate askedStop = stop;
			if (MStopTime != null && MStopTime.GetTime() < stop.GetTime()) {
				stop = MStopTime;
			}
	
			if (realStart.GetTime() >= stop.GetTime()) {
				if (loopCnt != 1) {
					return;
				}
				realStart.SetTime(stop.GetTime() + 1);
			}
	
			if (FindRegularRepeat(requests, realStart, askedStop, 0)) {  
				JArrayList tempStarts = new JArrayList();
				JArrayList tempStops = new JArrayList();
				tmpReqs.Clear();
				for (int k = 0; k < requests.Size(); k++) {
					ScheduledTimeRequest req = (ScheduledTimeRequest) requests.Get(k);
					long prevAlert = req.StartTime().GetTime();
					long prev = req.CalcPrevSchedTime(prevAlert);
					// 253402243200000L is the sentinel for "no time"; a request with no earlier
					// occurrence returns it, and no period is built for it.
					if (prev != TimerConsts.NEVER_MILLIS) { // might be ONE_TIME
						ScheduleDate s = new ScheduleDate(prev, MStartTime.GetTimeZone());
						long durationInMillis = MDuration.GetDurationInMillis(s);
						ScheduleDate s2 = new ScheduleDate(s.GetTime() + durationInMillis, MStartTime.GetTimeZone());
	
						// task stop time can not be less than start time
						if (s2.GetTime() >= MStartTime.GetTime()) {
							// With loopCnt 1 (used for the next and previous alert) the end of the
							// period is not checked, so an alert before realStart is still kept
							// even when its period has already ended.
							bool chkEnd = loopCnt != 1;
							if (IsValid(realStart, prev, stop, s2, chkEnd)) {
								// Only multi-pass queries clip a period to realStart..stop;
								// single-pass and look-back callers get the period unclipped.
								if (loopCnt > 1) {
									if (realStart.GetTime() > s.GetTime()) {
										s.SetTime(realStart.GetTime());
									}
									if (stop.GetTime() < s2.GetTime()) {
										s2.SetTime(stop.GetTime());
									}
								}
								tempStarts.Add(s);
								tempStops.Add(s2);
							}
						}
					}   
					// A request whose first alert is already past stop is removed before the main
					// loop, so it cannot add any times.
					if (prevAlert > stop.GetTime()) {
						tmpReqs.Add(req);
					}   
				}
	
				// we don't want to remvoe from a list that we're about to iterate.
				// so we save them to an temp and then remove them
				for (int k = 0; k < tmpReqs.Size(); k++) {
					ScheduledTimeRequest req = (ScheduledTimeRequest) tmpReqs.Get(k); 
					requests.Remove(req);
				}
				tmpReqs.Clear();
	
				for (int i = 0; i < tempStarts.Size(); i++) {
					AddToSortedReturnList(starts, stops, 
					(ScheduleDate) tempStarts.Get(i), (ScheduleDate) tempStops.Get(i));
				}
			} else {
				// Only the cron shapes accepted by ScheduleUtil or by CronScheduleImpl below are
				// supported; anything else throws instead of returning an empty list.
				if (!ScheduleUtil.CronScheduleImpl(this) && !CronScheduleImpl()) {
					throw new AgentTimerException("schedule-enoimp", new object[] { MTimerName });
				}
	
				MSchedOffs = ScheduleUtil.CalcOffset(SchedulePattern.HOURS_PATTERN, MPatterns, MTimerName);
				ScheduledTimeRequest nextReq = GenNextCronRequest(realStart, stop, false, MSchedOffs, 0);
				if (nextReq != null) {
					requests.Add(nextReq);
				}
	
				// a cron schedule that began before the start may still cover it
				ScheduledTimeRequest prevReq = GenPrevCronRequest(realStart, stop, MSchedOffs, 0);
				if (prevReq != null) {
					long prevAlert = prevReq.StartTime().GetTime();
					long nextAlert = TimerConsts.NEVER_MILLIS;
					if (nextReq != null) {
						nextAlert = nextReq.StartTime().GetTime();
					}
					if (prevAlert < nextAlert && prevAlert != TimerConsts.NEVER_MILLIS) {
						ScheduleDate s = new ScheduleDate(prevAlert, MStartTime.GetTimeZone());
						long durationInMillis = MDuration.GetDurationInMillis(s);
						ScheduleDate s2 = new ScheduleDate(s.GetTime() + durationInMillis, MStartTime.GetTimeZone());
	
						// task stop time can not be less than start time
						if (s2.GetTime() >= MStartTime.GetTime()) {
							bool chkEnd = loopCnt != 1;
							if (IsValid(realStart, prevAlert, stop, s2, chkEnd)) {
								if (loopCnt > 1) {
									if (realStart.GetTime() > s.GetTime()) {
										s.SetTime(realStart.GetTime());
									}
									if (stop.GetTime() < s2.GetTime()) {
										s2.SetTime(stop.GetTime());
									}
								}
								AddToSortedReturnList(starts, stops, s, s2);
							}
						}
					}
				}
			}
	
			bool shouldTerminate = false;
			long returnTime = realStart.GetTime();
	
			// for code resuse, we generate the scheduled time request to
			// accomplish this process for each schedule request.
			// so we keep checking the schedule request until the request is far 
			// bevyond the the stop time.
	
			// initialize scheduleTimes with time from each request.
			int sz = requests.Size();
	
			for (int j = 0; j < sz; j++) {
				ScheduledTimeRequest req = (ScheduledTimeRequest) requests.Get(j);
	
				// JIRA 2268 -- default to the first time this request occurs, not when
				// it occurs after the starting actual time
				long startTime = req.StartTime().GetTime();
				
				scheduleTimes.Add(new JDate(startTime));
			}
	
			int loop = 0; // only terminate schedule timer request after loop count is reached
	
			// JIRA 2337 -- look back for a previous schedule from before the start of our query
			// so that we can catch if it covers the time requested
			bool adjustStarts = false;
			// The look-back pass is used only by the enclosing-period query (loopCnt 0) and only
			// when the earlier steps found nothing covering the start.
			if (loopCnt == 0 && starts.Size()==0) {
				adjustStarts = true;
			}
			// The loop runs loopCnt passes, plus one extra pass when adjustStarts is set, so a
			// loopCnt of 0 still makes one look-back pass that keeps only the occurrences whose
			// period already covers realStart.
			while (!shouldTerminate
				 && ((loop < loopCnt
				 || adjustStarts) ? true : false)) {
				// first go through the requests to add matching ones to our vector
				for (int j = 0; j < sz; j++) {
					JDate schedTime = (JDate) scheduleTimes.Get(j);
					ScheduleDate tempDate =
						new ScheduleDate(
							schedTime.GetTime(),
							MStartTime.GetTimeZone());
	
					long durationInMillis =
						MDuration.GetDurationInMillis(new ScheduleDate(tempDate, (JTimeZone) null));
					ScheduleDate stopDate =
						new ScheduleDate(
							tempDate.GetTime() + durationInMillis,
							MStartTime.GetTimeZone());
	
					if (adjustStarts) {
						if (IsValid(realStart, tempDate.GetTime(), stop, stopDate, true)) {
							if (realStart.GetTime() >= tempDate.GetTime()
								&& realStart.GetTime() < stopDate.GetTime()) {
								AddToSortedReturnList(starts, stops, tempDate, stopDate);
							}
						}
					} else {                
						// Outside the look-back pass a stop time is cut at the query stop, so a
						// period never reaches past the range asked for.
						if (stopDate.GetTime() > stop.GetTime()) {
							stopDate.SetTime(stop.GetTime());
						}
						AddToSortedReturnList(starts, stops, tempDate, stopDate);
					}
					
					returnTime = tempDate.GetTime();
				}
	
				// update the start time so there are no redundancies between the
				// pre-existing vector and what we are about to generate
				realStart.SetTime(returnTime);
	
				if (requests.Size() == 0) {
					return;
				}
	
				if (realStart.GetTime() < stop.GetTime()) {
					tmpReqs.Clear();
					tmpSchedTimes.Clear();
					for (int j = 0; j < sz; j++) {
						ScheduledTimeRequest req = (ScheduledTimeRequest) requests.Get(j);
						JDate oldschedTime = (JDate) scheduleTimes.Get(j);
						JDate schedTime = ScheduleUtil.CalcNextAlertTime(this, MType, MSchedOffs, req, oldschedTime);
						
						// A request is dropped once it has no next time, goes past stop, stops
						// advancing, or returns the 253402243200000L sentinel; without the
						// equality test a request that never advances would loop until loopCnt ran
						// out.
						if (schedTime == null
							|| schedTime.GetTime() > stop.GetTime()
							|| schedTime.GetTime() == oldschedTime.GetTime()
							|| schedTime.GetTime() == TimerConsts.NEVER_MILLIS) {
							tmpReqs.Add(req);
							tmpSchedTimes.Add(oldschedTime);
						} else {
							oldschedTime.SetTime(schedTime.GetTime());
						}
					}
					//  removed the items that is no longer in its schedule
					for (int j = 0; j < tmpReqs.Size(); j++) {
						requests.Remove( tmpReqs.Get(j));
						scheduleTimes.Remove( tmpSchedTimes.Get(j));
						sz--;
					}
					loop++;
				} else { // shouldTerminate;
					shouldTerminate = true;
				}
				adjustStarts = false;
			}
		}
	
		private bool IsValid(ScheduleDate curStart, long prevAlert, ScheduleDate stop,
			ScheduleDate eDate, bool ckEnd) {
			bool result = true;
	
			// A period is invalid when its alert comes after both curStart and stop; when ckEnd is
			// set it is also invalid if it ended at or before curStart.
			if (curStart.GetTime() < prevAlert && stop.GetTime() <= prevAlert) {
				result = false;
			} else if (ckEnd) {
				if (curStart.GetTime() >= eDate.GetTime()) {
					result = false;
				}
			}
	
			return result;
		}
	
		// check if this schedule is the cron schedule we implement now
		//
		// we only implelment cron schdule with 1 minute and with 2 consts
		// , one is hour and one is day-of-month, or one is hour and one is
		// day-of-week
		private bool CronScheduleImpl() {
			bool retVal = false;
			SchedulePattern domp = MPatterns[6];
			SchedulePattern dowp = MPatterns[7];
			SchedulePattern hourp = MPatterns[4];
	
			// Needs an hour pattern together with exactly one day-of-month value or exactly one
			// day-of-week value.
			if ( (domp != null 
				   && domp.NumValues() == 1
					 && hourp != null) 
			      || (dowp != null 
				      && dowp.NumValues() == 1
					  && hourp != null)) {
				retVal = true;   
			}
			return retVal;
		}
	
		private void AddToSortedReturnList(JArrayList startList, JArrayList stopList,
			 JDate start, JDate stop) {
			// New entries go before the first strictly later start, so equal starts keep the order
			// they were added in; the start and stop lists stay index-aligned.
			int size = startList.Size();
			bool bAdded = true;
			for (int i = 0; i < size; i++) {
				JDate d = (JDate) startList.Get(i);
				if (d.GetTime() > start.GetTime()) {
					startList.Add(i, start);
					stopList.Add(i, stop);
					bAdded = false;
					break;
				}
			}
	
			if (bAdded) {
				startList.Add(start); 
				stopList.Add(stop);
			}
		}
	
		// if this function returns true, reqs is filled with all the regular
		// requests; otherwise, reqs shoule not be used.
		public virtual bool FindRegularRepeat(JArrayList reqs, ScheduleDate start, 
			ScheduleDate stop, long virtOffs) {
			bool trace = SLogger.IsLoggable(Level.FINER);

			// A type of 0 means it has not been worked out yet; it is worked out once on first use
			// and cached, so changing the patterns later does not reset it.
			if (MType == TimerConsts.UNKNOWN_SCHEDULE) {
				SetType();
			}
	
			if (MType == TimerConsts.CRON_SCHEDULE) {
				return false;
			}
	
			int p = ScheduleUtil.FindNonEmptyPattern(MPatterns);
			int multiple = -1;
	
			if (MPatterns[p].NumValues() == 1) {
				multiple = 1;
				p = SchedulePattern.NextHigherPattern(p);
			} else {
				multiple = MPatterns[p].FindMultiple();
			}
	
			long schedOffs = 0;
			bool retVal = false; // assume no regular pattern
			ScheduledTimeRequest eReq;
	
			if (multiple != -1) {
	
				// we have a regularly repeated request
				retVal = true;
				schedOffs = ScheduleUtil.CalcOffset(p, MPatterns, MTimerName);
				if (schedOffs != -1) {
					eReq = GenOneScheduledRequest(start, stop, SchedulePattern.SClockUnits[p], multiple, schedOffs, virtOffs);
					if (eReq != null) {
						AddToSortedList(reqs, eReq);
					}
				} else {
					retVal = false;
				}
	
			} else {
				if (trace) {
					SLogger.Finer("generating multiple requests for patterns");
				}
				// no multiple in this patterns, so we need to create
				// multiple  requests
				// e.g., every hour from 4 to 7 for 3 times,
				// it will generated pe: 4:0, 4, 0 
				//		   and pe: 5:0, 5, 0 and  pe: 6:0, 6, 0
				int prevId = SchedulePattern.NextLowerPattern(p);
				if (prevId == -1) {
					schedOffs = 0;
				} else {
					schedOffs = ScheduleUtil.CalcOffset(p, MPatterns, MTimerName);
				}
	
				if (schedOffs != -1) {   
					retVal = true;   
					// A non-zero offset is recalculated from the next lower pattern, because each
					// generated request adds its own value's delta from the top pattern.
					if (schedOffs != 0) {
						schedOffs = ScheduleUtil.CalcOffset(prevId, MPatterns, MTimerName);
					}
	
					// One request is made for each value of the top pattern, each repeating once
					// per unit of the next higher pattern.
					SchedulePattern.PatternIterator pi = MPatterns[p].Iterator();
					SchedulePattern pt = MPatterns[p];
					p = SchedulePattern.NextHigherPattern(p);
					while (pi.HasNext()) {
						int p2 = pi.PrimNext();
						long delta = pt.CalcOffset(p2);
						eReq = GenOneScheduledRequest(start, stop, SchedulePattern.SClockUnits[p], 1, delta + schedOffs, virtOffs);
						if (eReq != null) {
							AddToSortedList(reqs, eReq);
						}
					}
				}
			}
			// keep the schedule offset for Timer pattern equality testing
			MSchedOffs = schedOffs;
			return retVal;
		}
	
		private void AddToSortedList(JArrayList reqList, ScheduledTimeRequest curReq) {
			int size = reqList.Size();
	
			bool bAdded = true;
			for (int i = 0; i < size; i++) {
				ScheduledTimeRequest req = (ScheduledTimeRequest) reqList.Get(i);
				if (req.StartTime().GetTime() > curReq.StartTime().GetTime()) {
					reqList.Add(i, curReq);
					bAdded = false;
					break;
				}
			}
	
			if (bAdded) {
				reqList.Add(curReq); 
			}
		}
		
		private ScheduledTimeRequest GenOneScheduledRequest(ScheduleDate start,
			ScheduleDate stop, int interval, int multiple, long schedOffs, long virtOffs) {
			bool trace = SLogger.IsLoggable(Level.FINER);
			ScheduleDate sDate = ScheduleUtil.AdjustStart(this, start, interval, multiple, schedOffs);
			ScheduledTimeRequest  req = null;
	
			req = new ScheduledTimeRequest(sDate, stop, interval, multiple, virtOffs);
	
			if (trace) {
				SLogger.Log(Level.FINER, "Timer {0} creates scheduled time request: {1}",
                       new Object[] { MTimerName, req.ToString() });
			}
	
			// A request that starts after stop is kept only when the period of its previous
			// occurrence still covers start; otherwise null is returned.
			if (sDate.CompareTo(stop) > 0) {
				long prevAlert = req.CalcPrevSchedTime(req.StartTime().GetTime());
				long durationInMillis =
					MDuration.GetDurationInMillis(
						new ScheduleDate(prevAlert, MStartTime.GetTimeZone()));
				long stopTime = prevAlert + durationInMillis;
				if (start.GetTime() >= prevAlert && start.GetTime() < stopTime) {
					// let this thru
				} else {
					if (trace) {
						SLogger.Log(Level.FINER, "adjusted start time for timer is beyond the stop time");
					}
					req = null;
				}
			}
	
			return req;
		}
	
		public virtual ScheduledTimeRequest GenNextCronRequest(JDate schedTime,
				JDate stopTime,
				bool after,
				long schedOffs,
				long virtOffs) {
			JDate d = ScheduleUtil.GetCronSchedTime(this, schedTime, stopTime, after, schedOffs);
			// The sentinel means there is no such cron time, and null is returned for it.
			return d.GetTime() == TimerConsts.NEVER_MILLIS ? null
				 : new ScheduledTimeRequest(d, virtOffs);
		}
	
		public virtual ScheduledTimeRequest GenPrevCronRequest(JDate schedTime,
				JDate stopTime,
				long schedOffs,
				long virtOffs) {
			JDate d = ScheduleUtil.GetCronSchedTime(this, schedTime, stopTime, false, schedOffs, -1);
			return d.GetTime() == TimerConsts.NEVER_MILLIS ? null
				 : new ScheduledTimeRequest(d, virtOffs);
		}
	
		/// 
		/// toXML().
		/// 
		/// 
		/// 
		/// 
		/// 
		public virtual string ToXML() {
			return ToXML(false);
		}
	
		/// 
		/// toXML().
		/// 
		/// 
		/// 
		/// 
		/// 
		public virtual string ToXML(bool showAPNamespace) {
			global::System.Text.StringBuilder s = new global::System.Text.StringBuilder();
			StringBuilder.append(s, "<ap:" + "schedule");
			if (showAPNamespace) {
				StringBuilder.append(s, " xmlns:ap='" 
									 + "http://namespace.brilerix.com/amf" + "'");
			}
			StringBuilder.append(s, ">\n");
			
			// Description
			if (GetDescription() != null) {
				StringBuilder.append(s, "<ap:" + "description" + ">");
				XMLCreator.AppendText(s, GetDescription());
				StringBuilder.append(s, "</ap:" + "description" + ">\n");
			}
			
			// Start Time
			if (GetStartTime() != null) {
				StringBuilder.append(s, "<ap:" + "startTime" + ">");
				StringBufferSupport.Append(s, GetStartTime());
				StringBuilder.append(s, "</ap:" + "startTime" + ">\n");
			}
			
			// Stop Time
			if (GetStopTime() != null) {
				StringBuilder.append(s, "<ap:" + "stopTime" + ">");
				StringBufferSupport.Append(s, GetStopTime());
				StringBuilder.append(s, "</ap:" + "stopTime" + ">\n");
			}
			
			// List of Patterns
			SchedulePattern[] pats = GetSchedulePatterns();
			if (pats != null && pats.Length > 0) {
				for (int i = 0; i < pats.Length; i++) {
					SchedulePattern pat = pats[i];
					if (pat != null) {
						StringBuilder.append(s, pat.ToXML());
					}
				}
			}
	
			// Duration
			if (GetDuration() != null) {
				StringBuilder.append(s, GetDuration().ToXML());
			}
			
			StringBuilder.append(s, "</ap:" + "schedule" + ">\n");
			return s.ToString();
		}
	
		private static readonly string CLASS_NAME = "com.brilerix.agent.timerutil"
			+ "." + CLASS_LOCAL;
		private static Logger SLogger
			= Logger.GetLogger(CLASS_NAME);

		private const string CLASS_LOCAL = "ScheduleDef";
		
		private ScheduleDate MStartTime;
		private ScheduleDate MStopTime;
		private SchedulePattern[] MPatterns;
		private DurationDef MDuration;
		private string MDescription;
		private bool MValid;
		private QName MTimerName;
		private int MType;
		private long MSchedOffs;
		private JArrayList MSchedReqs; // scheduled requests
		
		private void _AP_Init() {
			MStartTime = new ScheduleDate(0L, (JTimeZone) null);
			// The stop time defaults to the far-future sentinel, so the schedule has no end unless
			// a stop time is set.
			MStopTime = new ScheduleDate(TimerConsts.NEVER_MILLIS, (JTimeZone) null);
			// There are eight pattern slots; index 4 is the hour, 6 is the day of month and 7 is
			// the day of week.
			MPatterns = new SchedulePattern[8];
			MDuration = new DurationDef();
			MDescription = "";
			MValid = false;
			MTimerName = null;
			MType = TimerConsts.UNKNOWN_SCHEDULE;
			MSchedOffs = 0L;
			MSchedReqs = new JArrayList();
		}
	}
} // com.brilerix.agent.timerutil 
