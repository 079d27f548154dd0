using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Util.Enum;
using BrileRix.Framework.Util.Locale;
using BrileRix.Logging;
using BrileRix.System_Mappings;
using StringBuilder=BrileRix.System_Mappings.StringBuilder;
using BrileRix.Framework.Debug;
namespace BrileRix.Timerutil
{
	/// <summary>
	/// A duration made up of seconds, minutes, hours, days, months and years.
	/// The duration can be applied forward or in reverse from a start date
	/// and written out as an XML element.
	/// </summary>
	public class DurationDef
	{
		public const int NUMBER_OF_PATTERNS = 6;
		public const int DURATION_SECONDS = 0;
		public const int DURATION_MINUTES = 1;
		public const int DURATION_HOURS = 2;
		public const int DURATION_DAYS = 3;
		public const int DURATION_MONTHS = 4;
		public const int DURATION_YEARS = 5;
		private static Logger SLogger = Logger.GetLogger("com.brilerix.agent.timers.DurationDef");
		public static readonly string[] DURATION_POSITIONS;
		public static readonly int[] DURATION_CALENDAR_MAP;
		private int[] MValues;

		public DurationDef()
		{
			_AP_Init();
		}

		/// <summary>
		///* Get the duration represented by the time parts as a number of
		///    * milliseconds.  In order ot perform this calculation we use a
		///    * representation of the current date and time.
		///    *
		///    *
		///    * @return the duration as the number of milliseconds.
		/// </summary>
		public virtual long GetDurationInMillis()
		{
			// The result depends on the current date, because months and years vary in length. For
			// example, one month from a date in February is shorter than one month from a date in
			// March.
			return GetDurationInMillis(new ScheduleDate(JSystem.CurrentTimeMillis(), null));
		}

		/// <summary>
		///* Get the reverse duration represented by the time parts as a number of
		///    * milliseconds.  In order ot perform this calculation we use a
		///    * representation of the current date and time.
		///    *
		///    *
		///    * @return the duration as the number of miliseconds.
		/// </summary>
		public virtual long GetReverseDurationInMillis()
		{
			return GetReverseDurationInMillis(new ScheduleDate(JSystem.CurrentTimeMillis(), null));
		}

		/// <summary>
		/// Index is one of the DURATION_ constants, 0 to 5. Anything outside that range throws from
		/// the array access.
		/// </summary>
		public virtual void SetValue(int index, int newValue) {
			MValues[index] = newValue;
		}

		/// <summary>
		///* Return a particular value
		///    *
		///    *
		///    * @param index the number of the value to retrieve,
		///    * @return the setting of the value at that particular position.
		/// </summary>
		public virtual int GetValue(int index) {
			return(MValues[index]);
		}

		/// <summary>
		///* Get the duration as an offset in milliseconds from a particular
		///    * start date.  In order to perform this calculation we obtain a
		///    * calendar for the time zone of the start date.
		///    *
		///    *
		///    * @param startDate the start date to use in duration calculation,
		///    * @return the offset represented by this duration as a number of milliseconds
		///    * from the specified date.
		/// </summary>
		public virtual long GetDurationInMillis(ScheduleDate startDate)
		{
			// Two calendars are used so the offset is measured between the same instant before and
			// after the additions, in the start date's zone.
			JCalendar origCal = JCalendar.GetInstance(startDate.GetTimeZone());
			JCalendar durationCal = JCalendar.GetInstance(startDate.GetTimeZone());
			origCal.SetTime(startDate);
			durationCal.SetTime(startDate);
			// Fields are added from seconds up to years, in that order. Because of calendar
			// rollover, this order can change the result. For example, adding 1 day and then 1
			// month to Jan 31 gives a different date than adding them the other way round.
			for (int i = 0; i < NUMBER_OF_PATTERNS; i++)
			{
				durationCal.Add(DURATION_CALENDAR_MAP[i], MValues[i]);
			}
			// The result is the actual elapsed milliseconds, so a daylight saving change inside
			// the span shifts it by the zone's offset.
			return durationCal.GetTime().GetTime() - origCal.GetTime().GetTime();
		}

		/// <summary>
		///* Get the reverse duration as an offset in milliseconds from a particular
		///    * start date.  In order to perform this calculation we obtain a
		///    * calendar for the time zone of the start date.
		///    *
		///    *
		///    * @param startDate the start date to use in duration calculation,
		///    * @return the offset represented by this duration as a number of milliseconds
		///    * from the specified date.
		/// </summary>
		public virtual long GetReverseDurationInMillis(ScheduleDate startDate)
		{
			JCalendar origCal = JCalendar.GetInstance(startDate.GetTimeZone());
			JCalendar durationCal = JCalendar.GetInstance(startDate.GetTimeZone());
			origCal.SetTime(startDate);
			durationCal.SetTime(startDate);
			for (int i = 0; i < NUMBER_OF_PATTERNS; i++)
			{
				// Each part is subtracted in the same seconds-to-years order. Because months and
				// years differ in length, the result may differ from GetDurationInMillis for the
				// same start date.
				durationCal.Add(DURATION_CALENDAR_MAP[i], MValues[i] * - 1);
			}
			// The result is ordered so that a positive duration yields a positive number of
			// milliseconds.
			return origCal.GetTime().GetTime() - durationCal.GetTime().GetTime();
		}

		/// <summary>
		///* Return the XML representation of a durationDef object.
		///    *
		///    *
		///    * @return the XML element representation of the object.
		/// </summary>
		public virtual string ToXML()
		{
			return ToXMLWithDescription(null);
		}

		/// <summary>
		///* Return the XML representation of a durationDef object.
		///    *
		///    *
		///    * @param description the description provided in the schedule to instrument the duration specification,
		///    * @return the XML element representation of the object.
		/// </summary>
		public virtual string ToXMLWithDescription(string description)
		{
			System.Text.StringBuilder durationOut = new System.Text.StringBuilder();
			StringBuilder.append(durationOut, "<ap:" + XMLScheduleParser.DURATION_ELEMENT + " ");
			if (description != null)
			{
				// The description is written as given, without XML escaping.
				StringBuilder.append(durationOut, Support.ToString(XMLScheduleParser.DESCRIPTION_ATTRIBUTE) + "=\"");
				StringBuilder.append(durationOut, Support.ToString(description) + "\" ");
			}
			StringBuilder.append(durationOut, "xmlns:ap='" + XMLScheduleParser.NAMESPACE_URI + "'");
			StringBuilder.append(durationOut, ">\n");
			bool hasValue = false;
			string elementName;
			for (int i = 0; i < NUMBER_OF_PATTERNS; i++)
			{
				// Only positive parts are written, so a zero or negative part produces no element.
				if (MValues[i] > 0)
				{
					elementName = "ap:" + Support.ToString(DURATION_POSITIONS[i]);
					StringBuilder.append(durationOut, "  <" + Support.ToString(elementName) + ">");
					StringBuilder.append(durationOut, MValues[i]);
					StringBuilder.append(durationOut, "</" + Support.ToString(elementName) + ">\n");
					hasValue = true;
				}
			}

			//If the duration is zero, write a 0 hours duration
			if (!hasValue)
			{
				// An element with no child parts is never written. A zero duration is written as 0
				// hours.
				elementName = "ap:" + Support.ToString(XMLScheduleParser.HOURS_ELEMENT);
				StringBuilder.append(durationOut, "  <" + Support.ToString(elementName) + ">");
				StringBuilder.append(durationOut, 0);
				StringBuilder.append(durationOut, "</" + Support.ToString(elementName) + ">\n");
			}

			StringBuilder.append(durationOut, "</ap:" + XMLScheduleParser.DURATION_ELEMENT + ">\n");
			return(durationOut.ToString());
		}
		// -------------------------- STATIC METHODS --------------------------

		static DurationDef()
		{
			// The positions here must stay aligned with the DURATION_ index constants and with
			// DURATION_CALENDAR_MAP.
			DURATION_POSITIONS = new string[]
	{
     XMLScheduleParser.SECONDS_ELEMENT, 
     XMLScheduleParser.MINUTES_ELEMENT, 
     XMLScheduleParser.HOURS_ELEMENT, 
     XMLScheduleParser.DAYS_ELEMENT, 
     XMLScheduleParser.MONTHS_ELEMENT, 
     XMLScheduleParser.YEARS_ELEMENT};
			// calendar fields for seconds, minutes, hours, days, months and years
			DURATION_CALENDAR_MAP = new int[]
	{
     10, 
     9, 
     8, 
     4, 
     2, 
     1};
		}

		// -------------------------- OBJECT METHODS --------------------------

		private void _AP_Init()
		{
			MValues = new int[NUMBER_OF_PATTERNS];
		}
	}
}
