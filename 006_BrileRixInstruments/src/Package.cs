/*
 * Provides the package name and the error text manager that TextInstrument uses for messages such
 * as "not-text-value".
 */
namespace BrileRix.Instruments
{
using System;

public class Package
{
        public const String             NAME                    = "com.brilerix.util.instruments"; 

        /// <summary>
        /// Error texts for this package, backed by BrileRix.Util's errors.
        /// </summary>
        public static readonly BrileRix.Util.Text.TextManager
	        Errors = BrileRix.Util.Text.TextManager.GetTextManager
                                                    (NAME, "Error",
							                         BrileRix.Util.Package.Errors,
							                         typeof(BrileRix.Instruments.Package));
}
}
