/*
 * Holds the package name and the package's error text manager, built from that name, the "Error"
 * set and the top-level utility error manager.
 */
using System;
using BrileRix.Util.Text;

namespace BrileRix.DataStore {
	public class Package {
		public const String NAME = "com.brilerix.datastore";
		public static TextManager Errors;
		static Package() {
			Errors        = TextManager.GetTextManager(NAME, "Error",       BrileRix.Util.TopLevel.Package.Errors,       typeof(Package));
		}
	}
}
