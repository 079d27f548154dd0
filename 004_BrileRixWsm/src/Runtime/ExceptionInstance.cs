namespace BrileRix.Wsm.Runtime
{
	using BrileRix.Framework;
	using System;
	using System.Xml;

	/// <summary>An instance of an exception rule.
	/// When a rule expression evaluates to "true", it generates an ExceptionInstance which is then published in the UI.</summary>
	public class ExceptionInstance
	{
		protected internal static BrileRix.Logging.Logger Lgr;

		/// <summary>The formatted timestamp for the create time of the exception.</summary>
		private String MCreateTime;

		/// <summary>The explanation for this exception.</summary>
		private String MExplanation;

		/// <summary>The create time of the exception.</summary>
		private long MCreateTimeUnformatted;

		/// <summary>The name of the exception template from which this instance was created.</summary>
		private String MTemplateName;

		/// <summary>The name of the rule from which this instance was created.</summary>
		private String MRuleName;

		/// <summary>The application instance with which this exception is associated.</summary>
		private Application MAppInstance;

		/// <summary>ID number uniquely identifying this exception.</summary>
		private long MID;

		/// <summary>True if this exception has been resolved, false otherwise.</summary>
		private bool MResolved;

		/// <summary>DOM node containing status faults (if any) from an 
		/// attempt to resolve this exception.  If null, no resolution
		/// actions have been executed, or the actions executed had no faults.</summary>
		private XmlNode MResolutionFaults;

		/// <summary>Construct an instance of an exception.</summary>
		/// <param name="ruleName">name of the rule from which this instance is created</param>
		public ExceptionInstance(String ruleName)
		{
			// The ID starts at 0 and the resolved flag starts false; subclasses such as
			// TriggeredExcInstance then overwrite the ID.
			_AP_Init();
			MRuleName = ruleName;
		}

		/// <summary>Return the Application object associated with this exception.</summary>
		/// <returns>Application object</returns>
		public virtual Application GetAppInstance()
		{
			return MAppInstance;
		}

		/// <summary>Return the Application object associated with this exception.</summary>
		/// <returns>Application object</returns>
		public virtual Application GetApplication()
		{
			return MAppInstance;
		}

		/// <summary>Return the id number of the application definition associated with this exception.</summary>
		/// <returns>id number, or -1 if no application is associated</returns>
		public virtual int GetApplicationIdNumber()
		{
			// The -1 result marks "no application"; callers must check for it before using the
			// number as a definition id.
			int idNumber = -1;
			if (MAppInstance != null)
			{
				idNumber = MAppInstance.GetAppDef().GetIdNumber();
			}
			return idNumber;
		}

		/// <summary>Return the full name of the application returned by {@link #GetApplication}.
		/// </summary>
		/// <returns>full name of the application definition</returns>
		public virtual String GetApplicationName()
		{
			// Unlike GetApplicationIdNumber, this does not guard against a missing application, so
			// it must only be called after SetAppInstance has given this exception a non-null
			// application.
			return MAppInstance.GetAppDef().GetFullName();
		}

		/// <summary>"Decorate" the exception with an explanation.
		/// </summary>
		/// <param name="explanation">Human-readable String that describes reasons why a particular 
		/// exception has occurred.</param>
		public virtual void SetExplanation(String explanation)
		{
			MExplanation = explanation;
		}

		/// <summary>Retrieve the value of the "explanation" property of this exception instance, as set
		/// by {@link #SetExplanation}.</summary>
		/// <returns>explanation</returns>
		public virtual String GetExplanation()
		{
			return MExplanation;
		}

		/// <summary>Checks if this exception has been resolved.</summary>
		/// <returns>true if exception is resolved, false otherwise</returns>
		public virtual bool IsResolved()
		{
			return MResolved;
		}

		/// <summary>Sets whether the exception has been resolved</summary>
		/// <param name="resolved">true if the exception is resolved, false otherwise</param>
		public virtual void SetResolved(bool resolved)
		{
			MResolved = resolved;
		}

		/// <summary>Sets the application instance that caused this exceptions</summary>
		/// <param name="appInstance">ApplicationInstance object</param>
		public virtual void SetAppInstance(Application appInstance)
		{
			MAppInstance = appInstance;
		}

		/// <summary>Get the id for this newly created exception instance</summary>
		/// <returns>ID number of the exception</returns>
		public virtual long GetID()
		{
			return MID;
		}

		/// <summary>Set the id for this newly created exception instance to
		/// the value specified.</summary>
		/// <param name="ID">ID number for the exception</param>
		public virtual void SetID(long ID)
		{
			MID = ID;
		}

		/// <summary>Get the template name of the exception instance.</summary>
		/// <returns>template name</returns>
		public virtual String GetTemplateName()
		{
			return MTemplateName;
		}

		/// <summary>Set the template name of the exception instance.</summary>
		/// <param name="templateName">- name of the template</param>
		public virtual void SetTemplateName(String templateName)
		{
			MTemplateName = templateName;
		}

		/// <summary>getRuleName</summary>
		/// <returns>Name of the rule assoiciated with this exception.</returns>
		public virtual string GetRuleName()
		{
			return MRuleName;
		}

		/// <summary>setRuleName</summary>
		/// <param name="ruleName">Name of the rule assoiciated with this exception.</param>
		public virtual void SetRuleName(String ruleName)
		{
			MRuleName = ruleName;
		}

		/// <summary>Set the name of the exception template handling this exception.</summary>
		/// <param name="_value">name of the template</param>
		public virtual void SetExceptionHandler(String _value)
		{
			// This writes the same field as SetTemplateName, so whichever of the two is called
			// last sets the template name.
			MTemplateName = _value;
		}

		/// <summary>Returns a string indicating the template name and instance ID of this exception.</summary>
		/// <returns>string</returns>
		public override String ToString()
		{
			// The ID is included so that two instances from the same template are told apart in
			// log output.
			return Support.ToString(MTemplateName) + " instance " + MID;
		}

		/// <summary>Set document containing actions status faults XML.
		/// </summary>
		/// <param name="actionStatusFaults">- a document containing an XML
		/// element with any resolution events that were unsucessful.
		/// </param>
		public virtual void SetResolutionFaults(XmlNode actionStatusFaults)
		{
			MResolutionFaults = actionStatusFaults;
		}

		/// <summary>Retrieve document containing actions status faults</summary>
		/// <returns>all resolution faults for exception. See setResolutionFaults
		/// for a description of the data returned and the format.
		/// </returns>
		public virtual XmlNode GetResolutionFaults()
		{
			return MResolutionFaults;
		}

		static ExceptionInstance()
		{
			// The logger is bound once per type, before any instance is built, so subclasses can
			// log through Lgr.
			Lgr = BrileRix.Logging.Logger.GetLogger("com.brilerix.wsm.runtime.ExceptionInstance");
		}

		private void _AP_Init()
		{
			MID = 0L;
			MResolved = false;
		}
	}
}
