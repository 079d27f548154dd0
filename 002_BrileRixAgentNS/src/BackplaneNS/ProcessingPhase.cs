/*
 * Models one configured processing phase: the actions an operation runs in a given phase, subphase
 * and interval slot, read from a configuration element. ReadOldPhase and ReadSubphase pick the
 * subphase from static registries that AddSubphase fills. The constructor then parses the when
 * attribute and the child actions, and takes a serial number from a counter kept per
 * configuration. The Comparator orders phases by subphase, interval, operation weight and serial
 * number, and NewPhaseActions produces the runtime holder. The registries are static and shared by
 * every configuration, so they must be filled before phases are read.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using BrileRix.DOM;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Framework.Lang;
using BrileRix.Framework;
using BrileRix.Logging;
using System.Collections;
using BrileRix.Xmlaccess.Soap;

namespace BrileRix.AgentNS.BackplaneNS
{
    /// <summary>
    /// Holds this namespace's package name and the text manager used for its error message keys.
    /// </summary>
    public class Package
    {
        public const string NAME = "com.brilerix.agent.backplane";
        public static TextManager Errors;

        static Package()
        {
            // Built once from this package name, with the agent package's Errors passed as the
            // parent manager.
            Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof(Package));
        }
    }

	internal class ProcessingPhase : AgentConfigItem, System.ICloneable
	{
		private static readonly new string CLASS_NAME = BrileRix.Framework.Support.ToString (Package.NAME) + ".ProcessingPhase";
		private static readonly TextManager TxtMgr = BrileRix.AgentNS.BackplaneNS.Package.Errors;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// Request name reported by GetSubphasesAction; the response element name is this value
		/// with "Response" appended.
		/// </summary>
		public static string GET_SUBPHASES = "getProcessingSubphases";
		private MessageEventOperation Operation;
		/// <summary>
		/// The actions in configuration order. Copy gives each copy its own list, and
		/// ConfigurationActions are built from this list.
		/// </summary>
		private JArrayList Actions = new JArrayList();
		private PhaseInterval PhaseInterval;
		private Subphase Subphase;
		private Phase Kind;
		/// <summary>
		/// Unique within one configuration and used as the final tie-breaker in Comparator.
		/// </summary>
		private int SerialNumber;

        /// <summary>
        /// Maps each Phase to its subphases in order, and each Phase to its default subphase named
        /// "process". Both are static and filled by AddSubphase.
        /// </summary>
        internal static JHashMap PhaseToSubphaseMap = new JHashMap();
        internal static JHashMap PhaseToDefSubphase = new JHashMap();
		/// <summary>
		/// Leaves Operation, Kind, Subphase and PhaseInterval null, so Equals, GetHashCode,
		/// ToString and the Comparator cannot be used on such an instance until those fields are
		/// set.
		/// </summary>
		public ProcessingPhase(AgentConfig newConf) : base(newConf)
		{
			SerialNumber = ProcessingPhase.PhaseConfig.GetNextSerialNumber(newConf);
		}

		public ProcessingPhase(AgentConfig newConf, XmlNode configDoc, MessageEventOperation op, Phase phase, Subphase sp) : base(newConf, configDoc)
		{
			this.Operation = op;
			this.Subphase = sp;
			this.Kind = phase;
			// Configure reads the when attribute and child actions before the serial number is
			// taken.
			this.Configure (newConf, configDoc);
			SerialNumber = ProcessingPhase.PhaseConfig.GetNextSerialNumber(newConf);
		}

        /// <summary>
        /// The copy gets a new Actions list holding the same action objects, so a later Add on
        /// either phase does not show up in the other.
        /// </summary>
        public virtual ProcessingPhase Copy()
		{
			ProcessingPhase copy = null;
			try
			{
				copy = (ProcessingPhase) this.Clone();
			}
			catch (System.Exception exception)
			{
				// The original exception is kept only as text in the new exception's message.
				throw new System.SystemException (exception.ToString());
			}
			copy.Actions = new JArrayList();
			copy.Actions.AddAll(this.Actions);
			return copy;
		}
		public override object Clone()
		{
			object clonedObj;
			try
			{
				clonedObj = base.Clone();
			}
			catch (System.Exception exception)
			{
				throw new System.SystemException (exception.ToString());
			}
			return clonedObj;
		}
		public virtual PhaseInterval GetInterval()
		{
			return this.PhaseInterval;
		}
        
        /// <summary>
        /// The runtime holder starts with the given configuration actions as its only group and
        /// copies this phase's kind, subphase and interval.
        /// </summary>
        internal virtual ProcessingPhaseActions NewPhaseActions(ConfigurationActions confActions)
		{
			return new ProcessingPhaseActions(this.Kind, this.Subphase, this.PhaseInterval, confActions);
		}
        
        internal virtual ConfigurationActions NewConfigActions(string owningNS)
		{
			return new ConfigurationActions(owningNS, this.Actions);
		}
        
        /// <summary>
        /// Appends this phase's actions to an existing group, merging phases that share a slot.
        /// </summary>
        internal virtual void AddToConfigActions(ConfigurationActions configActions)
		{
			Logger.Log(Level.FINER, "Merging actions from phase {0} to config actions.", this.ToString());
			configActions.AddActions(this.Actions);
		}
        
        internal virtual int ActionCount()
		{
			return this.Actions.Size();
		}
        
        internal virtual void Add(Action a)
		{
			// Null actions are silently dropped, so the action count reflects only real actions.
			if (a == null)
				return ;
			this.Actions.Add(a);
			Logger.Log(Level.FINER, "Added action {0} to ProcessingPhase {1}", a.GetName(), this.ToString());
		}
        
        internal virtual void AddAllActions(ProcessingPhase other)
		{
			this.Actions.AddAll(other.Actions);
		}

		private void Configure(AgentConfig newConf, XmlNode rootNode)
		{
			XmlElement e = (XmlElement) rootNode;
			// A name attribute is reported as an error, but parsing continues.
			if (e.GetAttributeNode("name") != null)
			{
                newConf.ReportError(AgentConfig_Constants.ERROR, rootNode, null, TxtMgr, "phase-named", e.GetAttribute("name"), e.LocalName);
			}
            			
			// With no when attribute the phase runs during processing. An unrecognized value is
			// reported and becomes UNKNOWN, which sorts after AFTER; for example,
			// when="processing" becomes DURING.
			String when = XMLUtil.GetAttr(e, null, "when");
			if (when == null)
				this.PhaseInterval = BrileRix.AgentNS.BackplaneNS.PhaseInterval.DURING;
			else
			{
				this.PhaseInterval = BrileRix.AgentNS.BackplaneNS.PhaseInterval.Create(when);
				if (this.PhaseInterval == null)
				{
					newConf.ReportError(AgentConfig_Constants.ERROR, rootNode, null, TxtMgr, "unknown-when", when, e.LocalName);
					this.PhaseInterval = BrileRix.AgentNS.BackplaneNS.PhaseInterval.UNKNOWN;
				}
			}

			// Only element children are read as actions; text and comment nodes are skipped, and a
			// child that Action.ReadAction cannot turn into an action adds nothing.
			XmlNode n = e.FirstChild;
			while (n != null)
			{
				if (NodeSupport.GetNodeType(n) == NodeSupport.ELEMENT_NODE)
				{
					Action a = Action.ReadAction(newConf, n);
					if (a != null)
					{
						this.Add(a);
					}
				}
				n = n.NextSibling;
			}
			// A ResetScopeAction is appended last, and only when at least one action was read, so
			// a phase with no actions keeps a count of zero.
			if (this.Actions.Size() > 0)
				this.Add(new ResetScopeAction());
		}
		/// <summary>
		/// Writes a header of indent, name and kind, then one line per action name indented four
		/// more spaces. With indent "  ", the actions appear after six spaces.
		/// </summary>
		public virtual void DumpToStr(string kind, StringBuilder buf, String indent)
		{
			BrileRix.System_Mappings.StringBuilder.append(buf, indent);
			BrileRix.System_Mappings.StringBuilder.append(buf, this.GetName());
			BrileRix.System_Mappings.StringBuilder.append(buf, kind);
			BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
			indent = BrileRix.Framework.Support.ToString (indent) + "    ";
			for (int x = 0; x < this.Actions.Size(); x++)
			{
				Action a = (Action) this.Actions.Get(x);
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, a.GetName());
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
			}
		}
		/// <summary>
		/// Returns an empty string here, so the DumpToStr header shows only the indent and kind
		/// unless a subclass overrides it.
		/// </summary>
		protected internal virtual String GetName()
		{
			return "";
		}
		/// <summary>
		/// Compares only the subphase and interval, ignoring Kind; Equals adds Kind. Neither looks
		/// at Operation or Actions.
		/// </summary>
		internal virtual bool SameProcessingInterval(ProcessingPhase other)
		{
			return this.Subphase.Equals (other.Subphase) && this.PhaseInterval.Equals (other.PhaseInterval);
		}
		public override bool Equals(System.Object obj)
		{
			ProcessingPhase other = (ProcessingPhase) obj;
			// Two phases of different operations with different actions are equal when they fill
			// the same phase, subphase and interval slot.
			return this.Kind.Equals(other.Kind) && this.Subphase.Equals (other.Subphase) && this.PhaseInterval.Equals (other.PhaseInterval);
		}
		public override int GetHashCode()
		{
			// Sums the hashes of the same three fields that Equals compares, so equal phases hash
			// alike.
			return this.Kind.GetHashCode() + this.Subphase.GetHashCode() + this.PhaseInterval.GetHashCode();
		}
		public override System.String ToString()
		{
            // Gives, for example, "during-<subphase>-<phase> of <operation name>"; Operation must
            // be set.
            return BrileRix.Framework.Support.ToString (this.PhaseInterval) + "-" + BrileRix.Framework.Support.ToString (this.Subphase) + "-" + BrileRix.Framework.Support.ToString (this.Kind) + " of " + BrileRix.Framework.Support.ToString (this.Operation.GetFullACFName());
		}
		/// <summary>
		/// A single shared comparator that orders phases for execution; obtain it through
		/// GetInstance.
		/// </summary>
		public class Comparator : System.Collections.IComparer
		{
			private static readonly ProcessingPhase.Comparator TheComparator = new ProcessingPhase.Comparator();
			private Comparator()
			{
			}
			public static ProcessingPhase.Comparator GetInstance()
			{
				return ProcessingPhase.Comparator.TheComparator;
			}
			public virtual int Compare(System.Object o1, System.Object o2)
			{
				int result;
				ProcessingPhase p1 = (ProcessingPhase) o1;
				ProcessingPhase p2 = (ProcessingPhase) o2;
				MessageEventOperation op1 = p1.Operation;
				MessageEventOperation op2 = p2.Operation;

				// Subphase order decides first, then interval order: before, during, after,
				// unknown.
				if ((result = p1.Subphase.CompareTo(p2.Subphase)) != 0)
				{
					ProcessingPhase.Logger.Finest(BrileRix.Framework.Support.ToString(p1) + BrileRix.Framework.Support.ToString((result == 0)?"==":result < 0?"<":">") + BrileRix.Framework.Support.ToString(p2));
					return result;
				}
				if ((result = p1.PhaseInterval.CompareTo(p2.PhaseInterval)) != 0)
				{
					ProcessingPhase.Logger.Finest(BrileRix.Framework.Support.ToString(p1) + BrileRix.Framework.Support.ToString((result == 0)?"==":result < 0?"<":">") + BrileRix.Framework.Support.ToString(p2));
					return result;
				}
				int op1Weight = 0;
				int op2Weight = 0;
				// Lower weight sorts first. An operation not from a template adds 10, and a
				// non-pattern operation adds 1. For example, a template pattern operation weighs
				// 0, a template non-pattern 1, a non-template pattern 10, and a non-template
				// non-pattern 11.
				op1Weight += ((!op1.IsFromTemplate())?10:0) + ((op1.IsPattern())?0:1);
				op2Weight += ((!op2.IsFromTemplate())?10:0) + ((op2.IsPattern())?0:1);
				if ((result = op1Weight - op2Weight) != 0)
				{
					ProcessingPhase.Logger.Finest(BrileRix.Framework.Support.ToString(p1) + BrileRix.Framework.Support.ToString((result == 0)?"==":result < 0?"<":">") + BrileRix.Framework.Support.ToString(p2));
					return result;
				}
				// Among otherwise equal phases, the one created earlier in the same configuration
				// comes first.
				result = p1.SerialNumber - p2.SerialNumber;
				ProcessingPhase.Logger.Finest(BrileRix.Framework.Support.ToString(p1) + BrileRix.Framework.Support.ToString((result == 0)?"==":result < 0?"<":">") + BrileRix.Framework.Support.ToString(p2));
				return result;
			}
			/// <summary>
			/// Compares only subphase, then interval, ignoring operation weight and serial number.
			/// It throws unless both objects refer to the same Phase instance.
			/// </summary>
			public virtual int CompareTo(ProcessingPhaseActions rtPhase, ProcessingPhase phase)
			{
				int result;
				if (rtPhase.GetPhase() != phase.Kind)
				{
					throw new System.InvalidOperationException(BrileRix.Framework.Support.ToString(ProcessingPhase.CLASS_NAME) + ".Comparator.compareTo(ProcessingPhaseActions ProcessingPhase) comparing objects from different phases (" + BrileRix.Framework.Support.ToString(rtPhase.GetPhase()) + ", " + BrileRix.Framework.Support.ToString(phase.Kind) + ")");
				}
				return ((result = rtPhase.GetSubphase().CompareTo(phase.Subphase)) != 0)?result:rtPhase.GetInterval().CompareTo(phase.PhaseInterval);
			}
		}

        /// <summary>
        /// Module configuration that exists only to carry the serial counter for one AgentConfig;
        /// its lifecycle steps do nothing.
        /// </summary>
        internal class PhaseConfig : ExtensionConfig
        {
            internal int NextSerialNumber = 0;
            internal static int GetNextSerialNumber(AgentConfig conf)
            {
                ProcessingPhase.PhaseConfig myConf;
                // Locking on the type makes lookup-or-create and the increment atomic, so two
                // callers on one configuration cannot create two counters or receive the same
                // number.
                lock (typeof(ProcessingPhase.PhaseConfig))
                {
                    // The module is stored and looked up under the ProcessingPhase class name, the
                    // same string GetName returns.
                    myConf = (ProcessingPhase.PhaseConfig)conf.GetModuleConfig(CLASS_NAME);
                    if (myConf == null)
                    {
                        myConf = new ProcessingPhase.PhaseConfig();
                        conf.AddModuleConfig(myConf);
                    }
                    // Post-increment, so the first phase of a configuration gets 0 and the next
                    // gets 1.
                    return myConf.NextSerialNumber++;
                }
            }
            public virtual string GetName()
            {
                return CLASS_NAME;
            }
            public virtual string GetVersion()
            {
                return "1.0";
            }
            public virtual void StartConfigSteps(AgentConfig newConf)
            {
            }
            public virtual void EndConfigSteps(AgentConfig newConf)
            {
            }
            public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step)
            {
            }
            public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step)
            {
            }
            public virtual void ConfigurationComplete(AgentConfig newConf)
            {
            }
            public virtual void ConfigurationAbort(AgentConfig newConf)
            {
            }
        }
                
        /// <summary>
        /// Null when no subphase named "process" has been added for the phase.
        /// </summary>
        private static Subphase GetDefSubphase(Phase phase)
        {
            return (Subphase)ProcessingPhase.PhaseToDefSubphase.Get(phase);
        }

        private static JArrayList GetSubphaseForPhase(Phase phase)
        {
            return (JArrayList)ProcessingPhase.PhaseToSubphaseMap.Get(phase);
        }

        /// <summary>
        /// Installs new empty maps instead of clearing the old ones, so lists obtained earlier are
        /// left as they were.
        /// </summary>
        internal static void ClearSubphases()
        {
            ProcessingPhase.PhaseToSubphaseMap = new JHashMap();
            ProcessingPhase.PhaseToDefSubphase = new JHashMap();
        }

        public static void AddSubphase(Phase phase, Subphase subphase)
        {
            JArrayList phases = (JArrayList)ProcessingPhase.PhaseToSubphaseMap.Get(phase);
            if (phases == null)
            {
                phases = new JArrayList();
                ProcessingPhase.PhaseToSubphaseMap.Put(phase, phases);
            }
            // Subphases must be added in their own order: the first must have order 0, the second
            // order 1, and so on. A mismatch throws before the subphase is added, but an empty
            // list created just above stays registered.
            if (subphase.GetOrder() != phases.Size())
            {
                throw new System.InvalidOperationException("Subphase " + BrileRix.Framework.Support.ToString(subphase) + " of phase " + BrileRix.Framework.Support.ToString(phase) + " added out of order. Expected : " + new JInteger(phases.Size()) + " got " + new JInteger(subphase.GetOrder()));
            }
            phases.Add(subphase);
            // A subphase with local name "process", in any namespace, becomes the phase's default;
            // a later one replaces an earlier one.
            if (subphase.GetLocalname().Equals((object)"process"))
            {
                ProcessingPhase.PhaseToDefSubphase.Put(phase, subphase);
            }
        }

        
        /// <summary>
        /// Handles an old-style phase element, which names no subphase, by placing it in the
        /// phase's default subphase. It reports an error and returns null if none is registered.
        /// </summary>
        public static ProcessingPhase ReadOldPhase(AgentConfig conf, Phase phase, XmlNode n, MessageEventOperation op)
        {
            Subphase subphase = ProcessingPhase.GetDefSubphase(phase);
            if (subphase == null)
            {
                conf.ReportError(AgentConfig_Constants.ERROR, n, null, TxtMgr, "no-default-subphase", phase);
                return null;
            }
            return new ProcessingPhase(conf, n, op, phase, subphase);
        }

        public static ProcessingPhase ReadSubphase(AgentConfig conf, Phase phase, XmlNode n, MessageEventOperation op)
        {
            JArrayList subphases = ProcessingPhase.GetSubphaseForPhase(phase);
            if (subphases == null)
            {
                conf.ReportError(AgentConfig_Constants.ERROR, n, null, TxtMgr, "no-subphases", phase);
                return null;
            }
            // The element's namespace and local name are matched against the registered subphases
            // in order, and the first match wins. A null namespace appears in the error as an
            // empty string.
            string ns = NodeSupport.GetNamespaceURI(n);
            string localName = n.LocalName;
            for (int i = 0; i < subphases.Size(); i++)
            {
                Subphase sp = (Subphase)subphases.Get(i);
                if (sp.IsNamed(ns, localName))
                {
                    return new ProcessingPhase(conf, n, op, phase, sp);
                }
            }
            conf.ReportError(AgentConfig_Constants.ERROR, n, null, TxtMgr, "unknown-subphase", phase, (ns != null) ? ns : "", localName);
            return null;
        }

        /// <summary>
        /// An action that answers with the registered subphases of every phase and then stops the
        /// phase.
        /// </summary>
        internal class GetSubphasesAction : Action
        {
            internal GetSubphasesAction() : base(BrileRix.Framework.Support.ToString (ProcessingPhase.CLASS_NAME) + ".GetSubphaseAction")
            {
            }
            public override string GetSynopsis()
            {
                return "GetSubphaseAction";
            }

            public override Action.Result Notify(Context ctx)
            {
                string resp = GetProcessingSubphases();
                DocumentInstance di;
                // Thread aborts pass through unchanged; any other parse failure becomes a
                // SystemException carrying the response text.
                try {
                    di = DocumentInstanceFactory.Create(resp, false);
                    ctx.Add("response", di);
                } catch (System.Threading.ThreadAbortException)
                {
                    throw;
                } catch (Exception) {
                    throw new SystemException("GetSubphasesAction can't parse response : " + BrileRix.Framework.Support.ToString(resp));
                }

                return Action.Result.STOP_PHASE;
            }
            
            /// <summary>
            /// Builds a SOAP response with one phase element per entry of Phase.PHASE_LIST. Each
            /// holds one subphase element per registered subphase in order, giving its local name
            /// and namespace. A phase with none registered gets an empty element, and every
            /// BeginElement is matched by an EndElement.
            /// </summary>
            internal static string GetProcessingSubphases()
            {
                SOAPCreator ph = new SOAPCreator();
                ph.SoapHeader();
                ph.BeginElement(BrileRix.Framework.Support.ToString (ProcessingPhase.GET_SUBPHASES) + "Response", BrileRix.Framework.Support.ToString (Agent_Protocol.SCHEMA_URI));
                for (int ph_ind = 0; ph_ind < Phase.PHASE_LIST.Length; ph_ind++)
                {
                    ph.BeginElement("phase");
                    ph.AddAttr("name", Phase.PHASE_LIST[ph_ind].ToString());
                    JArrayList subphases = ProcessingPhase.GetSubphaseForPhase(Phase.PHASE_LIST[ph_ind]);
                    if (subphases != null)
                    {
                        for (int sp_ind = 0; sp_ind < subphases.Size(); sp_ind++)
                        {
                            Subphase subphase = (Subphase)subphases.Get(sp_ind);
                            ph.BeginElement("subphase");
                            ph.AddAttr("name", subphase.GetLocalname());
                            ph.AddAttr("namespace", subphase.GetNamespace());
                            ph.EndElement();
                        }
                    }
                    ph.EndElement();
                }
                ph.EndElement();
                ph.SoapTrailer();
                return ph.ToString();
            }
        }
	}
}
