/*
 * Holds the package name and the package's error text manager, built from that name, the "Error"
 * set and the data store package's error manager.
 */
using System;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Domains {
	public class Package {
		public const String NAME = "com.brilerix.datastore.domains";
		public static TextManager Errors;
		static Package() {
			Errors        = TextManager.GetTextManager(NAME, "Error",       BrileRix.DataStore.Package.Errors,       typeof(Package));
		}
	}
}
