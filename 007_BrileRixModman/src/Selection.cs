/*
 * Holds the state of one selection pass: its error list, a lazily created conflict list, the
 * currently selected ModelEntity and a nesting level. The level indents FINER trace lines by two
 * spaces per level. Callers save the value Nest returns and pass it to Reset to undo the nesting.
 * Dump prints either a no-conflicts line or a count followed by each conflict.
 */
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Modman.Model;
using BrileRix.Xmlaccess.Utils;
using LogLevel = BrileRix.Logging.Level;
using Logger = BrileRix.Logging.Logger;
namespace BrileRix.Modman
{
	public class Selection
	{
		private static readonly string CLASS_NAME = Package.NAME + ".Selection";
		private static readonly Logger Log = Logger.GetLogger(CLASS_NAME);
		private ErrorList Errors;
		/// <summary>
		/// Stays null until the first AddConflict; HasConflicts and Dump treat null as empty.
		/// </summary>
		private JArrayList/* <Conflict> */ Conflicts;
		private int Lev = 0;
		private ModelEntity Sel;
		private bool PrintTraces = false;
		public Selection(ErrorList errors)
		{
			Errors = errors;
		}
		public virtual ErrorList GetErrorList()
		{
			return Errors;
		}
		public virtual void SetErrors(ErrorList errors)
		{
			Errors = errors;
		}
		public virtual ModelEntity GetSelected()
		{
			return Sel;
		}
		public virtual void SetSelected(ModelEntity selected)
		{
			Sel = selected;
		}
		public virtual void AddConflict(Conflict c)
		{
			if (Conflicts == null)
				Conflicts = new JArrayList();
			Conflicts.Add(c);
		}
		public virtual bool HasConflicts()
		{
			return Conflicts != null && Conflicts.Size() > 0;
		}
		public virtual IJCollection/* <Conflict> */ GetConflicts()
		{
			// Returns null when no conflict has ever been added.
			return Conflicts;
		}
		public virtual void ClearConflicts()
		{
			// Empties the list but keeps the list object.
			if (Conflicts != null)
				Conflicts.Clear();
		}
		public virtual void Trace(string what)
		{
			// Checked first so no string is built when FINER is off; at level 2 "x" logs as four
			// spaces then "x".
			if (Log.IsLoggable(LogLevel.FINER))
			{
				StringBuilder buf = new StringBuilder();
				for (int i = 0; i < Lev; i++)
					buf.Append("  ");
				buf.Append(what);
				Log.Log(LogLevel.FINER, buf.ToString());
			}
		}
		public virtual void Trace(string what, object arg1)
		{
			if (Log.IsLoggable(LogLevel.FINER))
			{
				StringBuilder buf = new StringBuilder();
				for (int i = 0; i < Lev; i++)
					buf.Append("  ");
				// The argument fills the {0} placeholder of the pattern.
				buf.Append(JMessageFormat.Format(what, new object[]{
					arg1
				}));

				Log.Log(LogLevel.FINER, buf.ToString());
			}
		}
		public virtual void Trace(string what, params object[] args)
		{
			if (Log.IsLoggable(LogLevel.FINER))
			{
				StringBuilder buf = new StringBuilder();
				for (int i = 0; i < Lev; i++)
					buf.Append("  ");
				buf.Append(JMessageFormat.Format(what, args));
				Log.Log(LogLevel.FINER, buf.ToString());
			}
		}
		public virtual int Nest()
		{
			// Post-increment: at level 3 this returns 3 and leaves 4, so Reset(3) restores the
			// earlier indentation.
			return Lev++;
		}
		public virtual void Reset( int lev)
		{
			Lev = lev;
		}
		public virtual void Dump( string indent,  JPrintStream @out)
		{
			if (Conflicts == null || Conflicts.Size() == 0)
				@out.Println(Support.ToString(indent) + "selection caused no conflicts");
			else
			{
				@out.Println(Support.ToString(indent) + "selection caused " + Conflicts.Size() + " conflicts: ");
				// Each conflict is dumped two spaces deeper than the summary line.
				indent += "  ";
				for( IJIterator iter = Conflicts.Iterator(); iter.HasNext(); )
				{
					Conflict c = (Conflict) iter.Next();
					c.Dump(indent, @out);
				}
			}
		}
	}
}
