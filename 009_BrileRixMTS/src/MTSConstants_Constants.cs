namespace BrileRix.MTS
{
	using JFile = BrileRix.Framework.IO.JFile;

	///  <summary>   This holds the main constants for the MTS module.  </summary>
	public abstract class MTSConstants_Constants
	{
		/// <summary>
		/// These are the XML tag and attribute names used to read and write the MTS configuration.
		/// Changing one breaks configurations that were saved earlier.
		/// </summary>
		public const string MTS_LISTENER_CONFIG_TAG = "mtsConfiguration";
		public const string MTS_LOG_READER_TAG = "mtsLogReader";

		public const string EXT_PROPS_TAG = "extensionProps";
		public const string PROP_TAG = "property";

		public const string USE_MTS_LISTENER_TAG = "useMtsListener";
		public const string MTS_ENABLED_ATTR = "enable";
		public const string MTS_NUMBER_MTS_THREADS_ATTR = "numberMtsThreads";
		public const string MTS_RESPONSE_TIMEOUT_ATTR = "responseTimeoutMillis";
		public const string MTS_MAX_EXCHANGE_Q_SIZE_ATTR = "maxExchangeQueueSize";
		public const string MTS_LOG_READER_IMPL_ATTR = "logReaderImplClass";
		public const string MTS_LOG_NAME_ATTR = "logName";
		public const string MTS_LOG_LOC_ATTR = "logLocation";
		/// <summary>
		/// startReadingAt = Bookmark | Beginning | Present 
		/// </summary>
		public const string MTS_LOG_BOOKMARK_ATTR = "startReadingAt";
		public const string MTS_LOG_READER_WAIT_PERIOD_ATTR = "logReaderWaitMillis";

		public const string NAME_ATTR = "name";
		public const string VALUE_ATTR = "value";

		/// <summary>
		/// indirectly identifies MTS as the listener usage module being used 
		/// </summary>
		public static readonly string MTS_LISTENER_USAGE_CLASS;

		static MTSConstants_Constants()
		{
			// The assembly-qualified name ties this value to the assembly that holds
			// MTSListenerUsage. It changes whenever that assembly's identity changes.
			MTS_LISTENER_USAGE_CLASS = (typeof(MTSListenerUsage)).AssemblyQualifiedName;
		}
	}
}
