/*
 * Holds one metrics sample for a spreadsheet export. ExcelData builds one row for each metrics
 * element it parses, and the getters return the stored values unchanged.
 */
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Ui.Common {
    public class ExcelRow {
        /// <summary>
        /// Taken from the count attribute of the metrics element.
        /// </summary>
        private int Messages;
        private int Faults;
        private int AvgResp;
        private int MaxResp;
        /// <summary>
        /// Both times are null when the sample has no timestamp. EndTime is StartTime plus the
        /// buffer's sampling period, for example 5000 ms for the seconds buffer.
        /// </summary>
        private JDate StartTime;
        private JDate EndTime;

        public ExcelRow(int messages, int faults, int avgResp, int maxResp, JDate startTime, JDate endTime) {
            Messages = messages;
            Faults = faults;
            AvgResp = avgResp;
            MaxResp = maxResp;
            StartTime = startTime;
            EndTime = endTime;
        }

        public virtual int GetMessages() {
            return Messages;
        }

        public virtual int GetFaults() {
            return Faults;
        }

        public virtual int GetAvgResp() {
            return AvgResp;
        }

        public virtual int GetMaxResp() {
            return MaxResp;
        }

        public virtual JDate GetStartTime() {
            return StartTime;
        }

        public virtual JDate GetEndTime() {
            return EndTime;
        }
    }
}
