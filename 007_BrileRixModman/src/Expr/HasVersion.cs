/*
 * Implements the hasVersion predicate: it parses a required minimum and an optional maximum
 * version from the arguments and asks whether the entity's version matches that range. A missing
 * first argument is reported at the test's location and answers false.
 */
namespace BrileRix.Modman.Expr {
    using System;
    using BrileRix.Modman.Model;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Xmlaccess.Utils;
    using BrileRix.Framework.Lang;
    using BrileRix.Util.Expression;
    using Version = BrileRix.Modman.Model.Version;

    public class HasVersion : Expr.Predicate {
        public const String FUNC_NAME = "hasVersion";

        public override bool Invoke(Test test, NamedEntity ent, BrileRix.Framework.Util.JArrayList args) {
            SavedLocation loc = test.GetLocation();

            if (args.Size() < 1) {
                loc.ReportError(ErrorList.ERROR, null, null, "Missing required {0} argument to {1}", "minimum version number", FUNC_NAME);
                return false;
            }

            Version minver = null, maxver = null;

            String minverString = ((OperandToken) args.Get(0)).GetAsString();
            minver = new Version();
            minver.ReadString(minverString, loc);

            // With only one argument, maxver stays null when it is handed to Matches; for example,
            // hasVersion("2.0") passes minver 2.0 and a null maxver.
            if (args.Size() > 1) {
                String maxverString = ((OperandToken) args.Get(1)).GetAsString();
                maxver = new Version();
                maxver.ReadString(maxverString, loc);
            }

            bool found = ent.GetVersion().Matches(minver, maxver);
            return found;
        }
    }
}
