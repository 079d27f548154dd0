/*
 * Ties a scheduled time request to a string id and an alert handler, and writes the schedule out
 * as SOAP element attributes. Each constructor lets the base class check the start time (and, for
 * repeating requests, the clock unit) first, then rejects a null id or handler. The copy
 * constructor goes through the one-alert constructor and then copies interval, multiple and stop
 * straight into the inherited fields.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Timerutil;
using BrileRix.Xmlaccess.Soap;

namespace BrileRix.Timers
{
    public class TimerRequest : ScheduledTimeRequest
    {
        private string MId;

        private TimerAlert MAlertHandler;

        public TimerRequest(string id, JDate start, TimerAlert handler, long vOffs)
            : base(start, vOffs)
        {
            if (id == null || handler == null)
            {
                throw new System.ArgumentException("null arg");
            }
            MId = id;
            MAlertHandler = handler;
        }

        public TimerRequest(string id, JDate start, JDate stop, int intrvl, int multiple, TimerAlert handler, long vOffs)
            : base(start, stop, intrvl, multiple, vOffs)
        {
            if (id == null || handler == null)
            {
                throw new System.ArgumentException("null arg");
            }
            MId = id;
            MAlertHandler = handler;
        }

        /// <summary>
        /// A null req throws NullReferenceException from req.StartTime() before any of this
        /// constructor's own checks run.
        /// </summary>
        public TimerRequest(string id, ScheduledTimeRequest req, TimerAlert handler)
            : this(id, req.StartTime(), handler, req.GetVirtOffs())
        {
            MInterval = req.Interval();
            MMultiple = req.Multiple();
            MStop = req.StopTime();
        }

        public virtual string TimerId()
        {
            return MId;
        }

        public virtual TimerAlert AlertHandler()
        {
            return MAlertHandler;
        }

        /// <summary>
        /// Unlike the constructors, this setter does not reject null.
        /// </summary>
        public virtual void SetAlertHandler(TimerAlert newHandler)
        {
            MAlertHandler = newHandler;
        }

        /// <summary>
        /// Compares only the schedule through the base rule, so two timers with different ids or
        /// handlers can still be equivalent.
        /// </summary>
        public virtual bool IsEquivalent(TimerRequest tReq)
        {
            return base.IsEquivalent(tReq);
        }

        /// <summary>
        /// Writes the id first, then only the attributes that carry information: a stop only when
        /// one is set, virtOffs only when non-zero, and interval and multiple only for repeating
        /// requests. For example, a one-alert request with offset 0 gets just id and timeStart.
        /// </summary>
        public virtual void GenElemAttrs(SOAPCreator ivory)
        {
            XMLDateTimeFormat formatter = new XMLDateTimeFormat();
            ivory.AddAttr("id", MId);
            if (MStart != null)
            {
                ivory.AddAttr("timeStart", formatter.SimpleFormat(MStart));
            }
            if (MStop != null)
            {
                ivory.AddAttr("timeStop", formatter.SimpleFormat(MStop));
            }
            if (MTimeOffs != 0L)
            {
                ivory.AddAttr("virtOffs", BrileRix.Framework.Lang.JLong.ToString(MTimeOffs));
            }
            if (!IsOneAlertRequest())
            {
                ivory.AddAttr("interval", TimerConsts.ClockUnitToString(MInterval));
                ivory.AddAttr("multiple", BrileRix.Framework.Lang.JInteger.ToString(MMultiple));
            }
        }

        public override string ToString()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.Append("timer(id: ");
            buf.Append(MId);
            // The base text starts with two spaces, so it reads on directly after the id.
            buf.Append(base.ToString());
            buf.Append("  handler: ");
            buf.Append(MAlertHandler.ToString());
            buf.Append(")");
            return buf.ToString();
        }
    }
}
