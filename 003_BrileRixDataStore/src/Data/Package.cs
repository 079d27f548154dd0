/*
 * Holds the package name and the package's error text manager, built from that name, the "Error"
 * set and the enclosing package's error manager.
 */
using System;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Data {
	public class Package {
		public const String NAME = "com.brilerix.datastore.data";
		public static TextManager Errors;
		static Package() {
			Errors        = TextManager.GetTextManager(NAME, "Error",       BrileRix.DataStore.Package.Errors,       typeof(Package));
		}
	}
}
