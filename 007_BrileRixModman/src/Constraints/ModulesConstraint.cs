namespace BrileRix.Modman.Constraints {
	using System;
	using BrileRix.Modman.Expr;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Xmlaccess.Utils;
	using BrileRix.Modman.Model;

	/// <summary>
	/// Evaluates the constraint against the set of available modules
	/// </summary>
	public class ModulesConstraint  : MultiConstraint {

		internal const String SET_NAME = "modules";

		internal ModulesConstraint(ModelLoader loader) 
			: base(loader, SET_NAME) {
		}


		/// <summary>
		/// This is a special constructor for internal use only.  It is used to quickly create
		/// a modules constraint for the checks that take place following command-line completion
		/// from compose.  This constructor should not be used when pasableDom creation is necessary.
		/// </summary>
		/// <param name="loader">the parsed module definition provider for any entities reference by name</param>
		/// <param name="loc">the saved location for any errors that occur</param>
		/// <param name="test">the constraint's test expression</param>
		/// <param name="min">the minimum number of results to match against</param>
		/// <param name="max">the maximum number of results to match against</param>
		public ModulesConstraint(ModelLoader loader, SavedLocation loc, String test, int min, int max) 
		:base(loader, SET_NAME) {		
			M_loc = loc;
			M_testExpr = test;
			M_test = new Expr.Test(test, loc);
			M_min = min;
			M_max = max;
		}

		protected internal override void Evaluate(ModuleDesc node, Graph g, BrileRix.Framework.Util.IJSet @out) {
			// Counts matches over every node in the graph, whichever node is being evaluated.
			M_test.Evaluate(g.GetAllNodes(), @out);
		}

	}
}
