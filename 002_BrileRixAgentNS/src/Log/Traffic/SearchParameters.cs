/*
 * Reads the paging and range settings of a traffic-log search from an XML element in the amf
 * namespace. These settings are how many entries to return and to scan, which way to scan, and
 * optional start and end limits. The constructor does all the parsing, so each instance is fixed
 * once built and is only read through the accessors. Each limit is held in the nested Limit class
 * and is either a timestamp or a log entry id. A limit decides on its own whether a given entry
 * falls before or after it.
 */
using System.Xml;
using BrileRix.Util.Logging;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.AgentNS.Log.Traffic
{
	class SearchParameters
	{
		#region Constants

		/// <summary>
		/// Scan directions. Only these three values are ever stored in Direction.
		/// </summary>
		internal const int DIR_BACKWARD = -1;
		internal const int DIR_CENTERED = 0;
		internal const int DIR_FORWARD = 1;

		#endregion
		#region Variables 

		/// <summary>
		/// The counts stay 0 when their attribute is absent. Start and End stay null when the
		/// limits element or its matching child is absent.
		/// </summary>
		private int MaxReturned,
		    MaxSearched,
		    Direction;
		private Limit Start, End;

		#endregion
		#region Construction

		/**
		 * Reads search parameters from an XML element.
		 */
		internal SearchParameters(XmlElement elm) : base()
		{
			var a = elm.GetAttribute("maxReturned");
			if (!a.Equals(""))
				MaxReturned = BrileRix.Framework.Lang.JInteger.ParseInt(a);
			a = elm.GetAttribute("maxSearched");
			if (!a.Equals(""))
				MaxSearched = BrileRix.Framework.Lang.JInteger.ParseInt(a);
			var dl = "";
			var dNode = (XmlElement) XMLUtil.GetChild(elm,
			                                          "http://namespace.brilerix.com/amf",
			                                          "direction");
			if (dNode != null) dl = XMLUtils.GetNodeString(dNode);
			// The direction child is required. A missing or empty one, and any word other than
			// forward, backward or centered, ends construction with an ArgumentException.
			if (!dl.Equals(""))
			{
				if (dl.Equals("forward")) Direction = SearchParameters.DIR_FORWARD;
				else if (dl.Equals("backward")) Direction = SearchParameters.DIR_BACKWARD;
				else if (dl.Equals("centered")) Direction = SearchParameters.DIR_CENTERED;
				else throw new System.ArgumentException("Illegal direction: " + dl);
			}
			else throw new System.ArgumentException("Direction not set");
			var limits = (XmlElement) XMLUtil.GetChild(elm,
			                                           "http://namespace.brilerix.com/amf",
			                                           "limits");
			if (limits != null)
			{
				var startNode = (XmlElement) XMLUtil.GetChild(limits,
				                                              "http://namespace.brilerix.com/amf",
				                                              "start");
				if (startNode != null) Start = new Limit(startNode);
				var endNode = (XmlElement) XMLUtil.GetChild(limits,
				                                            "http://namespace.brilerix.com/amf",
				                                            "end");
				if (endNode != null) End = new Limit(endNode);
			}
		}


		#endregion
		#region Accessing

		public virtual int GetMaxReturned()
		{
			return MaxReturned;
		}

		public virtual int GetMaxSearched()
		{
			return MaxSearched;
		}

		public virtual int GetDirection()
		{
			return Direction;
		}

		public virtual Limit GetStart()
		{
			return Start;
		}

		public virtual Limit GetEnd()
		{
			return End;
		}

		internal class Limit
		{
			#region Variables

			/// <summary>
			/// Only one of Time and Id is meaningful. A non-null Id marks an id limit; otherwise
			/// Time is used.
			/// </summary>
			private long Time;
			private LogEntryId Id;
			private bool Inclusive;

			#endregion
			#region Picking apart an existing limit

			public virtual bool IsTimeLimit()
			{
				return Id == null;
			}

			public virtual bool IsInclusive()
			{
				return Inclusive;
			}

			public virtual long GetTime()
			{
				return Time;
			}

			public virtual LogEntryId GetId()
			{
				return Id;
			}

			#endregion
			#region Reading limits from XML

			public Limit(XmlElement elm) : base()
			{
				var inc = elm.GetAttribute("inclusive");
				Inclusive = BrileRix.Framework.Lang.JBoolean.ValueOf(inc).BooleanValue();
				var ts = elm.GetAttribute("time");
				// A time attribute wins over messageID. When both are absent the limit is
				// rejected.
				if (ts.Equals(""))
				{
					var iid = elm.GetAttribute("messageID");
					if (iid.Equals("")) throw new System.ArgumentException("No data specified for search limit");
					Id = LogEntryIdFactory.CreateId(iid);
				}
				else Time = BrileRix.Framework.Lang.JLong.ParseLong(ts);
			}

			#endregion
			#region Testing limits against entries

			public virtual bool IsEntryBefore(LogEntry entry)
			{
				if (Id != null)
				{
					System.IComparable eid = entry.GetId();
					var c = eid.CompareTo(Id);
					// With Inclusive set, an entry equal to the limit is not before it, so it
					// stays inside the range. Without it, the equal entry counts as before and is
					// excluded. Ids are compared through IComparable.
					return Inclusive ? (c < 0) : (c <= 0);
				}
				var t = entry.GetLogTime();
				return Inclusive ? (t < Time) : (t <= Time);
			}

			public virtual bool IsEntryAfter(LogEntry entry)
			{
				if (Id != null)
				{
					System.IComparable eid = entry.GetId();
					var c = eid.CompareTo(Id);
					return Inclusive ? (c > 0) : (c >= 0);
				}
				var t = entry.GetLogTime();
				return Inclusive ? (t > Time) : (t >= Time);
			}

			#endregion
		}


		#endregion
	}
}
