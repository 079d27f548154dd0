using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model;
using BrileRix.Xmlaccess;

namespace BrileRix.Products.Deved.Ui.Common {
    public class ExcelData {
        private JArrayList Samples;
        private int BufferId;

        private static readonly JDateFormat Sdf = new JSimpleDateFormat("ddMMMyyyy-HHmmss");

        /// <summary> Generates an ExcelData object based on relevant data in samples XML.
        ///
        /// Relevant portion of a sample XML file after the HTTP headers:
        /// <uimetrics>
        ///   <metrics count="1" faults="0" avgResp="34" maxResp="0" timestamp="1022787011773" />
        ///   <metrics count="1" faults="0" avgResp="37" maxResp="0" timestamp="1022787014836" />
        ///   <metrics count="1" faults="0" avgResp="37" maxResp="0" timestamp="1022787019840" />
        ///   <metrics count="1" faults="0" avgResp="36" maxResp="0" timestamp="1022787024843" />
        ///   <metrics count="1" faults="0" avgResp="32" maxResp="0" timestamp="1022787027845" />
        ///   <metrics count="1" faults="0" avgResp="33" maxResp="0" timestamp="1022787034852" />
        ///   <metrics count="1" faults="0" avgResp="34" maxResp="0" timestamp="1022787037853" />
        ///   <metrics count="1" faults="0" avgResp="35" maxResp="0" timestamp="1022787044864" />
        ///   <metrics count="1" faults="0" avgResp="34" maxResp="0" timestamp="1022787047868" />
        /// </uimetrics>
        ///
        /// Notes on the timestamps:
        /// - The startTime of a sample is its timestamp, and the endTime is the timestamp PLUS
        ///   the sampling period of the buffer (5 sec for the 5 minute buffer, 1 min for the
        ///   1 hour buffer, 1 hr for the 60 hour buffer).
        /// - Samples without a timestamp get no startTime and endTime.
        /// </summary>
        public ExcelData(String samplesXML, int bufferId) {
            BufferId = bufferId;
            //adding five second offset
            long offset = 5000;
            // The offset is the sampling period in milliseconds; an unknown buffer id keeps the
            // 5000 ms default.
            switch (bufferId) {
                case KomMetrics_Constants.SECONDS_BUFFER: // five minute buffer
                    offset = 5000;
                    break;
                case KomMetrics_Constants.MINUTES_BUFFER: // one hour buffer
                    offset = 60000;
                    break;
                case KomMetrics_Constants.HOURS_BUFFER: // sixty hour buffer
                    offset = 60 * 60000;
                    break;
            }

            Samples = new JArrayList();

            DocumentInstance document = DocumentInstanceFactory.Create(samplesXML, false);

            XmlDocument XMLDoc = document.GetDOM();
            // Takes the first child as the uimetrics root; a leading declaration or comment node
            // would break this.
            XmlNode uimetrics = XMLDoc.FirstChild;
            // Get us all of the metrics children
            XmlNodeList childrenList = uimetrics.ChildNodes;
            for (int i = 0;i < childrenList.Count;i++) {
                XmlNode child = childrenList.Item(i);
                // Skips whitespace and other non-element nodes among the metrics children.
                if (child is XmlElement) {
                    XmlElement theItem = (XmlElement)child;
                    // Gather all of the info on this metric
                    int count = JInteger.ParseInt(theItem.GetAttribute("count"));
                    int faults = JInteger.ParseInt(theItem.GetAttribute("faults"));
                    int avgResp = JInteger.ParseInt(theItem.GetAttribute("avgResp"));
                    int maxResp = 0;
                    String maxRespStr = theItem.GetAttribute("maxResp");
                    if (maxRespStr != null && maxRespStr.Length > 0) {
                        maxResp = JInteger.ParseInt(maxRespStr);
                    }
                    String timestampStr = theItem.GetAttribute("timestamp");
                    JDate startTime = null;
                    JDate endTime = null;
                    if (timestampStr != null && timestampStr.Trim().Length > 0) {
                        long timestamp = JLong.ParseLong(timestampStr);
                        startTime = new JDate(timestamp);

                        // For example, a timestamp of 1022787011773 with the one-hour buffer gives
                        // an end time of 1022787071773.
                        endTime = new JDate(timestamp + offset);
                    }

                    // Add the row of data
                    Samples.Add(new ExcelRow(count, faults, avgResp, maxResp, startTime, endTime));
                }
            }
        }

        private static String GetTimeScale(int bufferId) {
            switch (bufferId) {
                case KomMetrics_Constants.SECONDS_BUFFER:
                    return "5minute";
                case KomMetrics_Constants.MINUTES_BUFFER:
                    return "1hour";
                case KomMetrics_Constants.HOURS_BUFFER:
                    return "60hour";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy.
        /// </summary>
        public virtual IJCollection GetSamples() {
            return Samples;
        }

        /// <summary>
        /// The start time is the first row's start time; it is null when there are no samples or
        /// that row had no timestamp.
        /// </summary>
        public virtual JDate GetStartTime() {
            if (Samples.Size() > 0) {
                ExcelRow theRow = (ExcelRow)Samples.Get(0);
                return theRow.GetStartTime();
            } else {
                return null;
            }
        }

        /// <summary>
        /// The end time is the last row's end time, so it assumes the rows are in time order.
        /// </summary>
        public virtual JDate GetEndTime() {
            int theSize = Samples.Size();
            if (theSize > 0) {
                ExcelRow theRow = (ExcelRow)Samples.Get(theSize - 1);
                return theRow.GetEndTime();
            } else {
                return null;
            }
        }

        public virtual String MakeFilename(String id) {
            JDate theDate = new JDate();
            //i.e., converts "localhost:6688/greetingsService-1.0" to
            //      "greetingsService-1.0"
            String theId = id.Replace(KomUtils.ID_SEPARATOR[0], '/');
            int index = theId.LastIndexOf("/");
            if (index < 0) {
                return Support.ToString(id) + "-" + Support.ToString(GetTimeScale(BufferId)) + "-" + Support.ToString(Sdf.Format(theDate)) + ".xls";
            } else {
                // For example, "localhost:6688/greetingsService-1.0" with buffer 1 gives
                // "greetingsService-1.0-1hour-<stamp>.xls".
                return Support.ToString(BrileRix.System_Mappings.String.substring(id, index + 1)) + "-" + Support.ToString(GetTimeScale(BufferId)) + "-" + Support.ToString(Sdf.Format(theDate)) + ".xls";
            }
        }
    }
}
