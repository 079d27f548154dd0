namespace BrileRix.AgentSec.Encrypt {
using System;
using TextManager = BrileRix.Util.Text.TextManager;
	
	/// <summary> Container for package constants.
	/// 
	/// </summary>
	public class Package {
		/// <summary>Error text manager for this package.</summary>
		public static readonly TextManager Errors;
		
		/// <summary>The package name</summary>
		public const System.String NAME = "com.brilerix.agent.encrypt";	
		

		static Package() {
			// Built once, from NAME and the agent-level error texts.
			Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof(Package));
		}
	}
}
