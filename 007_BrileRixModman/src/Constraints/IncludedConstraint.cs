namespace BrileRix.Modman.Constraints {
	using System;
	using BrileRix.Modman.Model;

	/// <summary>
	/// This class represents a constraint that was defined for a specific feature and placed on
	/// the modules included by that feature.
	/// </summary>
	public class IncludedConstraint  : MultiConstraint {

		internal const String SET_NAME = "included";		
        
		private FeatureDesc M_feature;

		internal IncludedConstraint(FeatureDesc feat, ModelLoader loader) 
			: base(loader, SET_NAME) {
			M_feature = feat; 
		}


		protected internal override void Evaluate(ModuleDesc node, Graph g, BrileRix.Framework.Util.IJSet @out) {
			// Uses only modules directly included by the owning feature in graph g, not the
			// evaluated node.
			M_test.Evaluate(M_feature.GetDirectlyIncludedModules(g).Iterator(), @out);
			
		}

	}
}
