namespace BrileRix.AgentNS.Log
{
	using System;
	using Action = BrileRix.AgentNS.Action;
	using System.Text;
	using System.Xml;
	using System.Xml.Xsl;
	using BrileRix.AgentNS.BackplaneNS.Intrinsics;
	using LogRecord = BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord;
	using BrileRix.AgentNS.Ref;
	using BrileRix.AgentNS.Transform;
	using BrileRix.DOM;
	using BrileRix.Framework;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Modman;
	using BrileRix.Util.Text;
	using BrileRix.Xmlaccess;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Xmlaccess.Utils;
	using BrileRix.Xmlaccess.Xml;

	public class LogAction: Action
	{
		private const String MGMT_NAMESPACE = "http://namespace.brilerix.com/amf";
		private static readonly String CLASS_NAME = ("com.brilerix.agent.log" + ".LogAction");
		private static Logger Logger = Logger.GetLogger(LogAction.CLASS_NAME);


		/// <summary> The set of destinations to write the Log record to.
		/// </summary>
		private JArrayList DestList = new JArrayList();

		/// <summary> The identifiers used in this document.
		/// </summary>
		private ReferenceTable DestTable = null;


		///<summary>xpath for logging portion of message</summary>
		private LogInputSelector LogSelector;
		private Transform LogTransform;
		private InputTransform OldLogTransform;


		// Cache the synopsis so we don't have to continually regenerate it.
		private String Synopsis = null;

		private static TextManager Errors = Package.Errors;


		/// <summary> Create a new log request.
		/// </summary>
		/// <exception cref="WebServiceConfigException">
		/// if the configuration is invalid.
		/// </exception>
		public LogAction(AgentConfig newConf, XmlNode root, ReferenceTable destTable)
			: base(newConf, root)
		{
			DestTable = destTable;

			// Process references and delay the configuration process until compile references is called.
			if (!IsAnyReference())
				Configure(newConf, root);
		}


		public override String GetSynopsis()
		{
			if (IsAnyReference())
				return Resolve().GetSynopsis();
			// Synopsis stays null when no destinations are configured.
			return Synopsis;
		}

		/// <summary> Execute this Log action.
		/// 
		/// </summary>
		/// <param name="ctx">
		/// The Admin backplane context in which this Log action executes.
		/// </param>
		/// 
		/// <returns> true to continue execution with the next action in the sequence, or
		/// false to abort it.
		/// </returns>
		public override Result Notify(Context ctx)
		{
			try
			{
				LogRecord rec = null;

				try
				{
					rec = GetRecord(ctx);
				}
				catch (XsltException tfe)
				{
					// We ought to never get here :-)
					Logger.Log(Level.SEVERE, "Unexpected transformation error in log action. :" + Support.ToString(tfe.Message));
					return ctx.SetProcessingFault(this, "Server.UnexpectedException", tfe, "Unexpected error getting data to log.");
				}
				catch (EmptyResultException e)
				{
					Logger.Log(Level.INFO, "A log action produced no data. Check your input specification. : " + Support.ToString(e.Message));
					ctx.SetErrorStatus(this, "Server.InvalidDocument", e, "Log action produced no data.");

					// We're done here, so move along
					return Result.CONTINUE_PHASE;
				}

				// rec is non-null here because every failure in GetRecord either throws or returns
				// earlier.
				Logger.Log(Level.FINEST, "LogAction {0} about to log:\n{1}", GetName(), rec.GetMessageString());

				// Destinations are logged in configuration order; an ActionException from one
				// skips the remaining destinations.
				for (int index = 0, size = DestList.Size(); index < size; index++)
				{
					LogDestination dest = (LogDestination)DestList.Get(index);
					dest.Log(ctx, this, rec);
				}
			}
			catch (ActionException ae)
			{
				Logger.Log(Level.WARNING, "A unclassified problem has prevented the " + Support.ToString(GetName()) + " log action from logging: " + Support.ToString(ae.Message) + ".");
			}
			catch (System.Threading.ThreadAbortException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				JCharArrayWriter charWriter = new JCharArrayWriter();

				ThrowableSupport.printStackTraceToWriter(e, new JPrintWriter(charWriter));

				Logger.Log(Level.SEVERE, "An internal failure has prevented the " + Support.ToString(GetName()) + " log action from logging: " + Support.ToString(e.ToString()) + "\n: Stack trace follows:\n" + new String(charWriter.ToCharArray()));

				// This is a problem our own code is likely to be the source of. Therefore, we'll return a
				// ServerFault.
				return ctx.SetProcessingFault(this, "Server.UnexpectedException", e, e.Message);
			}

			// Now we're done, so just proceed to the next action, if there is one.
			return Result.CONTINUE_PHASE;
		}



		/// <summary> Return the Log record.
		/// </summary>
		/// <param name="ctx">
		/// The context used to evaluate the message from.
		/// </param>
		/// 
		/// <exception cref="EmptyResultException">
		/// If the message evaluates to nothing.  This will be as a
		/// result of this version of the LogAction or of the
		/// configuration to dispatch the wrong message.
		/// </exception>
		/// <seealso cref="EmptyResultException">
		/// </seealso>
		/// <exception cref="XsltException">
		/// if the transformation can't be executed.
		/// </exception>
		private LogRecord GetRecord(Context ctx)
		{
			byte[] logMessage = null;

			String encoding = null;

			String sourceName = null;

			// Three sources: a selection passed through the configured transformation, a selection
			// serialized unchanged, or a whole named context document copied as its raw bytes and
			// encoding. Without a selector the deprecated logTransform is used.
			if (LogSelector != null)
			{
				XmlNode value;
				if (LogTransform != null)
				{
					value = LogSelector.Evaluate(ctx);
					logMessage = LogTransform.Evaluate(ctx, value);
					encoding = LogTransform.GetEncoding();
				}
				else
				{
					// sourceName stays null for node selections, so only whole-document records
					// carry a source name.
					sourceName = LogSelector.GetSourceDocument();
					if (sourceName == null)
					{
						value = LogSelector.Evaluate(ctx);
						IdentityTransformer idTransform = XSLTFactory.NewIdentityTransformer();
						// The XML declaration is dropped so the log text starts with the selected
						// content.
						idTransform.SetOutputProperty("omit-xml-declaration", "yes");
						logMessage = idTransform.TransformToBytes(value);
						encoding = idTransform.GetOutputProperty("encoding");
					}
					else
					{
						DocumentInstance input = ctx.Get(sourceName);
						if (input == null)
							throw new EmptyResultException("Input document '" + Support.ToString(sourceName) + "' isn't in the context");
						logMessage = input.GetSource();
						encoding = input.GetEncoding();
					}
				}
			}
			else
			{
				// (old style behavior)
				logMessage = OldLogTransform.Evaluate(ctx);
				encoding = OldLogTransform.GetEncoding();
			}

			// Every branch must supply an encoding, because the record decodes the bytes with it.
			if (encoding == null)
				throw new InvalidOperationException("Failed to recover encoding information while generating a log record.");

			LogRecord record = new LogRecordImpl(GetName(), sourceName);
			record.SetBytes(logMessage, encoding);

			return (record);
		}

		/// <summary> Configure this <code>LogAction</code>.
		/// 
		/// </summary>
		private void Configure(AgentConfig conf, XmlNode root)
		{
			XmlElement rootEl = (XmlElement)root;
			if (!DOM.IsNodeNamed(rootEl, MGMT_NAMESPACE, "log"))
			{
				conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors.GetString("invalid-config-tag-2"), rootEl.Name, "ap:log");
			}
			else
			{

				for (XmlNode child = DOM.GetFirstChildElement(root, MGMT_NAMESPACE); child != null; child = DOM.GetNextElement(child, MGMT_NAMESPACE))
				{
					if (IsBaseChild(child))
						continue;

					String name = child.LocalName;
					// A later input, logNode or logDocument replaces an earlier selector, so only
					// the last one counts and no "too many selectors" error is raised among them.
					if (name.Equals("input"))
					{
						LogSelector = new LogInputSelector(conf, child);
					}
					else if (name.Equals("transformation"))
					{
						LogTransform = new Transform(conf, child);
						// The transformation output also omits the XML declaration, matching the
						// identity path.
						LogTransform.SetOmitXMLDecl(true);
					}
					else if (name.Equals("logDestination"))
					{
						AddDestination(conf, child);
					}
					//new in 1.4
					else if (name.Equals("logNode"))
					{
						LogSelector = new LogInputSelector(TransformFacility.NewXPath(conf, (XmlElement)child));
					}
					//new in 1.4
					else if (name.Equals("logDocument"))
					{
						String liveDoc = conf.GetRequiredText(child, "context document to log");
						if (liveDoc != null)
							LogSelector = new LogInputSelector(liveDoc);
					}
					//deprecated in version 1.4
					else if (name.Equals("logTransform"))
					{
						OldLogTransform = TransformFacility.NewInputTransform(conf, child);
					}
					else
						conf.ReportError(AgentConfig_Constants.ERROR, child, null, "ap:log does not recognize {0} as a valid child", child.Name);
				}

				// The check runs only when both a selector and a transformation are configured.
				if (LogSelector != null && LogTransform != null)
					LogSelector.CheckCanTransform(conf, root);

				// Validate the log selector
				switch ((LogSelector == null ? 0 : 1) + (OldLogTransform == null ? 0 : 1))
				{
					// in 1.4, if a selector is not specified, default to logging the request document
					case 0:
						LogSelector = new LogInputSelector("request");
						break;

					// one filter provided -- configured properly
					case 1:
						break;

					// too many filters provided -- error.
					default:
						conf.ReportError(AgentConfig_Constants.ERROR, root, null, "Too many selectors: can't have more than one of any of ap:logDocument, ap:logNode, or ap:transform in ap:log");
						break;
				}

				if (DestList.Size() == 0)
				{
					conf.ReportError(AgentConfig_Constants.WARNING, root, null, "No log destinations have been configured for the {0} log action", this.GetName());
				}
				else
				{
					// Example synopsis for two destinations A and B: "log <selector> to (A B)"; a
					// single destination gets no parentheses.
					StringBuilder syn = new StringBuilder("log");
					if (LogSelector != null)
					{
						System_Mappings.StringBuilder.append(syn, " ");
						System_Mappings.StringBuilder.append(syn, LogSelector.GetSynopsis());
					}
					System_Mappings.StringBuilder.append(syn, " to ");
					if (DestList.Size() > 1)
					{
						System_Mappings.StringBuilder.append(syn, "(");
					}

					for (int i = 0; i < DestList.Size(); i++)
					{
						LogDestination dest = (LogDestination)DestList.Get(i);
						if (i != 0)
						{
							System_Mappings.StringBuilder.append(syn, " ");
						}
						System_Mappings.StringBuilder.append(syn, dest.GetSynopsis());
					}
					if (DestList.Size() > 1)
					{
						System_Mappings.StringBuilder.append(syn, ")");
					}
					Synopsis = syn.ToString();
				}

				Logger.Log(Level.FINE, "New log created");
			}
		}


		private void AddDestination(AgentConfig conf, XmlNode root)
		{
			String internalName = ((XmlElement)root).GetAttribute("internalName");
			try
			{
				// Each destination is resolved through the shared reference table and compiled at
				// configuration time; a failure is reported and that destination is skipped.
				var dest = (LogDestination)DestTable.Reference((XmlElement)root);
				dest = (LogDestination)dest.CompileRef();
				DestList.Add(dest);
			}
			catch (ReferenceException re)
			{
				conf.ReportError(AgentConfig_Constants.ERROR, root, null,
				  "Couldn''t add logDestination {0} : {1}"
				  , internalName, re);
			}
		}


		/// <summary> Notification that Admin Server instrumentation has been gather from the web
		/// service endpoints by the agent.
		/// 
		/// </summary>
		public override void WsComplete(AgentConfig conf)
		{
			base.WsComplete(conf);

			//notify the destinations
			for (int i = 0, count = DestList.Size(); i < count; i++)
			{
				LogDestination log = (LogDestination)DestList.Get(i);
				log.WsComplete(conf);
			}
		}
	}
}
