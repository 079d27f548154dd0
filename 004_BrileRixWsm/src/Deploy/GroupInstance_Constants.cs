/*
 * Names the record fields of a correlation group, its messages and its keys, and builds the dotted
 * paths to the message and key records from the root "correlation". The exception and annotation
 * path constants build on GROUP_PATH.
 */
using System;

namespace BrileRix.Wsm.Deploy
{
	
	
	
	public abstract class GroupInstance_Constants
	{
		
		
		/// <summary>
		/// Root segment of every path built here and in the exception and annotation constants.
		/// </summary>
		public const string GROUP_PATH = "correlation";
		
		
		public const string ID_PROP = "id";
		
		
		public const string STARTTIME_PROP = "startTime";
		
		
		public const string ENDTIME_PROP = "endTime";
		
		
		public const string NAME_PROP = "name";
		
		
		public const string DEFID_PROP = "definition-id";
		
		
		/// <summary>
		/// Differs from the exception's "correlation-keys" field, so the two must not be swapped.
		/// </summary>
		public const string KEYS_PROP = "correlationKeys";
		
		
		public const string EXCEPTIONS_PROP = "exceptions";
		
		
		public const string MESSAGES_PROP = "messages";
		
		
		/// <summary>
		/// Message and key records both link back to their group through this shared field name.
		/// </summary>
		public const string MSG_CORRID_PROP = "correlation-id";
		
		
		public const string MSG_NUMBER_PROP = "messageNumber";
		
		
		public const string MSG_SVC_PROP = "service";
		
		
		public const string MSG_OP_PROP = "operation";
		
		
		public const string MSG_PHASE_PROP = "phase";
		
		
		public const string MSG_ARRIVALTIME_PROP = "arrivalTime";
		
		
		public const string MSG_ARRTIMEMS_PROP = "arrivalTimeMS";
		
		
		public const string MSG_LOGLOC_PROP = "logLocation";
		
		
		public const string MSG_LOGADDR_PROP = "logAddress";
		
		
		public const string MSG_SENDER_PROP = "sender";
		
		
		public const string KEY_CORRID_PROP = "correlation-id";
		
		
		public const string KEY_INDEX_PROP = "index";
		
		
		public const string KEY_VALUE_PROP = "keyValue";
		
		/// <summary>
		/// Resolves to "correlation.messages"; KEYS_PATH likewise gives
		/// "correlation.correlationKeys".
		/// </summary>
		public static readonly System.String MESSAGES_PATH = GROUP_PATH + "." + MESSAGES_PROP;
		public static readonly System.String KEYS_PATH = GROUP_PATH + "." + KEYS_PROP;
	}
}
