/*
 * Walks every header of a servlet request as name/value pairs. Each Next moves to the next value
 * of the current name, or else to the first value of the next name that has any. Name and Value
 * return the current pair and are null before the first successful Next.
 */
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Util;
using MessageHeaderIterator = BrileRix.Wsutility.Messaging.Messages.MessageHeaderIterator;

namespace BrileRix.Wsutility.Messaging.Transports.Http.Servlet {
    internal class ServletRequestHeaderIterator : MessageHeaderIterator {
        private IJHttpServletRequest M_req;
        private IJEnumerator M_headerNames;
        private IJEnumerator M_curValues;
        private string M_name;
        private string M_value;

        internal ServletRequestHeaderIterator(IJHttpServletRequest req) {
            M_req = req;
            M_headerNames = req.GetHeaderNames();
            M_curValues = null;
        }

        public virtual bool Next() {
            // Remaining values of the current header are returned before the next name is fetched.
            if ( M_curValues != null && M_curValues.HasMoreElements() ) {
                M_value = (string)M_curValues.NextElement();
                return true;
            }
            while ( M_headerNames.HasMoreElements() ) {
                M_name = (string)M_headerNames.NextElement();
                M_curValues = M_req.GetHeaders(M_name);
                // Names with no values are skipped, and the loop goes on to the next name.
                if ( M_curValues.HasMoreElements() ) {
                    M_value = (string)M_curValues.NextElement();
                    return true;
                }
            }
            return false;
        }

        public virtual string Name() { return M_name; }
        public virtual string Value() { return M_value; }
    }
}
