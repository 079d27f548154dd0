/*
 * Repairs a violated count constraint on a set of candidate modules by removing modules from the
 * graph. With too few candidates, the requiring node itself is removed. With too many, the
 * lowest-ranking candidate is removed repeatedly until the count fits, with trace nesting reset
 * after each step.
 */
using System;
using BrileRix.Modman.Model;
using BrileRix.Framework.Util;

namespace BrileRix.Modman.Constraints
{
	public abstract class MultiConstraint : Constraint
	{
		protected internal MultiConstraint(ModelLoader loader, String setName)
			: base(loader, setName)
		{
		}

		protected internal override Constraint.Status Resolve(ModuleDesc node, Graph g, IJSet c, Selection sel)
		{
			if(c.Size() < M_min)
			{
				// A null node leaves nothing to remove, so resolution fails.
				if(node == null)
				{
					sel.Trace("resolution: none possible");
					return Constraint.UNRESOLVED_TOO_FEW;
				}

				node.ConflictRemoveFromGraph(g);

				return Constraint.RESOLVED;
			}

			if(c.Size() > M_max)
			{
				if(M_max < 0)
				{
					throw new InvalidOperationException("Maximum was less than zero.");
				}

				sel.Trace("resolution: remove worst ranking modules");

				// Saves the trace depth so it can be restored once the removals finish.
				int level = sel.Nest();

				while(c.Size() > M_max)
				{
					// Find the worst module in this set.  At the end of this
					// loop, worst should be non-null.

					ModuleDesc worst = null;

					IJIterator it = c.Iterator();
					while(it.HasNext())
					{
						ModuleDesc n = (ModuleDesc)it.Next();

						if(worst == null)
						{
							worst = n;
							continue;
						}

						int mark = sel.Nest();

						sel.Trace("comparing left: {0}", worst);
						sel.Trace("against  right: {0}", n);

						// Keeps the loser of each pairwise comparison: for candidates ranked
						// A>B>C, C is removed first.
						if(worst.BetterThan(n, sel))
						{
							worst = n;
						}

						sel.Reset(mark);

					}

					if(worst == null)
					{
						throw new InvalidOperationException(
							"Failed to find the worst module");
					}

					worst.ConflictRemoveFromGraph(g);

					c.Remove(worst);

					sel.Trace("remove: {0}", worst);
				}

				sel.Reset(level);

				if(!this.MatchesCount(c))
				{
					throw new InvalidOperationException(
						"Even after removing all of the worst modules constraint isn't statisfied");
				}

				return Constraint.RESOLVED;
			}

			// Reached only when the count already lies within bounds.
			throw new InvalidOperationException(
				"Contraint resolution invoked when the constraint was apparently satisifed.");
		}
	}
}
