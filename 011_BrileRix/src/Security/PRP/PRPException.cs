/*
 * Carries a numeric reason code alongside a message and an inner exception, with REASONS giving
 * the text for each code. Constructors that take a code build the message from ReasonToString, and
 * constructors without one leave the reason at NONE. SetFault switches the reason to SOAP_FAULT
 * and stores the fault's code, reason and detail, which GetStringReason then prefers over the
 * table text.
 */
using System;
using BrileRix.Framework;
using BrileRix.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP
{
	[Serializable]
	public class PRPException : RuntimeExceptionWithCause 
	{
		public const int NONE = 0;
		public const int ALREADY_INITIALIZED = 1;
		public const int CREATE_SCRIPT_MISSING = 2;
		public const int REF_TABLE_MISSING = 3;
		public const int INVALID_CFG = 4;
		public const int CLASS_NOTFND = 5;
		public const int DBCONNECT_FAILED = 6;//failed to open a db connection
		public const int AP_ALREADY_ADDED = 7;//policy already added
		public const int AP_ID_NOTDEFINED = 8;//ap id is missing
		public const int AP_NOKEY_TO_REMOVE = 9;
		public const int RESOURCE_ALREADY_EXIST = 10;//target already defined
		public const int NOT_A_WRITER = 11;//method call not authorized on a readonly accessor
		public const int READONLY_AP = 12;//cannot change a read-only policy
		public const int DBINITID_FAILED = 13;
		public const int INVALID_PRP_URL = 14;
		public const int LOGIN_FAILED = 15;//failed to login to the storekeeper
		public const int ACCESS_GROUP_FAILED = 16;//failed checking the group name in the storekeeper
		public const int CONVERT_ERROR = 17;//failed to convert the policy
		public const int DBDEFAULT_FAILED = 18;//failed to create the default database tables
		public const int INITDB_FAILED = 19;//failed to initialize the db controller
		public const int NEED_LOGIN = 20;//need to login before accessing the storekeeper
		public const int SOAP_FAULT = 21;//soap fault
		public const int STATE_UNINITIALIZED = 22;//policy without an add or remove action state
		public const int STATE_NOT_MANAGED = 23;//policy neither cached nor pending, and no target

    /// <summary>
    /// Indexed by the reason constants above, so the entry order must match them; a new constant
    /// needs its text at the same index, or ReasonToString returns the wrong text or the unknown
    /// form.
    /// </summary>
    public static readonly String[] REASONS = new String [] {
			"none",
			"PRP already initialized",
			"creation table script missing",
			"reference table missing",
			"unexpected null value in configuration parameter",
			"driver class not found",
			"DB connection failed",
			"Policy already added - cannot add twice",
			"Policy identifier not defined",
			"at least the Policy id or Target should be defined",
			"target already defined",
			"method call not authorized on a read-only accessor",
			"cannot change the read-only policy",
			"failed to get the maximum Id of the PRP database",
			"invalid URL specified for the PolicyStorekeeper address",
			"failed to log to the remote policy storekeeper",
			"failed checking the group name in the storekeeper",
			"failed to convert the policy",
			"failed to create the default database tables",
			"failed to initialize the DB controller",
			"need to login before accessing the storekeeper",
			"SOAPFault",
			"the policy state is not initialized",
			"the policy is not managed by this accessor"
		};


		/// <summary>
		/// Set to this exception itself by _AP_Init on every constructor path.
		/// </summary>
		private Exception Cause;
		private int Reason;
		private QName FaultCode;
		private String FaultReason;
		private String FaultDetail;

		public PRPException(Exception cause):base("PRPException",cause){
			_AP_Init();
		}

		/// <summary>
		/// The message reads "reason text: cause message", so code 6 gives "DB connection failed: "
		/// plus the cause's text; cause must be non-null because its Message is read before the
		/// body runs.
		/// </summary>
		public PRPException(Exception cause, int r) : base(Support.ToString(ReasonToString(r)) + ": " + Support.ToString(cause.Message), cause) {
			_AP_Init();
			Reason = r;
		}

		public PRPException(String s, Exception cause) : base(s, cause) {
			_AP_Init();
		}

		public PRPException(String s) : base(s) {
			_AP_Init();
		}

		public PRPException(int r, Exception cause) : base(ReasonToString(r), cause) {
			_AP_Init();
			Reason = r;
		}

		/// <summary>
		/// Chains to the string constructor, so the message is just the reason text and _AP_Init
		/// still runs.
		/// </summary>
		public PRPException(int r) : this(ReasonToString(r)) {
			Reason = r;
		}

		/// <summary>
		/// The message joins the caller's text and the reason text with " - ", so ("open", 4) gives
		/// "open - unexpected null value in configuration parameter".
		/// </summary>
		public PRPException(String s, int r) : this(Support.ToString(s) + " - " + Support.ToString(ReasonToString(r))) {
			Reason = r;
		}

		public virtual void SetReason(int r) {
			Reason = r;
		}

		public virtual int GetReason() {
			return Reason;
		}

		public virtual String GetStringReason() {
			// A stored fault reason overrides the table only for a SOAP fault; SOAP_FAULT without
			// a stored reason falls back to "SOAPFault".
			if (Reason == SOAP_FAULT && FaultReason!=null) {
				return FaultReason;
			}
			return ReasonToString(Reason);
		}

		public static String ReasonToString(int r) {
			// Out-of-range codes return text instead of throwing: the table holds 24 entries, so
			// ReasonToString(24) yields "unknown reason: 24", and -1 does the same.
			if (r < 0 || r >= REASONS.Length) {
				return "unknown reason: " + r;
			}
			return REASONS[r];
		}

		public virtual bool IsSOAPFault(){
			return Reason == SOAP_FAULT;
		}

		public virtual void SetFault(QName code, String reason, String detail) {
			// Setting a fault overwrites any earlier reason code, so IsSOAPFault is true
			// afterwards.
			Reason = SOAP_FAULT;
			FaultCode = code;
			FaultReason = reason;
			FaultDetail = detail;
		}

		/// <summary>
		/// Copies the fault fields from a status such as a PRPResult; status must be non-null.
		/// </summary>
		public virtual void SetFault(PRPStatus status) {
			Reason = SOAP_FAULT;
			FaultCode = status.GetFaultCode();
			FaultReason = status.GetFaultReason();
			FaultDetail = status.GetFaultDetail();
		}

		public virtual QName GetFaultCode() {
			return FaultCode;
		}

		public virtual String GetFaultReason() {
			return FaultReason;
		}

		public virtual String GetFaultDetail() {
			return FaultDetail;
		}
		private void _AP_Init(){
		Cause=this;
	}
	}
}
