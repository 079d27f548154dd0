/*
 * Defines a timer context property whose duration is kept in milliseconds together with the unit
 * it was set in. SetDuration converts a value in seconds, minutes, hours or days to milliseconds
 * through GetMultiplier, and GetDurationInUnits, PopulateDocument and ToString divide back by the
 * same factor. GetUnitsByName and GetUnitsByValue map between unit codes and names, falling back
 * to minutes. PopulateDocument writes the timer with its expression as CDATA.
 */
using BrileRix.Framework.Lang;using BrileRix.System_Mappings;using System.Xml;

namespace BrileRix.Wsm.Model
{

    using JLong = BrileRix.Framework.Lang.JLong;
	using Support = BrileRix.Framework.Support;
	using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
	using XmlDocument = System.Xml.XmlDocument;
	using XmlElement = System.Xml.XmlElement;
	using XmlNode = System.Xml.XmlNode;

	[System.Serializable]
	public class TimerPropertyDef : ComputedContextPropertyDef
	{
		public const int SECONDS = 1;
		public const int MINUTES = 2;
		public const int HOURS = 3;
		public const int DAYS = 4;
		public const string SECONDS_STR = "seconds";
		public const string MINUTES_STR = "minutes";
		public const string HOURS_STR = "hours";
		public const string DAYS_STR = "days";
		/// <summary>
		/// Milliseconds; SetDuration keeps it at zero or above.
		/// </summary>
		private long MDuration;
		private int Units;

		public TimerPropertyDef(string name) : base(name, null)
		{
			MDuration = 0;
			Units = MINUTES;
		}

		public virtual long GetDuration()
		{
			return MDuration;
		}

		public virtual long GetDurationInUnits()
		{
			long Multiplier = GetMultiplier(Units);
			return (MDuration / Multiplier);
		}

		/// <summary>
		/// Units is stored as given even when unknown, while an unknown code uses the minute
		/// factor. For example, SetDuration(2, HOURS) stores 2 × 3,600,000 = 7,200,000 ms; a
		/// negative result is clamped to 0.
		/// </summary>
		public virtual void SetDuration(long value, int units)
		{
			Units = units;
			long Multiplier = GetMultiplier(units);
			MDuration = Multiplier * value;
			if (MDuration < 0)
			{
				MDuration = 0;
			}
		}

		/// <summary>
		/// Factors to milliseconds: seconds 1,000, hours 3,600,000, days 86,400,000, and minutes or
		/// any other code 60,000.
		/// </summary>
		private long GetMultiplier(int units)
		{
			switch (units)
			{
				case SECONDS:
					return 1000;
				case HOURS:
					return 3600 * 1000;
				case DAYS:
					return 24 * 3600 * 1000;
				default:
					return 60 * 1000;
			}
		}

		public virtual int GetTimeoutUnits()
		{
			return (Units);
		}

		public static string GetUnitsByValue(int units)
		{
			switch (units)
			{
				case SECONDS:
					return SECONDS_STR;
				case HOURS:
					return HOURS_STR;
				case DAYS:
					return DAYS_STR;
				default:
					return MINUTES_STR;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match; null, "Hours" or any other name yields MINUTES.
		/// </summary>
		public static int GetUnitsByName(string name)
		{
			int units = MINUTES;
			if (name != null)
			{
				if (name.Equals(SECONDS_STR))
				{
					units = SECONDS;
				}
				else if (name.Equals(MINUTES_STR))
				{
					units = MINUTES;
				}
				else if (name.Equals(HOURS_STR))
				{
					units = HOURS;
				}
				else if (name.Equals(DAYS_STR))
				{
					units = DAYS;
				}
			}
			return units;
		}

		/// <summary>
		/// Fields are copied directly, including the millisecond duration and unit, without going
		/// through SetDuration.
		/// </summary>
		public override ContextPropertyDef MakeCopy()
		{
			TimerPropertyDef def = new TimerPropertyDef(GetFullName());
			def.BIsBuiltIn = BIsBuiltIn;
			def.Description = Description;
			def.Expression = Expression;
			def.MDuration = MDuration;
			def.Units = Units;
			return def;
		}

		public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
		{
			XmlElement elNode = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "timer");
			Xml_Mappings.XmlElement.setAttribute(elNode, "name", GetFullName());
			Xml_Mappings.XmlElement.setAttribute(elNode, "description", Description);
			// The timeout is written in the stored unit, so 7,200,000 ms with HOURS becomes "2".
			Xml_Mappings.XmlElement.setAttribute(elNode, "timeout", JLong.ToString(MDuration / GetMultiplier(Units)));
			Xml_Mappings.XmlElement.setAttribute(elNode, "timeout-units", GetUnitsByValue(Units));
			Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
			Xml_Mappings.XmlNode.appendChild(parent, elNode);
			XmlElement elNode2 = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "expression");
			Xml_Mappings.XmlNode.appendChild(elNode, doc.CreateTextNode("\n"));
			Xml_Mappings.XmlNode.appendChild(elNode, elNode2);
			XmlCDataSection exprNode = doc.CreateCDataSection(Expression);
			Xml_Mappings.XmlNode.appendChild(elNode2, exprNode);
			return elNode;
		}

		public virtual long GetDurationMsec()
		{
			return MDuration;
		}

		public virtual void SetDuration(long timeout, string units)
		{
			SetDuration(timeout, GetUnitsByName(units));
		}

		/// <summary>
		/// For example, a 90-second timer renders as Timer{90 seconds}.
		/// </summary>
		public override string ToString()
		{
			return "Timer{" + Support.ToString(JLong.ToString(GetDurationInUnits())) + " " + Support.ToString(GetUnitsByValue(Units)) + "}";
		}
	}
}
