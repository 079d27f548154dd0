namespace BrileRix.DataStore.Broker.XML
{
    using System;
#pragma warning disable 1591
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Store;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
#pragma warning restore 1591

    /// <summary>
    /// The type converter for the XMLBroker. Supports conversion to and from 
    /// <c>string</c> types only.
    /// </summary>
#pragma warning disable 1591
    public class XMLTypeConverter : TypeConverter
#pragma warning restore 1591
    {
        private static readonly string CLASS_NAME = "com.brilerix.datastore.broker.xml" + ".XMLTypeConverter";
        private static readonly TextManager TxtMgr = Package.Errors;
        private static Logger Logger = Logging.Logger.GetLogger(CLASS_NAME);
        
        /// <summary>
        /// The XML 'null' attribute to use for a string instead of the 
        /// value "null" or an empty string "".
        /// </summary>
        public const string XML_NULL = "";
        
        /// <summary>
        /// Constructor for the type converter.
        /// </summary>
        /// <param name="config">The channel configuration settings.</param>
        public XMLTypeConverter(StoreConfig config) : base(config) {}

        /// <summary>
        /// <p>Convert the given value to the new type. The 'value' parameter must not
        /// be null and of the type indicated by the 'from' parameter.</p>
        /// <p>If toType is the String(name of type) the following properties are
        /// recognized:</p>
        /// <ul>
        /// <li>null - indicates that an XML null attribute is desired in the output.</li>
        /// <li>object - the result of <c>value.toString()</c> will be returned.
        /// <c>java.lang.Date</c> objects will be converted to the string representation
        /// of their time as indicated by value.getTime()</li>
        /// </ul>       
        /// </summary>
        /// <param name="fromType">The value type.</param>
        /// <param name="toType">The desired type.</param>
        /// <param name="value">The value to convert from.</param>
        /// <returns>The converted value.</returns>  
        public override Object Convert(Type fromType, Type toType, Object value) 
        {
            if (toType == typeof(string))
            {
                if (value == null)
                {
                    return XML_NULL;
                }
                else if (value is JDate)
                {
                    return JLong.ToString(((JDate) value).GetTime());
                }
                else
                {
                    return value.ToString();
                }
            }
            else
            {
                String msg = TxtMgr.GetText("conversion-type-not-supported-err", 
                                            (toType == null ? "null" : toType.FullName), 
                                            GetType().FullName);        
                
                TraceHelper.Error(Logger, msg);

                throw new DataStoreException(msg);
            } 
        }
    }
}
