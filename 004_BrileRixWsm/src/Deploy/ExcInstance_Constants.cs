/*
 * Names the record fields of an exception instance and its four status strings, and builds the
 * exceptions path from the group path.
 */
using System;

namespace BrileRix.Wsm.Deploy
{
	
	
	
	public abstract class ExcInstance_Constants
	{
		
		
		public const string ID_PROP = "id";
		
		
		/// <summary>
		/// Same string as the group's message and key "correlation-id" fields; it holds the owning
		/// group's id.
		/// </summary>
		public const string GROUPID_PROP = "correlation-id";
		
		
		public const string GROUPKEYS_PROP = "correlation-keys";
		
		
		public const string TYPE_PROP = "type";
		
		
		public const string PRIO_PROP = "priority";
		
		
		public const string STATUS_PROP = "status";
		
		
		public const string CTIME_PROP = "detectionTime";
		
		
		public const string TRIGMSG_PROP = "trigger";
		
		
		public const string EXPLAIN_PROP = "explanation";
		
		
		public const string MSGNO_PROP = "currentMessage";
		
		
		public const string ANNOS_PROP = "annotations";
		
		
		/// <summary>
		/// IsResolved treats only Resolved and AutoResolved as resolved, so Open and Closed both
		/// count as unresolved.
		/// </summary>
		public const string STATUS_OPEN = "Open";
		
		
		public const string STATUS_CLOSED = "Closed";
		
		
		public const string STATUS_RESOLVED = "Resolved";
		
		
		public const string STATUS_AUTO_RESOLVED = "AutoResolved";
		
		/// <summary>
		/// Resolves to "correlation.exceptions".
		/// </summary>
		public static readonly System.String EXCEPTIONS_PATH = GroupInstance_Constants.GROUP_PATH + "." + "exceptions";
	}
}
