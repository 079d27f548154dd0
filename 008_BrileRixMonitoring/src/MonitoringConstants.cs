using BrileRix.Xmlaccess.Xml;
using BrileRix.Instruments;


namespace BrileRix.Monitoring
{
    /// <summary>
    /// BrileRix Monitoring constants.   
    /// </summary>
    public abstract class MonitoringConstants: InstrumentConstants
    {

        /// <summary>
        /// The facility's publishing domain.
        /// </summary>                       
        public const string PUBLISHING_DOMAIN = "urn:brilerix.com/amf/publishers/instrumentUpdates";

        /// <summary>
        /// The facility's name.
        /// </summary>
        public const string FACILITY_NAME = "com.brilerix.monitoring";

        /// <summary>
        /// The facility's description.
        /// </summary>
        public const string FACILITY_DESC = "Web Service Monitoring";

        /// <summary>
        /// The facility's version.
        /// </summary>
        public const string FACILITY_VER = "0.1";

        /// <summary>
        /// Keyword that indicates that an instrument is implemented by a facility.
        /// </summary>
        public const string FACILITY_DEFINED_INSTRUMENT = "facility";

        /// <summary>
        /// Keyword that indicates that an instrument is user defined.
        /// </summary>
        public const string USER_DEFINED_INSTRUMENT = "user";

        /// <summary>
         /// Keyword that indicates that an instrument should not be shared across
         /// different generations.
         /// </summary>
        public const string GENERATIONS_DONT_SHARE = "noshare";
    }
}
