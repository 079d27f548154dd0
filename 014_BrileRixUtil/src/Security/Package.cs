/*
 * Gives the security namespace its name and an error-text manager, built once in the static
 * constructor.
 */
using System;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Util.Security;
using BrileRix.Util.Text;

namespace BrileRix.Util.Security
{
    public class Package
    {
        public const String NAME = "com.brilerix.util.security";
        public static readonly TextManager Errors;

        static Package()
        {
            // Builds the manager from NAME together with the top-level package's Errors manager.
            Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof(Package));
        }
    }
}
