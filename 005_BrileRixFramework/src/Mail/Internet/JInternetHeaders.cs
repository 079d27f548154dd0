/*
 * Header collection in which AddHeader keeps nothing, and GetAllHeaders enumerates a newly made
 * JHashtable on each call.
 */
using BrileRix.Framework.Util;

namespace BrileRix.Framework.Mail.Internet
{
    public class JInternetHeaders
    {
        public JInternetHeaders() {
        }

        public void AddHeader (string name, string value) {
        }

        public IJEnumerator GetAllHeaders () {
            JHashtable headers  = new JHashtable();
            return headers.Elements();
        }
    }
}
