using System;
using BrileRix.Framework;
using BrileRix.Util.Text;

namespace BrileRix.Wsutility.Wsdl {
    public class Package {

        /// <summary> Name of this package, for message, getLogger, and i18n purposes.</summary>
        public const  System.String NAME = "com.brilerix.util.wsdl";

        /// <summary> A global TextManager to get i18n'cdc niceties for errors generated
        /// in the com.brilerix.util.wsdl package.
        /// </summary>
        public static readonly TextManager Errors;
        static Package() {
            // Error texts are looked up under NAME and fall back to the general utility package's
            // error texts.
            Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.Package.Errors, typeof(BrileRix.Wsutility.Wsdl.Package));
        }
    }
}
