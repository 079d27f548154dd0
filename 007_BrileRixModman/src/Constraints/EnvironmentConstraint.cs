/*
 * Checks a count constraint against the environments that match the test in the loader's currently
 * selected environment. When the count is out of bounds, the module that owns the constraint is
 * removed from the graph; with no owner, the violation is only reported.
 */
namespace BrileRix.Modman.Constraints {
	using System;
	using BrileRix.Modman.Model;
	using BrileRix.Framework;
	using BrileRix.Framework.Util;

	/// <summary>
	/// Evaluates the constraint against the set of environments available to the top-most module
	/// of the inheritance tree
	/// </summary>
	public class EnvironmentConstraint  : Constraint {

		internal const String SET_NAME = "environment";

		internal EnvironmentConstraint(ModelLoader loader) 
			: base(loader, SET_NAME) {

		}

		protected internal override void Evaluate(ModuleDesc node, Graph g, IJSet @out) {
            EnvironmentDesc env = GetLoader().GetSelectedEnvironment();
			env.FindMatching(M_test, @out);
		}

		protected internal override Status Resolve(ModuleDesc node, Graph g, IJSet c, Selection sel) { 
			if (node == null) {
				sel.Trace("resolution: none possible");
				if (c.Size() < M_min) {
					return UNRESOLVED_TOO_FEW;
				} else if (c.Size() > M_max) {
					sel.AddConflict(new Conflict(Conflict.ENVIRONMENT_CONFLICT,
						"There are too many environments with the same capability: only " + M_max
						+ " are allowed with " + Support.ToString(M_testExpr), c));
					return UNRESOLVED_TOO_MANY;
				} else {
					// ApplyTo calls Resolve only when the count falls outside M_min..M_max, so an
					// in-range count here breaks that rule and throws.
					throw new System.SystemException();
				}
			} else {
				// Pulling the owner out resolves the violation, and clearing c leaves no stale
				// matches behind.
				node.ConflictRemoveFromGraph(g);
				c.Clear();
				sel.Trace("resolution: remove constraint owner");
				return RESOLVED;
			}
		}


	}
}
