/*
 * Holds the timers package name and a shared error-text manager, which the static constructor
 * builds from that name, the agent package's error manager and this type.
 */
using System;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.Timers {
	//========================
	//         Package
	//========================
	
	public class Package {
		
		public const String NAME = "com.brilerix.agent.timers";
		
		//== SEVERE
		public static readonly TextManager Errors;
		
		/// <summary>
		/// Runs once before any static member of Package is first used, so Errors is always set
		/// when read.
		/// </summary>
		static Package() {
			Errors = BrileRix.Util.Text.TextManager.GetTextManager 
				(Package.NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof(Package));
			
		}
	}
//=============
//        Package
//=============
}
