namespace BrileRix.Modman.Constraints {
	using System;
	using BrileRix.Modman.Model;

	/// <summary>
	/// This class represents a constraint that was defined for a specific module and placed on
	/// the children of that module.
	/// </summary>
	public class ChildrenConstraint  : MultiConstraint {

		internal const String SET_NAME = "children";

		private ModuleDesc M_module;

		internal ChildrenConstraint(ModuleDesc mod, ModelLoader loader) 
			: base(loader, SET_NAME) {
			M_module = mod;
		}

		protected internal override void Evaluate(ModuleDesc node, Graph g, BrileRix.Framework.Util.IJSet @out) {
			// Tests only the children of the node being evaluated, not of the owning module field.
			M_test.Evaluate(g.GetChildren(node), @out);
		}

	}
}
