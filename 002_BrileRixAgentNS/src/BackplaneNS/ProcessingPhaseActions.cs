/*
 * Holds the runtime actions for one phase, subphase and interval slot as an ordered list of
 * ConfigurationActions groups. The list starts with the group passed to the constructor and grows
 * through Add. An action-history name and a display subphase name are derived once at
 * construction. Counting and dumping walk the groups in order.
 */
using System;
using System.Text;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.DOM;
using BrileRix.Util.Text;
using BrileRix.Framework;
using BrileRix.Xmlaccess;
using BrileRix.Logging;
namespace BrileRix.AgentNS.BackplaneNS
{
	internal class ProcessingPhaseActions
	{
		private static readonly string CLASS_NAME = BrileRix.Framework.Support.ToString (Package.NAME) + ".ProcessingPhaseActions";
		private static readonly TextManager TxtMgr = BrileRix.AgentNS.BackplaneNS.Package.Errors;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private JArrayList ConfActions;
		private Phase Phase;
		private Subphase Subphase;
		private PhaseInterval Interval;
		private string AhName;
		private string SubphaseName;
		public ProcessingPhaseActions(Phase phase, Subphase subphase, PhaseInterval interval, ConfigurationActions confActions)
		{
			this.Phase = phase;
			this.Subphase = subphase;
			this.Interval = interval;
			this.ConfActions = new JArrayList();
			this.ConfActions.Add(confActions);
			// For example, "<phase>.<subphase history name>.during".
			this.AhName = BrileRix.Framework.Support.ToString (phase.ToString()) + "." + BrileRix.Framework.Support.ToString (subphase.GetActionHistoryName()) + "." + BrileRix.Framework.Support.ToString (interval.ToString());

			// Subphases in the agent schema namespace are shown by local name alone, while others
			// use their full ToString.
			if (subphase.GetNamespace().Equals(BrileRix.Framework.Support.ToString (Agent_Protocol.SCHEMA_URI)))
				SubphaseName = subphase.GetLocalname();
			else 
				SubphaseName = subphase.ToString();
		}
		public virtual Phase GetPhase()
		{
			return this.Phase;
		}
		public virtual Subphase GetSubphase()
		{
			return this.Subphase;
		}
		public virtual PhaseInterval GetInterval()
		{
			return this.Interval;
		}
		public virtual string GetActionHistoryName()
		{
			return this.AhName;
		}
		/// <summary>
		/// Returns the internal list itself rather than a copy.
		/// </summary>
		public virtual IJCollection GetConfigurationActions()
		{
			return this.ConfActions;
		}
		public virtual void Add(ConfigurationActions cActions)
		{
			this.ConfActions.Add(cActions);
		}
		/// <summary>
		/// The sum of each group's action count.
		/// </summary>
		public virtual int ActionCount()
		{
			int count = 0;
			for (int i = 0; i < this.ConfActions.Size(); i++)
			{
				ConfigurationActions csa = (ConfigurationActions) this.ConfActions.Get(i);
				count += csa.ActionCount();
			}
			return count;
		}
		public virtual void DumpToStr(StringBuilder buf, System.String indent)
		{
			BrileRix.System_Mappings.StringBuilder.append(buf, indent);
			StringBufferSupport.Append(buf, this.Phase);
			BrileRix.System_Mappings.StringBuilder.append(buf, ".");
			StringBufferSupport.Append(buf, this.Subphase);
			BrileRix.System_Mappings.StringBuilder.append(buf, ".");
			StringBufferSupport.Append(buf, this.Interval);
			BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
			// Each group is dumped four spaces deeper than the slot header.
			indent += "    ";
			IJIterator it = this.ConfActions.Iterator();
			while (it.HasNext())
			{
				ConfigurationActions csa = (ConfigurationActions) it.Next();
				csa.DumpToStr(buf, indent);
			}
		}
		public override string ToString()
		{
            return BrileRix.Framework.Support.ToString (this.Interval) + "-" + BrileRix.Framework.Support.ToString (this.Subphase) + "-" + BrileRix.Framework.Support.ToString (this.Phase);
		}
		public virtual string GetSubphaseName()
		{
			return this.SubphaseName;
		}
	}
}
