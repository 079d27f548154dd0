using BrileRix.Framework.Util;

namespace BrileRix.Timerutil
{
    /// <summary>
    /// Combines several schedules. Only the disjunction operators (0 and 3) are implemented; any
    /// other operator makes every query throw "comp-op-notimp".
    /// </summary>
    public class CompoundScheduleDef
    {
        private const int DISJUNCTION_OP = 0;

        private const int INCLUSIVE_DISJUNCTION_OP = 3;

        private int MType;
        
        private int MConjunctionOp;
        
        private JArrayList MScheduleDefs;
        
        public CompoundScheduleDef()
        {
            _AP_Init();
        }
        
        public virtual void SetType(int newType)
        {
            this.MType = newType;
        }
        
        public virtual void SetConjunctionOp(int op)
        {
            this.MConjunctionOp = op;
        }

        public virtual void AddASchedule(ScheduleDef sched)
        {
            this.MScheduleDefs.Add(sched);
        }
        
        public virtual int getType()
        {
            return MType;
        }
        
        public virtual int GetConjunctionOp()
        {
            return MConjunctionOp;
        }
        
        public virtual int GetScheduleCount()
        {
            return MScheduleDefs.Size();
        }

        public virtual ScheduleDef GetSchedule(int index)
        {
            if ((index < 0) || (index >= MScheduleDefs.Size()))
            {
                return null;
            }
            return (ScheduleDef) MScheduleDefs.Get(index);
        }
        
        /// <summary>
        /// Each schedule appends its times to the shared starts and stops lists, in schedule order,
        /// so the lists are neither sorted nor deduplicated across schedules.
        /// </summary>
        public virtual void GetScheduledTimes(ScheduleDate start, ScheduleDate stop, BrileRix.Framework.Util.JArrayList starts, BrileRix.Framework.Util.JArrayList stops)
        {
            if ((MConjunctionOp == DISJUNCTION_OP) || (MConjunctionOp == INCLUSIVE_DISJUNCTION_OP))
            {
                for (int s = 0; s < MScheduleDefs.Size(); ++s)
                {
                    ScheduleDef sched = (ScheduleDef) MScheduleDefs.Get(s);
                    sched.GetScheduledTimes(start, stop, starts, stops);
                }
            }
            else
            {
                // The operator indexes the parser's conjunction names to build the message, so it
                // must be a valid index into that array.
                throw new BrileRix.Timerutil.AgentTimerException("comp-op-notimp", new object[]
                                                                                     {
                                                                                         XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]
                                                                                     });
            }
        }
        
        // 
        // 	 * Gets any enclosing start,stop dates that qualify this schedule
        // 	 * to the point in time.  This method finds the start,stop dates that describe
        // 	 * a periods that encompass inquiryTime
        // 	 * 
        // 	 * @param inquiryTime - the time of the inquiry
        // 	 * @param starts - after, a method returns the start dates found in the search
        // 	 * period for the startin times.  It is the caller's responsibility to
        // 	 * initialize this with a new JArrayList() before calling.
        // 	 * @param stops - after, a method returns the stop dates found in the search
        // 	 * period for the corresponding stop times.
        public virtual void GetEnclosingPeriods(ScheduleDate inquiryTime, JArrayList starts, BrileRix.Framework.Util.JArrayList stops)
        {
            GetEnclosingPeriods(inquiryTime, starts, stops, false);
        }
        
        // 
        // 	 * Gets any enclosing start,stop dates that qualify this schedule
        // 	 * to the point in time.  This method finds the start,stop dates that describe
        // 	 * a periods that encompass inquiryTime
        // 	 * 
        // 	 * @param inquiryTime - the time of the inquiry
        // 	 * @param starts - after, a method returns the start dates found in the search
        // 	 * period for the startin times.  It is the caller's responsibility to
        // 	 * initialize this with a new JArrayList() before calling.
        // 	 * @param stops - after, a method returns the stop dates found in the search
        // 	 * period for the corresponding stop times.
        // 	 * @param isReverseDuration - passed on to each schedule of this compound schedule
        public virtual void GetEnclosingPeriods(ScheduleDate inquiryTime, JArrayList starts, JArrayList stops, bool isReverseDuration)
        {
            // Every schedule adds its own enclosing periods; overlapping periods from different
            // schedules are all kept.
            if ((MConjunctionOp == DISJUNCTION_OP) || (MConjunctionOp == INCLUSIVE_DISJUNCTION_OP))
            {
                
                for (int s = 0; s < MScheduleDefs.Size(); ++s)
                {
                    ScheduleDef sched = (ScheduleDef) MScheduleDefs.Get(s);
                    sched.GetEnclosingPeriods(inquiryTime, starts, stops, isReverseDuration);
                }
            }
            else
            {
                throw new BrileRix.Timerutil.AgentTimerException("comp-op-notimp", new object[]
                                                                                     {
                                                                                         XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]
                                                                                     });
            }
        }

        /// <summary>
        /// Returns the latest previous alert among all schedules, or null when none has one or the
        /// list is empty.
        /// </summary>
        public virtual ScheduleDate GetPreviousAlert(ScheduleDate inquiryTime)
        {
            ScheduleDate previousAlert = null;
            
            if ((MConjunctionOp == DISJUNCTION_OP) || (MConjunctionOp == INCLUSIVE_DISJUNCTION_OP))
            {
                
                for (int s = 0; s < MScheduleDefs.Size(); ++s)
                {
                    ScheduleDef sched = (ScheduleDef) MScheduleDefs.Get(s);
                    ScheduleDate curPrevAlert = sched.GetPreviousAlert(inquiryTime);
                    if (curPrevAlert != null)
                    {
                        // On equal times the earlier schedule's date is kept.
                        if (previousAlert == null || previousAlert.GetTime() < curPrevAlert.GetTime())
                        {
                            previousAlert = curPrevAlert;
                        }
                    }
                }
            }
            else
            {
                throw new BrileRix.Timerutil.AgentTimerException("comp-op-notimp", new object[]
                                                                                     {
                                                                                         XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]
                                                                                     });
            }
            return previousAlert;
        }

        /// <summary>
        /// Returns the earliest next alert among all schedules, or null when none has one or the
        /// list is empty.
        /// </summary>
        public virtual ScheduleDate GetNextAlert(ScheduleDate inquiryTime)
        {
            ScheduleDate nextAlert = null;
            
            if ((MConjunctionOp == DISJUNCTION_OP) || (MConjunctionOp == INCLUSIVE_DISJUNCTION_OP))
            {
                
                for (int s = 0; s < MScheduleDefs.Size(); ++s)
                {
                    ScheduleDef sched = (ScheduleDef) MScheduleDefs.Get(s);
                    ScheduleDate curNextAlert = sched.GetNextAlert(inquiryTime);
                    if (curNextAlert != null)
                    {
                        // On equal times the earlier schedule's date is kept.
                        if (nextAlert == null || nextAlert.GetTime() > curNextAlert.GetTime())
                        {
                            nextAlert = curNextAlert;
                        }
                    }
                }
            }
            else
            {
                throw new BrileRix.Timerutil.AgentTimerException("comp-op-notimp", new object[]
                                                                                     {
                                                                                         XMLScheduleParser.VALID_CONJUNCTION_ELEMENT[MConjunctionOp]
                                                                                     });
            }
            return nextAlert;
        }

        private void _AP_Init()
        {
            MScheduleDefs = new JArrayList();
        }
    }
}
