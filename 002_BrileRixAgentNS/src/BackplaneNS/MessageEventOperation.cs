/*
 * Holds the actions configured for one named operation of a message event, grouped by processing
 * phase, with one list of ProcessingPhase entries per entry of Phase.PHASE_LIST. An instance is
 * either parsed from an operation element, where each child named after a phase is read into
 * subphases, or created with only a name and empty lists. An operation named "*" is a pattern that
 * matches any operation. ApplyTo appends a source's phase lists onto another operation's lists,
 * and MessageEventStmt uses this to spread pattern and template actions to concrete operations.
 */
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{
	public class MessageEventOperation
	{
		private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".MessageEventOperation";
		private static readonly TextManager M_txtMgr = Package.Errors;
		private static Logger M_logger = Operation.Logger;
		private static Logger M_patternLogger = Operation.PatternLogger;
		private string M_acfName;
		private string M_owningNS;
		private bool M_isFromTemplate;
		/// <summary>
		/// Indexed by position in Phase.PHASE_LIST; _AP_Init sizes the array and CreatePhases fills
		/// every slot, so both constructors must call them in that order before anything reads a
		/// phase list.
		/// </summary>
		internal JArrayList[] M_phases;

		/// <summary>
		/// Configure runs before the owner's namespace and template flag are copied, so any full
		/// name it logs is built while the owning namespace is still unset.
		/// </summary>
		internal MessageEventOperation(AgentConfig newConf, XmlNode configDoc, MessageEventStmt owner)
		{
			_AP_Init();
			CreatePhases();
			Configure(newConf, configDoc, owner);
			M_owningNS = owner.GetOwningNS();
			M_isFromTemplate = owner.IsFromTemplate();
		}

		/// <summary>
		/// Used for operations that are not configured in XML; every phase list stays empty until
		/// ApplyTo adds entries.
		/// </summary>
		internal MessageEventOperation(AgentConfig newConf, string name, MessageEventStmt owner)
		{
			_AP_Init();
			CreatePhases();
			M_acfName = name;
			M_owningNS = owner.GetOwningNS();
			M_isFromTemplate = owner.IsFromTemplate();
		}

		private void CreatePhases()
		{
			for (int i = 0; i < Phase.PHASE_LIST.Length; i++)
			{
				M_phases[i] = new JArrayList();
			}
		}

		public virtual string GetACFName()
		{
			return M_acfName;
		}

		/// <summary>
		/// Example: namespace ns and name op give ns.op.
		/// </summary>
		public virtual string GetFullACFName()
		{
			return Support.ToString(M_owningNS) + "." + Support.ToString(M_acfName);
		}

		public virtual bool IsPattern()
		{
			// Only the exact name * counts as a pattern; Configure replaces a null parsed name
			// with an empty string, so this comparison has a non-null receiver after parsing.
			return M_acfName.Equals("*");
		}

		/// <summary>
		/// A pattern matches any operation, including another pattern; otherwise the names must be
		/// equal under ordinal, case-sensitive string comparison.
		/// </summary>
		public virtual bool Matches(MessageEventOperation op)
		{
			if (IsPattern())
			{
				return true;
			}
			return M_acfName.Equals(op.M_acfName);
		}

		public virtual bool IsFromTemplate()
		{
			return M_isFromTemplate;
		}

		private void Configure(AgentConfig newConf, XmlNode rootNode, MessageEventStmt owner)
		{
			XmlElement aNode = (XmlElement) rootNode;
			M_acfName = newConf.GetRequiredAttr(aNode, null, "name", "");

			if (M_acfName == null)
			{
				M_acfName = "";
			}
			// Each child is compared with every phase name, so unrelated children are skipped
			// without a report, and a phase element that appears twice adds both contents to the
			// same list.
			XmlNode current = aNode.FirstChild;
			while (current != null)
			{
				// If its a valid top-level node, read the action info into the sub-sections.
				for (int i = 0; i < Phase.PHASE_LIST.Length; i++)
				{
					Phase anInt = Phase.Get(i);
					if (Namespace.IsNodeNamed(current, "http://namespace.brilerix.com/amf",
								  Support.ToString(anInt)))
					{
						ReadSubphases(newConf, (XmlElement) current, M_phases[i], anInt);
					}
				}
				current = current.NextSibling;
			}

			// The summary is built only when FINEST is enabled, for example name=ns.op followed by
			// each phase and its entry count.
			if (M_logger.IsLoggable(Level.FINEST))
			{
				string blab = "Creating new MessageEventOperation: name=" +
					Support.ToString(GetFullACFName());
				for (int i = 0; i < Phase.PHASE_LIST.Length; i++)
				{
					Phase anInt = Phase.Get(i);
					blab += " " + Support.ToString(anInt) + ":" + M_phases[i].Size();
				}
				M_logger.Log(Level.FINEST, blab);
			}
		}

		private void ReadSubphases(AgentConfig newConf, XmlElement root, JArrayList phases, Phase phaseKind)
		{
			// In format major version 1 the whole phase element is read as a single
			// ProcessingPhase. Later formats read each child element as its own subphase and treat
			// a name attribute on the phase element as an error.
			if (newConf.GetCurrentFormatNumber().GetMajorFormatNumber() == 1)
			{
				ProcessingPhase p = ProcessingPhase.ReadOldPhase(newConf, phaseKind, root, this);
				if (p != null)
				{
					CheckForDup(newConf, root, phases, p);
					phases.Add(p);
				}
			}
			else
			{
				if (root.GetAttributeNode("name") != null)
				{
					// After reporting the named phase, its children are still read.
					newConf.ReportError(AgentConfig_Constants.ERROR, root, null, M_txtMgr,
						"phase-named",
						new object[] { root.GetAttribute("name"), root.LocalName });
				}

				XmlNode current = root.FirstChild;
				while (current != null)
				{
					// Text, comments and other non-element children are skipped.
					if (NodeSupport.GetNodeType(current) == (short) XmlNodeType.Element)
					{
						ProcessingPhase p = ProcessingPhase.ReadSubphase(newConf,
											     phaseKind, current, this);
						if (p != null)
						{
							CheckForDup(newConf, current, phases, p);
							phases.Add(p);
						}
					}
					current = current.NextSibling;
				}
			}
		}

		/// <summary>
		/// Existing entries without an interval are never compared, and at most one
		/// duplicate-interval error is reported per new phase. The caller adds the new phase
		/// whether or not a duplicate was found.
		/// </summary>
		private void CheckForDup(AgentConfig conf, XmlNode n, JArrayList phases, ProcessingPhase p)
		{
			for (int i = 0; i < phases.Size(); i++)
			{
				ProcessingPhase cur = (ProcessingPhase) phases.Get(i);
				if (cur.GetInterval() == null)
				{
					continue;
				}
				if (cur.Equals(p))
				{
					conf.ReportError(AgentConfig_Constants.ERROR, n, null, M_txtMgr,
						"duplicate-interval",
						new object[] { n.LocalName, M_acfName, p.GetInterval() });
					return;
				}
			}
		}

		/// <summary>
		/// Appends this operation's entries to op's lists phase by phase; op's existing entries
		/// stay first, so actions from earlier applications come before later ones.
		/// </summary>
		internal virtual void ApplyTo(AgentConfig conf, MessageEventOperation op)
		{
			int[] a = null;
			int[] b = null;
			// The before-counts are taken only when FINE is enabled: a holds entry counts and b
			// holds action counts. The logging below reads them under the same check.
			if (M_patternLogger.IsLoggable(Level.FINE))
			{
				a = new int[Phase.PHASE_LIST.Length];
				b = new int[Phase.PHASE_LIST.Length];
				for (int j = 0; j < Phase.PHASE_LIST.Length; j++)
				{
					a[j] = op.M_phases[j].Size();
					b[j] = ActionCount(op.M_phases[j]);
				}
			}
			for (int i = 0; i < Phase.PHASE_LIST.Length; i++)
			{
				op.M_phases[i].AddAll(M_phases[i]);
			}
			if (M_patternLogger.IsLoggable(Level.FINE))
			{
				string logmsg = "Adding ops from " + Support.ToString(GetFullACFName()) + " to " + Support.ToString(op.GetFullACFName()) + " PhaseCount";
				for (int i = 0; i < Phase.PHASE_LIST.Length; i++)
				{
					Phase anInt = Phase.Get(i);
					// Example: a phase that had 1 entry and gained 2 is logged as its name
					// followed by :1->3.
					logmsg += " " + Support.ToString(anInt) + ":" + a[i] + "->" + op.M_phases[i].Size();
				}
				M_patternLogger.Log(Level.FINE, logmsg);
				if (M_patternLogger.IsLoggable(Level.FINEST))
				{
					logmsg = "ActionCount";
					for (int i = 0; i < Phase.PHASE_LIST.Length; i++)
					{
						Phase anInt = Phase.Get(i);
						logmsg += " " + Support.ToString(anInt) + ":" + b[i] + "->" + ActionCount(op.M_phases[i]);
					}
					M_patternLogger.Log(Level.FINEST, logmsg);
				}
			}
		}

		/// <summary>
		/// Sums ActionCount over every ProcessingPhase in the list; an empty list gives 0.
		/// </summary>
		internal virtual int ActionCount(JArrayList phases)
		{
			int result = 0;
			for (int i = 0; i < phases.Size(); i++)
			{
				ProcessingPhase p = (ProcessingPhase) phases.Get(i);
				result += p.ActionCount();
			}
			return result;
		}

		private void _AP_Init() {
			M_phases = new JArrayList[Phase.PHASE_LIST.Length];
		}
	}
}
