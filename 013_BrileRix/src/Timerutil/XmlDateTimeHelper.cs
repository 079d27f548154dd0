using System;
using System.Text;
using BrileRix.Framework.Text;

namespace BrileRix.Timerutil {
    public class XMLDateTimeHelper {
        /// <summary>
        /// The private constructor keeps the class from being instantiated, so callers use only its
        /// static method.
        /// </summary>
        private XMLDateTimeHelper() {}

        /// <summary>
        /// Appends df's text for date to sbuf and returns that same builder, so calls can be
        /// chained.
        /// </summary>
        internal static StringBuilder Format(XMLDateTimeFormat df, BrileRix.Framework.Util.JDate date, StringBuilder sbuf) {
            String s = df.Format(date);
            sbuf.Append(s);
            return sbuf;
        }
    }
}
