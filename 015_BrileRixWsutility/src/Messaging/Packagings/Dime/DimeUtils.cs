using System;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Wsutility.Messaging.Packagings.Dime
{
    /// <summary>
    /// Mapping between Dime Type URIs and IANA MIME media types
    /// </summary>
    /// <remarks>
    /// Since the DimeType supplied in a dime record comes in URI format it
    /// is necessary to have a mapping from the dimeType to an IANA MIME
    /// media type.  The following class functions as a singleton (per
    /// Java VM installation) to manage this mapping, including a default
    /// for the SOAP message.
    /// </remarks>
    public class DimeUtils
    {
        /// <summary>
        /// Assigned in the static constructor, so it exists before RegisterDimeType is first
        /// called.
        /// </summary>
        private static JHashMap S_typeMap;

        // public fields

        /// <summary>
        /// Default media type of a message part
        ///</summary>
        /// <remarks>
        /// We default to OCTET STREAM, in order to recognize errors
        /// more easily.
        /// </remarks>
        public const string DEFAULT_MEDIA_TYPE = "application/octet-stream";

        /// <summary>
        /// Dime media type for the first part
        /// </summary>
        public const string DIME_MEDIA_TYPE = "application/dime";

        /// <summary>
        /// SOAP envelope namespace URI(schema like unique ID)
        /// </summary>
        public const string SOAP_ENVELOPE_URI = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// SOAP media type.
        /// </summary>
        public const string SOAP_MEDIA_TYPE = "text/xml";

        /// <summary>
        /// Both arguments are required; a later registration for the same URI replaces the earlier
        /// media type.
        /// </summary>
        public static void RegisterDimeType(string typeUri, string mediaType)
        {
            if (typeUri == null)
            {
                throw new NullReferenceException("typeUri is null");
            }
            if (mediaType == null)
            {
                throw new NullReferenceException("mediaType is null");
            }
            S_typeMap.Put(typeUri, mediaType);
        }

        public static string MapDimeType(string typeUri, string dflt)
        {
            // The lookup is by exact string, with no normalisation of the URI.
            string type = (string)S_typeMap.Get(typeUri);
            if (type == null)
            {
                // The fallback may itself be null if the caller passes null.
                type = dflt;
            }
            return type;
        }


        static DimeUtils()
        {
            S_typeMap = new JHashMap();
            // Registers the SOAP envelope URI, so SOAP envelope records map to text/xml without
            // any caller registering them.
            RegisterDimeType(SOAP_ENVELOPE_URI, SOAP_MEDIA_TYPE);
        }
    }
}
