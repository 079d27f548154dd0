/*
 * Holds the storekeeper package name and its error-text manager, which is chained to the parent
 * PRP package's error texts.
 */
using System;
using BrileRix.Util.Text;
using BrileRix.Security.PRP;

namespace BrileRix.Security.PRP.Storekeeper
{
	public class Package
	{
		public const String NAME = "com.brilerix.security.prp.storekeeper";
		public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Security.PRP.Package.Errors, typeof(Package));
	}
}
