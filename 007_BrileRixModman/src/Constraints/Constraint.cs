using System;

using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util.Expression;
using BrileRix.Modman.Model;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

using XmlElement = System.Xml.XmlElement;

namespace BrileRix.Modman.Constraints {
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	/// <summary>
	/// A constraint asserted by one module on others.
	/// </summary>

	public abstract class Constraint {

		public static readonly Status SATISFIED = 
			new Status("satisfied");
		public static readonly Status RESOLVED =
			new Status("satisfied, resolved violation");
		public static readonly Status UNRESOLVED_TOO_FEW =
			new Status("unsatisfied, unresolved violation: too few matches");
		public static readonly Status UNRESOLVED_TOO_MANY =
			new Status("unsatisfied, unresolved violation: too many matches");
		private ModelLoader M_loader;
		protected internal SavedLocation M_loc;

		// Where the constraint comes from
		// The name of the node-set, e.g. "children", "environment", "features"
		protected internal string M_set;
		protected internal string M_testExpr;
		protected internal Expr.Test M_test;

		// The required count bounds
		protected internal int M_min, M_max;

		//== Strategy methods, to be overridden by subclasses
		// 'out' is preallocated away from 'in', so you can safely put stuff in there.
		// You must still reset() 'out's count when first called though.
		protected internal abstract void Evaluate(ModuleDesc node, Graph g, 
												  IJSet @out);

		protected internal abstract Status Resolve(ModuleDesc node, Graph g, 
												   IJSet @out, Selection sel);

		/// <summary>
		/// Base constructor required to be invoked by subclasses
		/// </summary>
		/// <param name="loader"></param>
		/// <param name="setName">the name of the hock this constraint applies to, e.g. "environment", "features"</param>
		protected internal Constraint(ModelLoader loader, string setName) {
			M_loader = loader;
			M_set = setName;
		}

		/// <summary>
		/// Get the min number of elements in the result set (inclusive)
		/// </summary>
		public virtual int GetMin() {
			return M_min;
		}

		/// <summary>
		/// Get the max number of elements in the result set (inclusive)
		/// </summary>
		public virtual int GetMax() {
			return M_max;
		}

		/// <summary>
		/// Renders the bounds in brace syntax: 2..2 gives "{2}", 1..MaxValue gives "{1,}", 0..3
		/// gives "{0,3}".
		/// </summary>
		public virtual string GetCount() {
			if (M_min == M_max) {
				return "{" + M_min + "}";
			} else if (M_max == Int32.MaxValue) {
				// Int32.MaxValue stands for no upper bound, as the "+" and "*" counts set it.
				return "{" + M_min + ",}";
			} else {
				return "{" + M_min + "," + M_max + "}";
			}
		}

		public virtual ModelLoader GetLoader() {
			return M_loader;
		}

		//== Evaluation against a new module
		//    Returns: status flag, indicating whether set matches count for the
		//    test expression; if not, the result of resolving the violation.
		/// <exception cref="System.SystemException">
		/// Unrecoverable error--internal inconsistency in model,
		/// module not found, etc.
		/// </exception>
		public virtual Status ApplyTo(ModuleDesc node, Graph g, IJSet @out, Selection sel) {
			Selection tmp = sel;
            
			tmp.Trace("constraint: {0} {1} match {2}", M_set, GetCount(), M_testExpr);
			// Nest returns a trace depth that Reset restores; every return path must reset to i,
			// or later trace lines stay indented.
			int i = sel.Nest();
			Evaluate(node, g, @out);
			// The boolean is true when the count is met, so the "satisfied" label and the early
			// SATISFIED return both rest on a true result.
			bool violated = MatchesCount(@out);
			if (@out.Size() == 0) {
				sel.Trace("found: {0} items", new JInteger(@out.Size()));
			}else {
				sel.Trace("found: {0} items, constraint {1} by the following:", new JInteger(@out.Size()), violated ? "satisfied" : "violated");
			}

			int j = sel.Nest();
			for (IJIterator iter = @out.Iterator(); iter.HasNext(); ) {
				sel.Trace("{0}", iter.Next());
			}
			sel.Reset(j);

            if (violated) {
				tmp.Trace("result: {0}", SATISFIED);
                sel.Reset(i);
				return SATISFIED;
			}
			// Resolve only runs when the count is not met; subclasses may change the graph and
			// clear the set, as the environment resolution does.
			Status b = Resolve(node, g, @out, sel);

			tmp.Trace("result: {0}", b);
			sel.Reset(i);
			
			return b;
		}

		/// <summary>
		/// Internal method, useful for telling a subclass whether its violation
		/// has been resolved
		/// </summary>
		protected internal virtual bool MatchesCount(IJSet c) {
			int size = c.Size();
			// Both bounds are inclusive; with {1,3} a set of 1, 2 or 3 items matches.
			return (M_min <= size) && (size <= M_max);
		}


		//== Public, by convention

		public override string ToString() {
			return "constraint on " + Support.ToString(M_set)
				+ " yields " + Support.ToString(GetCount())
				+ " elements that " + Support.ToString(M_testExpr);
		}

        /// <summary>
        /// Statuses are compared by identity against the shared instances; the text is only for
        /// tracing.
        /// </summary>
        public sealed class Status {
            internal String M_text;

            internal Status(String s) {
                M_text = s;
            }

            public override string ToString() {
                return M_text;
            }
        }

		/// <summary>
		/// Creates a constraint from the XML. This is the primary factory method for
		/// constraint objects.
		/// </summary>
		/// <param name="loader">loader for any referenced entities</param>
		/// <param name="el">the XML element to parse</param>
		/// <param name="errs">list for approprate errors and warnings</param>
		/// <returns>a constraint, which retains no reference to the original DOM tree</returns>
		public static Constraint CreateFromXML(ModelLoader loader, XmlElement el, ErrorList errs) {
			return CreateFromXML(null, loader, el, errs);

		}

		/// <summary>
		/// 	<para>Creates a constraint from the XML.</para>
		/// </summary>
		/// <remark>
		/// This method Supports the creation of constraints that can only be created from
		/// within XML definition of an entity plugin.  By using this method, plugins can
		/// define constraints to their modules, features, or other plugins, without
		/// needing to know the model loader for the plugin they are constrainting.
		/// </remark>
		/// <param name="ent">entity that holds the subsequent constraint</param>
		/// <param name="el">the XML element to parse</param>
		/// <param name="errs">list for approprate errors and warnings</param>
		/// <returns>a constraint, which retains no reference to the original DOM tree</returns>
		public static Constraint CreateFromXML(NamedEntity ent, XmlElement el, ErrorList errs) {
			return CreateFromXML(ent, ent.GetLoader(), el, errs);

		}

		/// <summary>
		/// Creates a constraint from the XML.  This Supports delegation of constraint
		/// loading to a plugin to allow the plugin to place constraints on itself or
		/// other entities.  For instance a node may place a constraint on a feature
		/// (nothing can happen until the feature gets included), requiring a delegating
		/// of the construction of that constraint to the node's ModelLoader.
		/// </summary>
		/// <param name="ent">the model entity that owns the constraint</param>
		/// <param name="loader">loader for any referenced entities</param>
		/// <param name="el">the XML element to parse</param>
		/// <param name="errs">list for approprate errors and warnings</param>
		/// <returns>a constraint, which retains no reference to the original DOM tree</returns>
		public static Constraint CreateFromXML(NamedEntity ent, ModelLoader loader, XmlElement el, ErrorList errs) {

			// A missing set attribute has already been reported by GetAttr, so null returns
			// without a second error.
			String set = DOM.GetTrimmed(DOMError.GetAttr(el, null, "set", errs));
			if (set == null) {
				return null;
			}

			Constraint c;
			if (set.Equals(EnvironmentConstraint.SET_NAME)) {
				c = new EnvironmentConstraint(loader);
				c.ReadXML(el, errs);
			} else if (set.Equals(ModulesConstraint.SET_NAME)) {
				c = new ModulesConstraint(loader);
				c.ReadXML(el, errs);
            } else if (set.Equals(ChildrenConstraint.SET_NAME)) {
				// The children set needs a module owner, so this branch never reaches the
				// null-entity overload path with a constraint.
				if(ent == null || !(ent is ModuleDesc)) {
					c = null;
					errs.ReportError(ErrorList.ERROR, el, null, "The 'children' set is only legal as the basis for evaluating a constraint that's tied to a module");					
				} else {
					c = new ChildrenConstraint((ModuleDesc)ent, loader);
					c.ReadXML(el, errs);
				} 
			} else if (set.Equals(IncludedConstraint.SET_NAME)) {	
				// The included set needs a feature owner; without one no constraint is built and
				// null is returned.
				if(ent == null || !(ent is FeatureDesc))	{
					c = null;
					errs.ReportError(ErrorList.ERROR, el, null, "The 'included' set is only legal as the basis for evaluating a constraint that's tied to a feature");
				} else {
					c = new IncludedConstraint((FeatureDesc)ent, loader);
				    c.ReadXML(el, errs);
				}
			} else {
				c = null;
				errs.ReportError(ErrorList.ERROR, el, null,
					"Unknown constraint basis set {0}.", set);
			}
			return c;
		}

		/// <summary>
		/// Internal method Supporting the construction of a constraint object from
		/// an XML definition.
		/// </summary>
		/// <param name="el">the constraint tag XML element</param>
		/// <param name="errs">a list to hold any warnings that may occur during the parsing</param>
		internal virtual void ReadXML(XmlElement el, ErrorList errs) {
			// The location is read first so the test expression below can report errors against
			// it.
			M_loc = GetLoader().GetSavedLocation(el, errs);

			M_testExpr = DOM.GetTrimmed(DOMError.GetAttr(el, null, "test", errs));
			// With no test attribute M_test stays null, and subclasses that evaluate it assume it
			// was set.
			if (M_testExpr != null) {
				M_test = new Expr.Test(M_testExpr, this.M_loc);
			}
			String count = DOM.GetTrimmed(DOM.GetAttr(el, null, "count"));
			ParseCountExpr(count, el, errs);
		}

		/// <summary>
		/// Method for parsing the min and max values of the count attribute of the constraint
		/// XML tag.  Writes any errors or warnings occuring during the parsing to the
		/// provided ErrorList.
		/// </summary>
		/// <param name="count">the contents of the count attribute</param>
		/// <param name="el">the XML for this constraint</param>
		/// <param name="errs">a list to hold any warnings that may occur during the parsing</param>
		private void ParseCountExpr(String count, XmlElement el, ErrorList errs) {
			// An absent count means "+": at least one match, no upper bound.
			if (count == null || count.Equals("+")) {
				M_min = 1;
				M_max = Int32.MaxValue;
			} else if (count.Equals("*")) {
				M_min = 0;
				M_max = Int32.MaxValue;
			} else if (count.StartsWith("{")) {
				// Only the first comma and first closing brace count; "{2,5}" gives min 2 and max
				// 5, "{3}" gives 3 and 3.
				int comma = count.IndexOf(',');
				int cbrace = count.IndexOf('}');
				if (cbrace == -1) {
					errs.ReportError(ErrorList.ERROR, el, null, "Invalid braced count expresssion: missing end brace");
					return;
				}
				String minpart, maxpart;
				if (comma == -1) {
					minpart = StringSupport.Substring(count, 1, cbrace);
					maxpart = null;
				} else {
					minpart = StringSupport.Substring(count, 1, comma);
					maxpart = StringSupport.Substring(count, comma + 1, cbrace);
				}
                try {
					M_min = JInteger.ParseInt(minpart);
				} catch (FormatException e) {
					errs.ReportError(ErrorList.ERROR, el, null,
									 "Invalid braced count expression \"{0}\": both parts must be numeric; \"{1}\" is not.",
									 count, minpart);
				}
				try {
					if (maxpart != null) {
						M_max = JInteger.ParseInt(maxpart);
					} else {
						// A single braced number is an exact count, as with a bare number.
						M_max = M_min;
					}
				} catch (FormatException e) {
					errs.ReportError(ErrorList.ERROR, el, null,
									 "Invalid braced count expression \"{0}\": both parts must be numeric; \"{1}\" is not.",
									 count, maxpart);
				}
			} else {
				try {
					M_min = JInteger.ParseInt(count);
				} catch (FormatException e) {
					errs.ReportError(ErrorList.ERROR, el, null,
									 "Invalid count expression \"{0}\": value must be numeric.",
									 count);
				}
				// A bare number like "2" means exactly two, even if parsing failed and min kept
				// its prior value.
				M_max = M_min;
			}

			// Negative bounds are reported and clamped to zero, so "{-1,2}" becomes 0..2.
			if (M_min < 0) {
				errs.ReportError(ErrorList.ERROR, el, null,
					"Invalid braced count expression \"{0}\": minimum must not be less than zero", count);
				M_min = 0;
			}
			if (M_max < 0) {
                errs.ReportError(ErrorList.ERROR, el, null,
                    "Invalid braced count expression \"{0}\": maximum must not be less than zero", count);
				M_max = 0;
			}
		}

	}
}
