/*
 * Implements the hasCapability expression predicate: it asks whether the entity has a named
 * capability, optionally limited to a version range. Missing arguments and entities that are not a
 * CapableEntity are reported at the test's saved location and answer false.
 */
namespace BrileRix.Modman.Expr {
    using System;
    using BrileRix.Modman.Model;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Xmlaccess.Utils;
    using BrileRix.Util.Expression;
    using Version = BrileRix.Modman.Model.Version;

    public class HasCapability : Expr.Predicate {

        public const String FUNC_NAME = "hasCapability";

        public override bool Invoke(Test test, NamedEntity ent, BrileRix.Framework.Util.JArrayList args) {
            bool found = false;
            SavedLocation loc = test.GetLocation();

            if (!(ent is CapableEntity)) {
                loc.ReportError(ErrorList.ERROR, null, null, "Can''t take {0} of object \"{1}\"", FUNC_NAME, ent);
                return false;
            }

            CapableEntity capableEnt = (CapableEntity) ent;
            if (args.Size() < 1) {
                loc.ReportError(ErrorList.ERROR, null, null, "Missing required {0} argument to {1}", "capability name", FUNC_NAME);
                return false;
            }

            String capName = ((OperandToken) args.Get(0)).GetAsString();
            QName name = loc.CreateName(capName);
            Version minver = null;
            Version maxver = null;
            // Argument 1 is the minimum version and argument 2 the maximum; an absent one stays
            // null and is passed as null. For example, hasCapability("x", "1.0") reads minver from
            // "1.0" and leaves maxver null.
            if (args.Size() > 1) {
                String minverString = ((OperandToken) args.Get(1)).GetAsString();
                minver = new Version();
                minver.ReadString(minverString, loc);
            }

            if (args.Size() > 2) {
                String maxverString = ((OperandToken) args.Get(2)).GetAsString();
                maxver = new Version();
                maxver.ReadString(maxverString, loc);
            }

            // When CreateName gives null for the capability name, no lookup happens and the
            // predicate answers false.
            if (name != null) {
                found = capableEnt.HasCapability(name, minver, maxver);
            }

            return found;
        }

    }
}
