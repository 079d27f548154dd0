/*
 * Holds a calendar duration as six counts, from seconds up to years. It turns them into
 * milliseconds by adding them to a calendar set to a start date in that date's time zone, so the
 * result depends on that start. It can also write the counts as an ap:duration XML element. The
 * overloads without arguments measure from the current time.
 */
using BrileRix.Logging;
using JCalendar = BrileRix.Framework.Util.JCalendar;

namespace BrileRix.Timerutil
{
    public class DurationDef
    {
        private static BrileRix.Logging.Logger SLogger;

        public const int NUMBER_OF_PATTERNS = 6;

        // Indexes used for setting duration values.
        public const int DURATION_SECONDS = 0;

        public const int DURATION_MINUTES = 1;

        public const int DURATION_HOURS = 2;

        public const int DURATION_DAYS = 3;

        public const int DURATION_MONTHS = 4;

        public const int DURATION_YEARS = 5;
        
        /// <summary>
        /// Indexed by the DURATION_* constants. Each entry gives the XML element name for that
        /// unit.
        /// </summary>
        public static readonly string[] DURATION_POSITIONS;
        
        /// <summary>
        /// Parallel to DURATION_POSITIONS. Entry i is the calendar field that MValues[i] is added
        /// to.
        /// </summary>
        public static readonly int[] DURATION_CALENDAR_MAP;

        /// <summary>
        /// Always has NUMBER_OF_PATTERNS entries, so SetValue and GetValue take an index from 0 to
        /// 5 and throw IndexOutOfRangeException outside that range.
        /// </summary>
        private int[] MValues;
        
        public DurationDef()
        {
            _AP_Init();
        }
        
        public virtual long GetDurationInMillis()
        {
            return GetDurationInMillis(new ScheduleDate(BrileRix.Framework.Lang.JSystem.CurrentTimeMillis(), null));
        }
        
        public virtual long GetReverseDurationInMillis()
        {
            return GetReverseDurationInMillis(new ScheduleDate(BrileRix.Framework.Lang.JSystem.CurrentTimeMillis(), null));
        }
        
        public virtual void SetValue(int index, int newValue)
        {
            MValues[index] = newValue;
        }
        
        public virtual int GetValue(int index)
        {
            return MValues[index];
        }
        
        /// <summary>
        /// Sets two calendars to the same instant and adds each unit to the second one, smallest
        /// unit first, then returns how far apart they end up. For example, minutes = 90 and
        /// everything else 0 gives 5,400,000.
        /// </summary>
        public virtual long GetDurationInMillis(ScheduleDate startDate)
        {
            BrileRix.Framework.Util.JCalendar firstSched = BrileRix.Framework.Util.JCalendar.GetInstance(startDate.GetTimeZone());
            BrileRix.Framework.Util.JCalendar secondSched = BrileRix.Framework.Util.JCalendar.GetInstance(startDate.GetTimeZone());
            firstSched.SetTime(startDate);
            secondSched.SetTime(startDate);
            for (int i = 0; i < NUMBER_OF_PATTERNS; i++)
            {
                secondSched.Add(DURATION_CALENDAR_MAP[i], MValues[i]);
            }
            return secondSched.GetTime().GetTime() - firstSched.GetTime().GetTime();
        }
        
        /// <summary>
        /// Steps backwards by subtracting each unit, and returns the start minus the result, so
        /// positive counts give a positive length. Hours = 2 gives 7,200,000.
        /// </summary>
        public virtual long GetReverseDurationInMillis(ScheduleDate startDate)
        {
            BrileRix.Framework.Util.JCalendar firstSched = BrileRix.Framework.Util.JCalendar.GetInstance(startDate.GetTimeZone());
            BrileRix.Framework.Util.JCalendar secondSched = BrileRix.Framework.Util.JCalendar.GetInstance(startDate.GetTimeZone());
            firstSched.SetTime(startDate);
            secondSched.SetTime(startDate);
            for (int i = 0; i < NUMBER_OF_PATTERNS; i++)
            {
                secondSched.Add(DURATION_CALENDAR_MAP[i], MValues[i] * - 1);
            }
            return firstSched.GetTime().GetTime() - secondSched.GetTime().GetTime();
        }
        
        public virtual string ToXML()
        {
            return ToXMLWithDescription(null);
        }
        
        /// <summary>
        /// The description is inserted into the attribute as given.
        /// </summary>
        public virtual string ToXMLWithDescription(string description)
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.Append("<ap:duration ");
            if (description != null)
            {
                buf.Append("description=\"");
                buf.Append(description + "\" ");
            }

            buf.Append("xmlns:ap='http://namespace.brilerix.com/amf'");
            buf.Append(">\n");
            bool dataPresent = false;
            
            for (int i = 0; i < NUMBER_OF_PATTERNS; i++)
            {
                // Only positive counts become child elements, so zero and negative values are left
                // out.
                if (MValues[i] > 0)
                {
                    string name = "ap:" + DURATION_POSITIONS[i];
                    buf.Append("  <" + name + ">");
                    buf.Append(MValues[i]);
                    buf.Append("</" + name + ">\n");
                    dataPresent = true;
                }
            }
            // When no count is positive, a single hours element with 0 is written, so the element
            // is never empty.
            if (!dataPresent)
            {
                string name = "ap:" + "hours";
                buf.Append("  <" + name + ">");
                buf.Append(0);
                buf.Append("</" + name + ">\n");
            }

            buf.Append("</ap:duration>\n");
            return buf.ToString();
        }

        static DurationDef()
        {
            SLogger = BrileRix.Logging.Logger.GetLogger("com.brilerix.agent.timers.DurationDef");
            DURATION_POSITIONS = new string[]{"seconds", "minutes", "hours", "days", "months", "years"};
            // Order must match the DURATION_* indexes, since both loops pair MValues[i] with entry
            // i.
            DURATION_CALENDAR_MAP = new int[]{JCalendar.SECOND, JCalendar.MINUTE, JCalendar.HOUR, JCalendar.DATE, JCalendar.MONTH, JCalendar.YEAR};
        }

        private void _AP_Init()
        {
            MValues = new int[NUMBER_OF_PATTERNS];
        }
    }
}
