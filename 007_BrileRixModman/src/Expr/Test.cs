using System;
using BrileRix.Framework.Util;
using BrileRix.Util.Expression;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Modman.Model;
using BrileRix.Framework.Lang;

namespace BrileRix.Modman.Expr
{
  /// <summary>
  /// A predicate that can be used during feature selection to include or
  /// exclude features from consideration.  You can think of this as a very
  /// simple programming language for identifying whether features are
  /// required or not.  (Which is as logical a way as any to think of a
  /// predicate.)
  ///
  /// <p>
  /// Expression language identifiers/values
  ///
  /// <table border=1>
  /// <tr><th>Token<th>Value</tr>
  /// <tr><td>capability<td>the name of the capability</tr>
  /// <tr><td>name<td>the name of the current feature/environment</tr>
  /// <tr><td>version<td>the version of the current
  /// feature/environment</tr>
  /// </table>
  ///
  /// <p>Predicate functions are included in the expression language as
  /// identifier()
  /// <table border=1>
  /// <tr><th>identifier<th>function</tr>
  /// <tr><td>hasCapability(name[, minVersion[, maxVersion]])</tr>
  /// <tr><td>hasName(name)</tr>
  /// <tr><td>hasVersion(minVersion[, maxVersion])</tr>
  /// </table>
  /// </summary>

	public class Test : CallBack
	{
		/// <summary>
		/// Shared by every Test instance; filled once by the static constructor and keyed by
		/// predicate name without the trailing character that FuncValue strips.
		/// </summary>
		private static JHashMap Preds;
		internal SavedLocation M_loc;
		internal Expression M_expr;
		internal bool M_valid;
		/// <summary>
		/// Set only for the duration of one Evaluate call so that FuncValue can pass the current
		/// entity to a predicate; null at all other times.
		/// </summary>
		private NamedEntity M_evalEntity;
		
		/// <param name="loc">Our location in the Manager Forte file for error
		/// reporting.</param>
		public Test(String expr, SavedLocation loc)
		{
			if (expr == null || loc == null)
			{
				throw new NullReferenceException("null argments");
			}
			// Compile errors are reported through loc and leave M_valid false rather than escaping
			// the constructor.
			M_valid = true;
			M_loc = loc;
            M_expr = new Expression(expr, this);
			try
			{
				M_expr.Compile();
			}
			catch (ExSyntax e)
			{
				M_loc.ReportError(ErrorList.ERROR, null, null, "Error in test \"{0}\": {1}", new object[]{expr, e.Message});
				M_valid = false;
			}
			catch (ExEval e)
			{
				M_loc.ReportError(ErrorList.ERROR, null, null, "Error in test \"{0}\": {1}", new object[]{expr, e.Message});
				M_valid = false;
			}
		}
		
		
        override public System.String ToString()
		{
			return M_expr.ToString();
		}
		
		virtual public SavedLocation GetLocation()
		{
			return M_loc;
		}
		
		virtual public ErrorList GetErrorList()
		{
			return M_loc;
		}
		
		/// <summary>
		/// Stops at the first entity whose evaluation fails and returns false; entities matched
		/// before that stay in matches.
		/// </summary>
		virtual public bool Evaluate(IJIterator iter, IJSet matches)
		{
			while (iter.HasNext())
			{
				if (!Evaluate((NamedEntity) iter.Next(), matches))
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Returns true whenever evaluation completes, whether or not the entity matched; false
		/// means an error was reported through M_loc.
		/// </summary>
		virtual public bool Evaluate(NamedEntity ent, IJSet matches)
		{
			try
			{
				M_evalEntity = ent;
				bool found = M_expr.Evaluate().GetAsBoolean();
				if (found)
				{
                    matches.Add(M_evalEntity);
				}
				
				return true;
			}
			catch (ExNoValue e)
			{
				M_loc.ReportError(ErrorList.ERROR, null, null, "Error in test \"{0}\": {1}", new System.Object[]{M_expr, e.Message});
				return false;
			}
			catch (ExEval e)
			{
				M_loc.ReportError(ErrorList.ERROR, null, null, "Error in test \"{0}\": {1}", new System.Object[]{M_expr, e.Message});
				return false;
			}
			catch (ExSyntax e)
			{
				M_loc.ReportError(ErrorList.ERROR, null, null, "Error in test \"{0}\": {1}", new System.Object[]{M_expr, e.Message});
				return false;
			}
			finally
			{
				// Cleared in finally so a stale entity is never seen by a later FuncValue call,
				// even after an exception.
				M_evalEntity = null;
			}
		}
		
		/// <summary>
		/// The language has no variables here: VarExists is always false and VarValue always yields
		/// null.
		/// </summary>
		virtual public OperandToken VarValue(OperandToken t)
		{
			return null;
		}
		
		virtual public OperandToken FuncValue(OperandToken t, JArrayList args)
		{
			String name = t.GetAsString();
			// The function token text carries one trailing character beyond the registered name,
			// which is dropped before lookup; for example a seven-character token becomes the
			// six-character key.
			name = StringSupport.Substring(name, 0, name.Length - 1);

			Predicate p = (Predicate) Preds.Get(name);
			if (p == null)
			{
				// Reached only if a name passed FuncExists but is absent here, since both consult
				// the same map.
				throw new System.InvalidOperationException("Predicate for " + BrileRix.Framework.Support.ToString(t.GetAsString()) + " was not defined");
			}
			
			bool result = p.Invoke(this, M_evalEntity, args);
			return new OperandToken(t.GetColumn(), OperandToken.BOOL, result);
		}
		
		virtual public bool VarExists(String name)
		{
			return false;
		}
		
		virtual public bool FuncExists(String name)
		{
            // Checks the name as given, without the trimming that FuncValue applies to its token.
            return Preds.ContainsKey(name);
		}
		
		static Test()
		{
			Preds = new JHashMap();
			Preds.Put("hasCapability", new HasCapability());
			Preds.Put("hasName", new HasName());
			Preds.Put("hasVersion", new HasVersion());
		}
	}
}
