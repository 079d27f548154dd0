/*
 * Implements the hasName predicate: it is true when the entity's name equals the qualified name
 * built from the first argument at the test's location. A missing argument is reported and answers
 * false.
 */
namespace BrileRix.Modman.Expr {
    using System;
    using BrileRix.Modman.Model;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Xmlaccess.Utils;
    using BrileRix.Util.Expression;

    public class HasName : Expr.Predicate {
        public const String FUNC_NAME = "hasName";

        public override bool Invoke(Test test, NamedEntity ent, BrileRix.Framework.Util.JArrayList args) {
            bool found = false;
            SavedLocation loc = test.GetLocation();

            if (args.Size() < 1) {
                loc.ReportError(ErrorList.ERROR, null, null, "Missing required {0} argument to {1}", "name", FUNC_NAME);
                return found;
            }

            String name = ((OperandToken) args.Get(0)).GetAsString();
            QName qname = loc.CreateName(name);
            // A null qualified name skips the comparison, so found stays false.
            if (qname != null) {
                found = ent.GetName().Equals(qname);
            }

            return found;
        }
    }
}
