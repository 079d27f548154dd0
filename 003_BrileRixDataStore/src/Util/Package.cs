/*
 * Holds this namespace's "Error" text manager, built once in the static constructor from the
 * parent package's Errors.
 */
using BrileRix.Util.Text;
using System;

namespace BrileRix.DataStore.Util
{
	public class Package
	{
		public const String NAME = "com.brilerix.datastore.util";
		public static TextManager Errors;
		static Package()
		{
			Errors = TextManager.GetTextManager(NAME, "Error",
				BrileRix.DataStore.Package.Errors,
				typeof(Package));
		}
	}
}
