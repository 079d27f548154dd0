namespace BrileRix.Protocol.Mime
{
    /// <summary>
    /// Tests on media types.
    /// </summary>
    public class MimeHelper
    {
        /// <summary>
        /// True for XML media types: text/xml, application/xml, the external parsed
        /// entity types and any "+xml" subtype such as application/soap+xml.
        /// </summary>
        public static bool IsXML(MimeType type)
        {
            if (type == null || type.GetSubType() == null)
                return false;
            string sub = type.GetSubType().ToLower();
            if (sub.EndsWith("+xml"))
                return true;
            return (type.IsType("text") || type.IsType("application"))
                && (sub == "xml" || sub == "xml-external-parsed-entity");
        }
    }
}
