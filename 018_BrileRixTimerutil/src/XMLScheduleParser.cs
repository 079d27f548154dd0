using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using BrileRix.DOM;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;
using System_Mappings=BrileRix.System_Mappings;


namespace BrileRix.Timerutil {

	/**
	 * Parser for retrieving CompoundScheduleDef or ScheduleDef
	 *   objects from XmlElements or Strings obtaining XML schedule
	 *   definitions.
	 *
	 * <pre>
	 * Grammar for accepted XML schedules:
	 *
	 * schedule          ::= "<schedule>"
	 *                       duration_elt?
	 *                       schedule_pattern_elt*
	 *                       start_time_elt?
	 *                       stop_time_elt?
	 *                       description?
	 *                       "</schedule>"
	 *
	 * duration_elt             ::= "<duration>"
	 *                              sec_dur_elt?
	 *                              min_dur_elt?
	 *                              hour_dur_elt?
	 *                              day_dur_elt?
	 *                              month_dur_elt?
	 *                              year_dur_elt?
	 *                              "</duration>"
	 * sec_dur_elt              ::= "<seconds>" number "</seconds>"
	 * min_dur_elt              ::= "<minutes>" number "</minutes>"
	 * hour_dur_elt             ::= "<hours>" number "</hours>"
	 * day_dur_elt              ::= "<days>" number "</days>"
	 * month_dur_elt            ::= "<months>" number "</months>"
	 * year_dur_elt             ::= "<years>" number "</years>"
	 *
	 * schedule_pattern_elt     ::= sec_sched_patt_elt
	 *                      |      min_sched_patt_elt
	 *                      |      hour_sched_patt_elt
	 *                      |      dow_sched_patt__elt
	 *                      |      dom_sched_patt_elt
	 *                      |      month_sched_patt_elt
	 *                      |      year_sched_patt_elt
	 *
	 * start_time_elt           ::= "<startTime>" jtimestamp "</startTime>""
	 *
	 * stop_time_elt            ::= "<stopTime?>" jtimestamp "</stopTime>"
	 *
	 * description              ::= "<description>" jstring "</description>""
	 *
	 * sec_sched_patt_elt       ::= "<second>" schedpatttype "</second>"
	 *
	 * min_sched_patt_elt       ::= "<minute>" schedpatttype "</minute>"
	 *
	 * hour_sched_patt_elt      ::= "<hour>" schedpatttype "</hour>"
	 *
	 * dow_sched_patt_elt       ::= "<dayOfWeek>" schedpatttype "</dayOfWeek>"
	 *
	 * dom_sched_patt_elt       ::= "<dayOfMonth>" schedpatttype "</dayOfMonth>"
	 *
	 * month_sched_patt_elt     ::= "<month>" schedpatttype "</month>"
	 *
	 * year_sched_patt_elt      ::= "<year>" schedpatttype "</year>"
	 *
	 * schedpatttype            ::= wildcard
	 *                      |      value_spec
	 *
	 * wildcard                 ::= "*"
	 *
	 * value_spec               ::= values
	 *                      |      spec_element
	 *
	 * compound_sched           ::= "<period>" composite_spec "</period>"
	 *                      |      "<event>" composite_spec "</event>"
	 *
	 * composite_spec           ::= union_spec
	 *                      |      intersect_spec
	 *                      |      subtract_spec
	 *                      |      schedule_element
	 *
	 * union_spec               ::= "<union>" spec? "</union>"
	 *
	 * intersect_spec           ::= "<intersect>" spec? "</intersect>"
	 *
	 * subtract_spec            ::= "<subtract>" spec_element spec_element "</subtract>"
	 *
	 * spec_element             ::= union_spec
	 *                      |      intersect_spec
	 *                      |      subtract_spec
	 *                      |      schedule_element
	 *
	 * values                   ::= jinteger ("-" jinteger)? ("," values)?
	 * </pre>
	 */

	public class XMLScheduleParser {
		/** XML element describing a period schedule */
		public const string PERIOD_TAG = "period";
		/** XML element describing an event schedule */
		public const string EVENT_TAG = "event";
		/** XML element describing a union operation in a composite schedule */
		public const string UNION_TAG = "union";
		/** XML element describing an intersect operation in a composite schedule */
		public const string INTERSECT_TAG = "intersect";
		/** XML element describing a subtract operation in a composite schedule */
		public const string SUBTRACT_TAG = "subtract";
		/** XML element describing a schedule */
		public const string SCHEDULE_TAG = "schedule";
		/** XML schedule element: schedule's description */
		public const string SCHEDULE_TAG_DESCRIPTION = "description";
		/** XML schedule element: schedule's start time */
		public const string SCHEDULE_TAG_STARTTIME = "startTime";
		/** XML schedule element: schedule's stop time */
		public const string SCHEDULE_TAG_STOPTIME = "stopTime";
		/** XML schedule element: schedule's seconds pattern */
		public const string SCHEDULE_TAG_SECOND = "second";
		/** XML schedule element: schedule's minute pattern */
		public const string SCHEDULE_TAG_MINUTE = "minute";
		/** XML schedule element: schedule's hour pattern */
		public const string SCHEDULE_TAG_HOUR = "hour";
		/** XML schedule element: schedule's day of week pattern */
		public const string SCHEDULE_TAG_DAYOFWEEK = "dayOfWeek";
		/** XML schedule element: schedule's day of month pattern */
		public const string SCHEDULE_TAG_DAYOFMONTH = "dayOfMonth";
		/** XML schedule element: schedule's month pattern */
		public const string SCHEDULE_TAG_MONTH = "month";
		/** XML schedule element: schedule's year pattern */
		public const string SCHEDULE_TAG_YEAR = "year";
		/** XML element describing duration */
		public const string DURATION_TAG = "duration";
		/** XML duration element: seconds duration pattern */
		public const string DURATION_TAG_SECONDS = "seconds";
		/** XML duration element: minutes duration pattern */
		public const string DURATION_TAG_MINUTES = "minutes";
		/** XML duration element: hours duration pattern */
		public const string DURATION_TAG_HOURS = "hours";
		/** XML duration element: days duration pattern */
		public const string DURATION_TAG_DAYS = "days";
		/** XML duration element: months duration pattern */
		public const string DURATION_TAG_MONTHS = "months";
		/** XML duration element: years duration pattern */
		public const string DURATION_TAG_YEARS = "years";

		/** namespace of all schedule elements */
		private const string AMF_NS_URI = "http://namespace.brilerix.com/amf";

		/** error message texts and date format */
		private static TextManager SErrors = Package.Errors;
		/// <summary>
		/// This formatter is one shared static instance, used both to parse the start and stop
		/// times and to format them in error messages.
		/// </summary>
		private static XMLDateTimeFormat MXmlDTF = new XMLDateTimeFormat();

		/// <summary>
		/// Lists the conjunction element names that may appear directly under a period or event.
		/// </summary>
		public static readonly string[] VALID_CONJUNCTION_ELEMENT = {
			UNION_TAG, INTERSECT_TAG, SUBTRACT_TAG
		};


		/**
		 * Given two lists -- one for errors, if any. The second, consisting
		 *   of xml schedules. Parse it, returning a CompoundScheduleDef
		 *   holding the schedules of all of them joined by a union, only if
		 *   they are all valid; return null otherwise. The type is taken
		 *   from the first one.
		 */
		public static CompoundScheduleDef GetCompoundSchedule(JArrayList errList, JArrayList csStrs) {
			// Each string is parsed into its own compound schedule first; schedules are merged
			// only if every string parsed without error, otherwise null is returned and errList
			// holds the messages.
			CompoundScheduleDef csReturn = null;

			// create a list of valid/invalid schedules
			JArrayList specs = new JArrayList();
			int nSchedules = (csStrs == null) ? 0 : csStrs.Size();
			int nErrors = 0;

			// A null or empty list returns null without adding to errList.
			if (csStrs == null || nSchedules <= 0) {
				return csReturn;
			}
			for (int i = 0; i < nSchedules; i++) {
				string csStr = (string)csStrs.Get(i);
				CompoundScheduleDef oneCs = new CompoundScheduleDef();
				int pcret = ParseCompoundSchedule(errList, oneCs, csStr);
				if (pcret > 0) {
					nErrors += pcret;
				} else {
					specs.Add(oneCs);
				}
			}
			if (nErrors == 0) {
				csReturn = new CompoundScheduleDef();
				for (int i = 0; i < specs.Size(); i++) {
					CompoundScheduleDef cs = (CompoundScheduleDef)specs.Get(i);
					// Type comes from the first parsed schedule and the result is always a union,
					// whatever conjunctions the inputs used.
					if (i == 0) {
						csReturn.SetType(cs.getType());
						csReturn.SetConjunctionOp(TimerConsts.UNION_OP);
					}
					for (int j = 0; j < cs.GetScheduleCount(); j++) {
						ScheduleDef o = cs.GetSchedule(j);
						// The schedules are added as they are, not copied, so the result shares
						// them with the per-string results.
						csReturn.AddASchedule(o);
					}
				}
			}
			return csReturn;
		}

		/**
		 * Given an XmlElement object, representing a compound schedule
		 *   element, looks for XML containing a Period or an Event, returning
		 *   a CompoundScheduleDef upon success.
		 *
		 * @param csElm
		 * <pre>
		 * compound_sched           ::= "<period>" composite_spec "</period>"
		 *                      |      "<event>" composite_spec "</event>"
		 * </pre>
		 * @return CompoundScheduleDef object. Null is returned if
		 *         XML in the param was garbled or was not properly
		 *         formatted.
		 * @see PERIOD_TAG
		 * @see EVENT_TAG
		 */
		public static CompoundScheduleDef GetCompoundSchedule(XmlElement csElm) {
			return GetCompoundSchedule(null, csElm);
		}

		/**
		 * Given an XmlElement object, representing a schedule element,
		 *   parses basic schedule elements out of the XML returning a ScheduleDef
		 *   upon success.
		 *
		 * @param schedElm
		 * <pre>
		 * schedule          ::= "<schedule>"
		 *                       duration_elt?
		 *                       schedule_pattern_patt_elt*
		 *                       start_time_elt?
		 *                       stop_time_elt?
		 *                       description?
		 *                       "</schedule>"
		 * </pre>
		 * @return ScheduleDef object. Null is returned if
		 *         XML in the param was garbled or was not properly
		 *         formatted.
		 * @see SCHEDULE_TAG
		 */
		public static ScheduleDef GetSchedule(XmlElement schedElm) {
			return GetSchedule(null, schedElm);
		}

		/**
		 * Given an XmlElement -- second of two parms.
		 *   Parses the XML looking for, and returning upon success,
		 *   a CompoundScheduleDef object.
		 *
		 * @param errList [out] place where error messages go.
		 * @param csElm which must be a compound schedule
		 * @return schedule definition or null on failure
		 * @see CompoundScheduleDef
		 */
		public static CompoundScheduleDef GetCompoundSchedule(JArrayList errList, XmlElement csElm) {
			// Errors from ParseCompoundSchedule discard the whole result, so a partly filled
			// object is never returned.
			CompoundScheduleDef csInfo = new CompoundScheduleDef();
			int nErrors = ParseCompoundSchedule(errList, csInfo, csElm);
			if (nErrors > 0) {
				csInfo = null;
			}
			return csInfo;
		}

		/**
		 * Given an XmlElement -- second of two parms.
		 *   Parses the XML looking for, and returning upon success,
		 *   a ScheduleDef object.
		 *
		 * @param errList
		 * @param schedElm which must be a schedule
		 * @return schedule definition or null on failure
		 * @see ScheduleDef
		 */
		public static ScheduleDef GetSchedule(JArrayList errList, XmlElement schedElm) {
			ScheduleDef schedInfo = new ScheduleDef();
			int nErrors = ParseSchedule(errList, schedInfo, schedElm);
			if (nErrors > 0) {
				schedInfo = null;
			} else {
				// SetValid and SetType run only after a clean parse; a null return means at least
				// one error was counted.
				schedInfo.SetValid(true);
				schedInfo.SetType();
			}
			return schedInfo;
		}

		/**
		 * Given a string of XML, parses the XML looking for, and returning
		 *   upon success, and parse errors, a CompoundScheduleDef object.
		 *
		 * @param csStr String of XML which should be a compound schedule
		 * @return Compound schedule definition on success, otherwise null on
		 *         failure.
		 * @see CompoundScheduleDef
		 */
		public static CompoundScheduleDef GetCompoundSchedule(string csStr) {
			return GetCompoundSchedule(null, csStr);
		}

		/**
		 * Given a string of XML, parses the XML looking for, and returning
		 *   upon success, and parse errors, a ScheduleDef object.
		 *
		 * @param schedStr String of XML which should be a schedule
		 * @return Schedule definition on success, otherwise null on
		 *         failure.
		 * @see ScheduleDef
		 */
		public static ScheduleDef GetSchedule(string schedStr) {
			return GetSchedule(null, schedStr);
		}

		/**
		 * Given a string of XML, parses the XML looking for, and returning
		 *   upon success, and parse errors, a CompoundScheduleDef object.
		 *
		 * @param errList may be null
		 * @param csStr String of XML which should be a compound schedule
		 * @return Schduling definition on success, otherwise null on
		 *         failure.
		 * @see CompoundScheduleDef
		 */
		public static CompoundScheduleDef GetCompoundSchedule(JArrayList errList, string csStr) {
			CompoundScheduleDef csInfo = new CompoundScheduleDef();
			int nErrors = ParseCompoundSchedule(errList, csInfo, csStr);
			if (nErrors > 0) {
				csInfo = null;
			}
			return csInfo;
		}

		/**
		 * Given a string of XML, parses the XML looking for, and returning
		 *   upon success, and parse errors, a ScheduleDef object.
		 *
		 * @param errList may be null
		 * @param schedStr String of XML which should be a schedule
		 * @return Schduling definition on success, otherwise null on
		 *         failure.
		 * @see ScheduleDef
		 */
		public static ScheduleDef GetSchedule(JArrayList errList, string schedStr) {
			ScheduleDef schedInfo = new ScheduleDef();
			int nErrors = ParseSchedule(errList, schedInfo, schedStr);
			if (nErrors > 0) {
				schedInfo = null;
			} else {
				schedInfo.SetValid(true);
				schedInfo.SetType();
			}
			return schedInfo;
		}

		/**
		 * Given a string of XML, parses the XML verifying correctness.
		 *
		 * @param csStr
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors,
		 * @see CompoundScheduleDef
		 */
		public static int ParseCompoundSchedule(JArrayList errList, string csStr) {
			CompoundScheduleDef csInfo = new CompoundScheduleDef();
			return ParseCompoundSchedule(errList, csInfo, csStr);
		}

		/**
		 * Given a string of XML, parses the XML verifying correctness.
		 *
		 * @param schedStr
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors,
		 * @see ScheduleDef
		 */
		public static int ParseSchedule(JArrayList errList, string schedStr) {
			ScheduleDef schedInfo = new ScheduleDef();
			return ParseSchedule(errList, schedInfo, schedStr);
		}

		/**
		 * Given an XmlElement object, representing a compound schedule
		 *   element, looks for XML containing a Period or an Event, upon
		 *   success, verifies the XML is correctly formed.
		 *
		 * @param csElm
		 * <pre>
		 * compound_sched           ::= "<period>" composite_spec "</period>"
		 *                      |      "<event>" composite_spec "</event>"
		 * </pre>
		 * @return integer # of parse errors.
		 * @see PERIOD_TAG
		 * @see EVENT_TAG
		 */
		public static int ParseCompoundSchedule(JArrayList errList, XmlElement csElm) {
			CompoundScheduleDef csInfo = new CompoundScheduleDef();
			return ParseCompoundSchedule(errList, csInfo, csElm);
		}


		/**
		 * Given an XmlElement object, representing a schedule element,
		 *   parses basic schedule elements out of the XML.
		 *
		 * @param schedElm
		 * <pre>
		 * schedule          ::= "<schedule>"
		 *                       duration_elt?
		 *                       schedule_pattern_elt*
		 *                       start_time_elt?
		 *                       stop_time_elt?
		 *                       description?
		 *                       "</schedule>"
		 * </pre>
		 * @return # of parse errors.
		 * @see SCHEDULE_TAG
		 */
		public static int ParseSchedule(JArrayList errList, XmlElement schedElm) {
			ScheduleDef schedInfo = new ScheduleDef();
			return ParseSchedule(errList, schedInfo, schedElm);
		}

		/**
		 * Given a string of XML, converts it to an XmlElement and handles
		 * any exceptions thrown while converting.
		 *
		 * @param errList [out]
		 * @param inStr XML String
		 * @return XmlElement or null on failure.
		 */
		private static XmlElement CvtStrToElement(JArrayList errList, string inStr) {
			bool errListFlag = (errList != null);
			XmlElement inElm = null;
			DocumentInstance doc = null;

			try {
				// Any exception while building the document, malformed XML included, becomes one
				// message in errList and a null return, which callers count as one error.
				doc = DocumentInstanceFactory.Create(StringSupport.GetBytes(inStr), false);
				inElm = doc.GetDOM().DocumentElement;
			} catch (Exception ex) {
				if (errListFlag) {
					errList.Add(SErrors.GetText(
						"error-creating-doc", new object[] {
						inStr, ex.Message
						}));
				}
			}
			return inElm;
		}

		/**
		 * Given an XmlElement object, representing a compound schedule
		 *   element, parses it with a default timer name.
		 *
		 * @param csInfo Compound schedule definition object
		 * @param csElm compound schedule element
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors.
		 */
		public static int ParseCompoundSchedule(JArrayList errList,
		    CompoundScheduleDef csInfo, XmlElement csElm) {
			// Callers without a timer name get "InternalTimer" in their error messages.
			return ParseCompoundSchedule(errList, csInfo, csElm,
			    new QName("", "InternalTimer"));
		}


		/**
		 * Given an XmlElement object, representing a schedule element,
		 *   parses basic schedule elements out of the XML.
		 *
		 * @param schedInfo Schedule definition object
		 * @param schedElm schedule element
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors.
		 */
		public static int ParseSchedule(JArrayList errList,
		    ScheduleDef schedInfo, XmlElement schedElm) {
			return ParseSchedule(errList, schedInfo, schedElm,
			    new QName("", "InternalTimer"));
		}

		/**
		 * Given a string of XML, parses the XML verifying correctness.
		 *
		 * @param csInfo
		 * @param csStr
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors.
		 */
		public static int ParseCompoundSchedule(JArrayList errList,
		    CompoundScheduleDef csInfo, string csStr) {
			int nErrors = 0;
			bool errListFlag = (errList != null);
			XmlElement csElm = CvtStrToElement(errList, csStr);

			if (csElm == null) {
				return ++nErrors;
			}

			// The root must be a period or event in the schedule namespace; a well-formed document
			// with another root is one error, and the message names the accepted roots.
			if (AMF_NS_URI.Equals(NodeSupport.GetNamespaceURI(csElm)) &&
			    (csElm.LocalName.Equals(PERIOD_TAG) ||
			     csElm.LocalName.Equals(EVENT_TAG))) {
				nErrors = ParseCompoundSchedule(errList, csInfo, csElm);
			} else {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("missing-root-element",
					    new object[] {
						Support.ToString(AMF_NS_URI) + "_" +
						Support.ToString(PERIOD_TAG) + " or " +
						Support.ToString(AMF_NS_URI) + "_" +
						Support.ToString(EVENT_TAG), csStr
					    }));
				}
			}
			return nErrors;
		}

		/**
		 * Given a string of XML, parses the XML verifying correctness.
		 *
		 * @param schedInfo
		 * @param schedStr
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors.
		 */
		public static int ParseSchedule(JArrayList errList,
		    ScheduleDef schedInfo, string schedStr) {
			int nErrors = 0;
			bool errListFlag = (errList != null);
			XmlElement schedElm = CvtStrToElement(errList, schedStr);

			if (schedElm == null) {
				return ++nErrors;
			}

			// The root here must be a schedule element in the schedule namespace.
			if (AMF_NS_URI.Equals(NodeSupport.GetNamespaceURI(schedElm)) &&
			    schedElm.LocalName.Equals(SCHEDULE_TAG)) {
				nErrors = ParseSchedule(errList, schedInfo, schedElm);
			} else {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("missing-root-element",
					    new object[] {
						Support.ToString(AMF_NS_URI) + "_" +
						Support.ToString(SCHEDULE_TAG), schedStr
					    }));
				}
			}
			return nErrors;
		}

		/**
		 * Given an XmlElement object, representing a compound schedule
		 *   element, looks for XML composed of conjunctions of schedules.
		 *
		 * @param csInfo CompoundScheduleDef object
		 * @param csElm
		 * <pre>
		 * compound_sched           ::= "<period>" composite_spec "</period>"
		 *                      |      "<event>" composite_spec "</event>"
		 *
		 * composite_spec           ::= union_spec
		 *                      |      intersect_spec
		 *                      |      subtract_spec
		 *                      |      schedule_element
		 *
		 * union_spec               ::= "<union>" spec "</union>"
		 *
		 * intersect_spec           ::= "<intersect>" spec "</intersect>"
		 *
		 * subtract_spec            ::= "<subtract>" spec_element spec_element "</subtract>"
		 *
		 * spec_element             ::= union_spec
		 *                      |      intersect_spec
		 *                      |      subtract_spec
		 *                      |      schedule_element
		 * </pre>
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors.
		 * @see PERIOD_TAG
		 * @see EVENT_TAG
		 * @see CompoundScheduleDef
		 */
		public static int ParseCompoundSchedule(JArrayList errList,
		    CompoundScheduleDef csInfo, XmlElement csElm, QName tmrName) {
			int nErrors = 0;
			bool errListFlag = (errList != null);

			// The namespace is checked before the local name so that a foreign element gets the
			// namespace message rather than a missing-element one.
			if (!AMF_NS_URI.Equals(NodeSupport.GetNamespaceURI(csElm))) {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("notAP-uri",
					    new object[] {
						NodeSupport.GetNamespaceURI(csElm),
						csElm.LocalName
					    }));
				}
				return nErrors;
			}

			if (!csElm.LocalName.Equals(PERIOD_TAG) && !csElm.LocalName.Equals(EVENT_TAG)) {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("missing-element",
					    new object[] {
						    csElm.LocalName,
						        Support.ToString(PERIOD_TAG) + " or " + Support.ToString(EVENT_TAG)
					    }));
				}
				return nErrors;
			}

			if (csElm.LocalName.Equals(PERIOD_TAG)) {
				csInfo.SetType(TimerConsts.PERIOD);
			} else {
				if (csElm.LocalName.Equals(EVENT_TAG)) {
					csInfo.SetType(TimerConsts.EVENT);
				}
			}

			JArrayList al = new JArrayList();
			XmlElement child = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(csElm, AMF_NS_URI);
			// Each recognised child overwrites the conjunction op, so the op ends up describing
			// the last one seen; more than one child is rejected below, which keeps the op and the
			// single child in step.
			for (; child != null; child = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(child, AMF_NS_URI)) {
				if (child.LocalName.Equals(UNION_TAG)) {
					csInfo.SetConjunctionOp(TimerConsts.UNION_OP);
					al.Add(child);
				} else if (child.LocalName.Equals(INTERSECT_TAG)) {
					csInfo.SetConjunctionOp(TimerConsts.INTERSECT_OP);
					al.Add(child);
				} else if (child.LocalName.Equals(SUBTRACT_TAG)) {
					csInfo.SetConjunctionOp(TimerConsts.SUBTRACT_OP);
					al.Add(child);
				} else if (child.LocalName.Equals(SCHEDULE_TAG)) {
					csInfo.SetConjunctionOp(TimerConsts.NONE_OP);
					al.Add(child);
				}
			}

			if (al.Size() == 0) {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("missing-req-child",
					    new object[] {
						    Support.ToString(UNION_TAG) + " or " + Support.ToString(INTERSECT_TAG) +
						        " or " + Support.ToString(SUBTRACT_TAG) + " or " + Support.ToString(SCHEDULE_TAG),
						    csElm.LocalName
					    }));
				}
				return nErrors;
			}

			if (al.Size() > 1) {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("multiple-elements",
					    new object[] {
						    csElm.LocalName, tmrName
					    }));
				}
				return nErrors;
			}

			XmlElement conjunctionElm = (XmlElement)al.Get(0);
			if (csInfo.GetConjunctionOp() == TimerConsts.NONE_OP) {
				ScheduleDef schedInfo = new ScheduleDef();
				nErrors = ParseSchedule(errList, schedInfo, conjunctionElm, tmrName);
				csInfo.AddASchedule(schedInfo);
			} else {
				// Schedules are gathered by tag at any depth under the conjunction, so nested
				// unions are flattened into one list under the outer op; a nested intersect or
				// subtract inside a union becomes the op below, so it is refused like a top-level
				// one.
				XmlNodeList nodeList = conjunctionElm.GetElementsByTagName(SCHEDULE_TAG, AMF_NS_URI);
				for (int i = 0; i < nodeList.Count; i++) {
					ScheduleDef schedInfo = new ScheduleDef();
					XmlElement scheduleElm = (XmlElement)nodeList.Item(i);
					nErrors += ParseSchedule(errList, schedInfo, scheduleElm, tmrName);
					csInfo.AddASchedule(schedInfo);
				}

				if (nodeList.Count == 0) {
					nErrors++;
					if (errListFlag) {
						errList.Add(SErrors.GetText("missing-req-child",
						    new object[] { SCHEDULE_TAG, conjunctionElm.LocalName }));
					}
				}

				// The two-operand rule for subtract is checked only when the schedules themselves
				// parsed cleanly, to avoid piling a second message on top of their errors.
				if (nErrors == 0) {
					if (csInfo.GetConjunctionOp() == TimerConsts.SUBTRACT_OP &&
					    nodeList.Count != 2) {
						nErrors++;
						if (errListFlag) {
							errList.Add(SErrors.GetText("need-two-schedules",
							    new object[] {
								SUBTRACT_TAG, tmrName
							    }));
						}
					}
				}
				if (csInfo.GetConjunctionOp() == TimerConsts.UNION_OP) {
					if (conjunctionElm.GetElementsByTagName(INTERSECT_TAG, AMF_NS_URI).Count > 0) {
						csInfo.SetConjunctionOp(TimerConsts.INTERSECT_OP);
					} else if (conjunctionElm.GetElementsByTagName(SUBTRACT_TAG, AMF_NS_URI).Count > 0) {
						csInfo.SetConjunctionOp(TimerConsts.SUBTRACT_OP);
					}
				}
			}
			return nErrors;
		}

		/**
		 * Given an XmlElement object, representing a schedule element,
		 *   parses basic schedule elements out of the XML.
		 *
		 * @param schedInfo Schedule definition object
		 * @param schedElm
		 * <pre>
		 * schedule          ::= "<schedule>"
		 *                       duration_elt?
		 *                       schedule_pattern_elt*
		 *                       start_time_elt?
		 *                       stop_time_elt?
		 *                       description?
		 *                       "</schedule>"
		 * </pre>
		 * @return integer indicating number of errors detected. 0 means no
		 *         errors.
		 * @see SCHEDULE_TAG
		 */
		public static int ParseSchedule(JArrayList errList,
		    ScheduleDef schedInfo, XmlElement schedElm, QName tmrName) {
			int nErrors = 0;
			bool errListFlag = (errList != null);

			if (!AMF_NS_URI.Equals(NodeSupport.GetNamespaceURI(schedElm))) {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("notAP-uri",
					    new object[] {
						NodeSupport.GetNamespaceURI(schedElm),
						schedElm.LocalName
					    }));
				}
				return nErrors;
			}

			if (!schedElm.LocalName.Equals(SCHEDULE_TAG)) {
				nErrors++;
				if (errListFlag) {
					errList.Add(SErrors.GetText("missing-element",
					    new object[] { schedElm.LocalName, SCHEDULE_TAG }));
				}
				return nErrors;
			}

			// Start and stop times are written straight into the ScheduleDate objects owned by
			// schedInfo, so nothing is stored back afterwards.
			nErrors += ProcessDateTime(errList, schedElm, tmrName,
			    SCHEDULE_TAG_STARTTIME, schedInfo.GetStartTime());
			nErrors += ProcessDateTime(errList, schedElm, tmrName,
			    SCHEDULE_TAG_STOPTIME, schedInfo.GetStopTime());
			nErrors += ProcessPattern(errList,
			    schedInfo.GetSchedulePatterns(), schedElm, tmrName, SCHEDULE_TAG_SECOND,
			    SchedulePattern.SECONDS_PATTERN, SchedulePattern.MIN_SECOND, SchedulePattern.MAX_SECOND);
			nErrors += ProcessPattern(errList,
			    schedInfo.GetSchedulePatterns(), schedElm, tmrName, SCHEDULE_TAG_MINUTE,
			    SchedulePattern.MINUTES_PATTERN, SchedulePattern.MIN_MINUTE, SchedulePattern.MAX_MINUTE);
			nErrors += ProcessPattern(errList,
			    schedInfo.GetSchedulePatterns(), schedElm, tmrName, SCHEDULE_TAG_HOUR,
			    SchedulePattern.HOURS_PATTERN, SchedulePattern.MIN_HOUR, SchedulePattern.MAX_HOUR);
			// Day of week accepts 0 through 7, eight values, so both ends may name the same day;
			// day of month and month start at 1.
			nErrors += ProcessPattern(errList,
			    schedInfo.GetSchedulePatterns(), schedElm, tmrName, SCHEDULE_TAG_DAYOFWEEK,
			    SchedulePattern.DAY_WEEK_PATTERN, SchedulePattern.MIN_DOW, SchedulePattern.MAX_DOW);
			nErrors += ProcessPattern(errList,
			    schedInfo.GetSchedulePatterns(), schedElm, tmrName, SCHEDULE_TAG_DAYOFMONTH,
			    SchedulePattern.DAY_MONTH_PATTERN, SchedulePattern.MIN_DOM, SchedulePattern.MAX_DOM);
			// Position 5 is skipped here; positions are passed as given to SchedulePattern and
			// used as indexes into the pattern array.
			nErrors += ProcessPattern(errList,
			    schedInfo.GetSchedulePatterns(), schedElm, tmrName, SCHEDULE_TAG_MONTH,
			    SchedulePattern.MONTHS_PATTERN, SchedulePattern.MIN_MONTH, SchedulePattern.MAX_MONTH);
			// Year is bounded 0 to 3000 in this parser.
			nErrors += ProcessPattern(errList,
			    schedInfo.GetSchedulePatterns(), schedElm, tmrName, SCHEDULE_TAG_YEAR,
			    SchedulePattern.YEARS_PATTERN, 0, 3000);

			// need at least one valid sched pattern
			bool validPatts = false;
			// At least one non-empty pattern is required; a schedule with only start, stop or
			// duration counts as an error.
			SchedulePattern[] schedPatts = schedInfo.GetSchedulePatterns();
			for (int i = 0; i < schedPatts.Length; i++) {
				if (schedPatts[i] != null && !schedPatts[i].IsEmpty()) {
					validPatts = true;
					break;
				}
			}
			if (!validPatts) {
				if (errListFlag) {
					errList.Add(SErrors.GetText("no-sched-patterns",
					    new object[] {
						tmrName
					    }));
				}
				nErrors++;
			}
			// check that start is <= stop
			ScheduleDate d1 = schedInfo.GetStartTime();
			ScheduleDate d2 = schedInfo.GetStopTime();
			// This compares whatever the ScheduleDate objects hold, so when a time element is
			// absent its preset value from ScheduleDef takes part in the comparison.
			if (d1.GetTime() > d2.GetTime()) {
				if (errListFlag) {
					errList.Add(SErrors.GetText("invalid-stop-start-time",
					    new object[] { MXmlDTF.SimpleFormat(d2),
					        MXmlDTF.SimpleFormat(d1), tmrName }));
				}
				nErrors++;
			}

			// OK, parse any other elements that aren't required
			// description

			XmlNodeList nodeList = schedElm.GetElementsByTagName(
			    SCHEDULE_TAG_DESCRIPTION, AMF_NS_URI);
			if (nodeList.Count > 0) {
				schedInfo.SetDescription(XMLUtils.GetNodeString(nodeList.Item(0)));
			} else {
				schedInfo.SetDescription("");
			}
			// duration
			nodeList = schedElm.GetElementsByTagName(DURATION_TAG, AMF_NS_URI);
			// Duration is optional, and when it is absent the method returns here after setting the
			// valid flag and type on a clean parse; the string-based and element-based GetSchedule
			// wrappers set them again when there are no errors.
			if (nodeList.Count == 0) {
				if (nErrors == 0) {
					schedInfo.SetValid(true);
					schedInfo.SetType();
				}
				return nErrors;
			}
			if (nodeList.Count > 1) {
				if (errListFlag) {
					errList.Add(SErrors.GetText("multiple-elements",
					    new object[] { DURATION_TAG, tmrName }));
				}
				nErrors++;
			}
			// With duplicate durations only the first is processed, after the duplicate has been
			// counted as an error.
			XmlElement duration = (XmlElement)nodeList.Item(0);
			nErrors += ProcessDuration(errList, schedInfo, duration, tmrName);

			if (nErrors == 0) {
				schedInfo.SetValid(true);
				schedInfo.SetType();
			}
			return nErrors;
		}

		/**
		 * Given an XmlElement object, representing a schedule element,
		 *   parses out the duration pattern, setting that pattern into
		 *   the duration object.
		 *
		 * @param errList [out] place to put errors.
		 * @param schedInfo ScheduleDef object
		 * @param durationElm
		 * @param tmrName
		 *    scheduler name as a qname
		 * @return number of errors detected, 0 if nothing was wrong.
		 * <pre>
		 * duration_elt             ::= "<duration>"
		 *                              sec_dur_elt?
		 *                              min_dur_elt?
		 *                              hour_dur_elt?
		 *                              day_dur_elt?
		 *                              month_dur_elt?
		 *                              year_dur_elt?
		 *                              "</duration>"
		 * sec_dur_elt              ::= "<seconds>" number "</seconds>"
		 * min_dur_elt              ::= "<minutes>" number "</minutes>"
		 * hour_dur_elt             ::= "<hours>" number "</hours>"
		 * day_dur_elt              ::= "<days>" number "</days>"
		 * month_dur_elt            ::= "<months>" number "</months>"
		 * year_dur_elt             ::= "<years>" number "</years>"
		 * </pre>
		 * @see ScheduleDef
		 */
		public static int ProcessDuration(JArrayList errList, ScheduleDef schedInfo, XmlElement durationElm, QName tmrName) {
			int nErrors = 0;
			bool errListFlag = (errList != null);
			int n_duration_pattern = 0;
			XmlNode child = durationElm.FirstChild;
			for (; child != null; child = child.NextSibling) {
				// The first pass only validates child names and namespaces and counts the known
				// ones; values are read in the second pass.
				if (NodeSupport.GetNodeType(child) != (int)XmlNodeType.Element) {
					continue;
				}
				if (!AMF_NS_URI.Equals(NodeSupport.GetNamespaceURI(child))) {
					if (errListFlag) {
						errList.Add(SErrors.GetText("notAP-child-uri",
						    new object[] {
						    NodeSupport.GetNamespaceURI(child), child.LocalName, durationElm.Name
						    }));
					}
					nErrors++;
					continue;
				}
				bool valid = false;
				string node_name = child.LocalName;
				// The six names in DurationDef.DURATION_POSITIONS are both the accepted child
				// names and the order of the index given to SetValue.
				for (int i = 0; i < 6; i++) {
					if (node_name.Equals(DurationDef.DURATION_POSITIONS[i])) {
						valid = true;
						n_duration_pattern++;
						break;
					}
				}

				if (!valid) {
					if (errListFlag) {
						errList.Add(SErrors.GetText("unknown-child",
						    new object[] { node_name, durationElm.Name }));
					}
					nErrors++;
					continue;
				}
			}

			// An empty duration element is an error, as are one that holds only unknown or foreign
			// children.
			if (n_duration_pattern == 0) {
				if (errListFlag) {
					errList.Add(SErrors.GetText("no-duration-patterns",
					    new object[] { tmrName }));
				}
				nErrors++;
				return nErrors;
			}

			for (int i = 0; i < 6; i++) {
				string duration_tag = DurationDef.DURATION_POSITIONS[i];
				// This search is by tag under the duration element at any depth, so a duplicate
				// counts here even if nested.
				XmlNodeList nodeList = durationElm.GetElementsByTagName(
				    duration_tag, AMF_NS_URI);
				if (nodeList.Count == 0) {
					continue;
				}
				if (nodeList.Count > 1) {
					if (errListFlag) {
						errList.Add(SErrors.GetText("multiple-tags",
						    new object[] { duration_tag, tmrName }));
					}
					nErrors++;
					continue;
				}
				XmlElement duration_expr = (XmlElement)nodeList.Item(0);
				string strValue = BrileRix.Xmlaccess.Xml.DOM.GetText(duration_expr);
				if (strValue != null) {
					strValue = strValue.Trim();
				}
				if (strValue == null || strValue.Equals("")) {
					if (errListFlag) {
						errList.Add(SErrors.GetText("missing-text-value",
						    new object[] { duration_tag, duration_expr.Name }));
					}
					nErrors++;
					continue;
				}
				int intval = 0;
				try {
					// Any integer is accepted for a duration part; no range or sign is checked
					// here.
					intval = JInteger.ParseInt(strValue);
				} catch (FormatException) {
					if (errListFlag) {
						errList.Add(SErrors.GetText("garbled-pattern-val",
						    new object[] { duration_tag, tmrName, strValue }));
					}
					nErrors++;
					continue;
				}

				schedInfo.GetDuration().SetValue(i, intval);

			}

			return nErrors;
		}

		/**
		 * Given an XmlElement object, representing a schedule element,
		 *   parses a single date out of the XML.
		 *
		 * @param errList [out] place where errors go.
		 * @param top Schedule element
		 * @param timerName name or id of the timer so error messages
		 *    are more meaningful.
		 * @param elmName name of date to parse
		 * @param timeField the date object the parsed value is put into
		 * <pre>
		 * start_time_elt           ::= "<startTime>" jtimestamp "</startTime>""
		 *
		 * stop_time_elt            ::= "<stopTime?>" jtimestamp "</stopTime>"
		 * </pre>
		 * @return number of errors detected
		 * @see ScheduleDef
		 */
		public static int ProcessDateTime(JArrayList errList, XmlElement top,
		    QName timerName, string elmName, ScheduleDate timeField) {
			int nErrors = 0;
			bool errListFlag = (errList != null);
			XmlNodeList nodeList = top.GetElementsByTagName(elmName, AMF_NS_URI);

			JParsePosition pp = new JParsePosition(0);
			if (nodeList.Count == 0) {
				return nErrors;
			}

			if (nodeList.Count > 1) {
				if (errListFlag) {
					errList.Add(SErrors.GetText("multiple-tags",
					    new object[] { elmName, timerName }));
				}
				nErrors++;
			}

			string stampStr = XMLUtils.GetNodeString(nodeList.Item(0));

			// A parse failure reports the error position from pp; with duplicates only the first
			// element's text is parsed.
			if (MXmlDTF.Parse(stampStr, pp, timeField) == null) {
				if (errListFlag) {
					errList.Add(SErrors.GetText("date-parse-error",
					    new object[] { elmName, timerName, new JInteger(pp.GetErrorIndex()) }));
				}
				nErrors++;
			}
			return nErrors;
		}

		/**
		 * Given an XmlElement object, representing a schedule element,
		 *   parses a single schedule pattern out of the XML.
		 *
		 * @param errList [out] place where errors go.
		 * @param schedElm Schedule element
		 * @param elmName name of date part to parse
		 * @param which pattern position
		 * @return number of errors detected
		 * @see ScheduleDef
		 */
		public static int ProcessPattern(JArrayList errList,
		    SchedulePattern[] schedPatterns, XmlElement schedElm, QName timerName, string elmName,
		    int which, int minVal, int maxVal) {
			int nErrors = 0;
			bool errListFlag = (errList != null);

			XmlNodeList nodeList = schedElm.GetElementsByTagName(elmName, AMF_NS_URI);

			if (nodeList.Count == 0) {
				return nErrors;
			}

			// Only the first element is parsed when there are duplicates, but the duplicate still
			// counts as an error.
			if (nodeList.Count > 1) {
				if (errListFlag) {
					errList.Add(SErrors.GetText("multiple-tags",
					    new object[] { elmName, timerName }));
				}
				nErrors++;
			}

			SchedulePattern newPattern = new SchedulePattern(which);
			string pattern = XMLUtils.GetNodeString(nodeList.Item(0));
			JStringTokenizer commaSeparated = new JStringTokenizer(pattern, ",");
			JStringTokenizer commaCounter = new JStringTokenizer(pattern, ",", true);
			int nCommas = commaSeparated.CountTokens();
			// Returning delimiters makes the second tokenizer count commas too, so the difference
			// is the number of commas typed; for "1,5,9" that is 5 - 3 = 2. A pattern needs more
			// values than commas, so "1,,5" (2 values, 2 commas) or a trailing comma is rejected
			// as garbled.
			int nCommasTyped = commaCounter.CountTokens() - nCommas;
			// An empty pattern gives zero tokens and still passes this test, storing an empty
			// pattern that the at-least-one-pattern check in ParseSchedule then ignores.
			if (nCommas > nCommasTyped || nCommas == 0) {
				while (commaSeparated.HasMoreTokens()) {

					string tok = commaSeparated.NextToken();
					// Whitespace is stripped inside each token so that " 3 - 5 " parses like
					// "3-5".
					string tok2 = RemoveSpace(tok);
					int indexOf = -1;
					int i1 = -1, i2 = -1;
					bool pushOut = false;
					// A dash is read as a range separator, so a negative single value such as "-3"
					// splits into an empty left side and fails as garbled rather than as out of
					// range.
					if ((indexOf = tok2.IndexOf('-')) != -1) {
						try {
							i1 = JInteger.ParseInt(StringSupport.Substring(tok2, 0, indexOf));
							i2 = JInteger.ParseInt(System_Mappings.String.substring(tok2, indexOf + 1));
							pushOut = true;
						} catch (FormatException) {
							if (errListFlag) {
								errList.Add(SErrors.GetText("garbled-pattern-val",
								    new object[] { elmName, timerName, tok2 }));
							}
							nErrors++;
						}
						if (!pushOut) {
							continue;
						}
						// Both ends must lie in [minVal, maxVal] and the range must not run
						// backwards; "10-5" is rejected even though both ends are in range.
						if (i1 > maxVal ||
						    i1 < minVal ||
						    i2 > maxVal ||
						    i2 < minVal ||
						    i1 > i2) {
							if (errListFlag) {
								errList.Add(SErrors.GetText("pattern-val-beyond-range",
								    new object[] { elmName, timerName, tok2 }));
							}
							nErrors++;
						} else {
							newPattern.Add(i1, i2);
						}
					} else {
						try {
							i1 = JInteger.ParseInt(tok2);
							pushOut = true;
						} catch (FormatException) {
							if (errListFlag) {
								errList.Add(SErrors.GetText("garbled-pattern-val",
								    new object[] { elmName, timerName, tok2 }));
							}
							nErrors++;
						}
						if (!pushOut) {
							continue;
						}
						if (i1 < minVal || i1 > maxVal) {
							if (errListFlag) {
								errList.Add(SErrors.GetText("pattern-val-beyond-range",
								    new object[] { elmName, timerName, tok2 }));
							}
							nErrors++;
						} else {
							newPattern.Add(i1);
						}
					}
				}
				// The pattern is stored even when some tokens failed, holding only the good
				// values; the caller decides by the returned error count.
				schedPatterns[which] = newPattern;
			} else {
				if (errListFlag) {
					errList.Add(SErrors.GetText("garbled-pattern-val",
					    new object[] { elmName, timerName, pattern }));
				}
				nErrors++;
			}

			return nErrors;
		}

		/**
		 * Given a string, returns it without white space.
		 */
		public static string RemoveSpace(string @string) {
			StringBuilder sb = new StringBuilder(@string);
			// Scanning backwards keeps the indexes of characters not yet checked unchanged as
			// whitespace is removed.
			for (int j = sb.Length - 1; j >= 0; j--) {
				if (Char.IsWhiteSpace(sb[j])) {
					sb.Remove(j, 1);
				}
			}
			return StringSupport.CreateString(sb);
		}
	}
}
