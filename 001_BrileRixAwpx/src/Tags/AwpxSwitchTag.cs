/*
 * Opens a switch by storing the expression as the switch value and NO_CASE_MATCHED as the state on
 * its own node. It then processes the body so child branches can compare against and claim it.
 * Afterwards it resets the state to NO_PENDING_SWITCH and clears the value.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    using System;
    using System.Xml;

    public class AwpxSwitchTag : AwpxBaseTag {
        private Object Expr;
        public virtual Object GetExpression() {
            return this.Expr;
        }

        public virtual void SetExpression(Object value) {
            this.Expr = value;
        }

        public override void Execute() {
            XmlNode switchNode = this.GetCurrentNode();
            PageContext.SetSwitchState(
                switchNode,
                PageContext.NO_CASE_MATCHED);

            PageContext.SetSwitchValue(switchNode, Expr);
            PageContext.ProcessContent();
            PageContext.SetSwitchState(
                switchNode,
                PageContext.NO_PENDING_SWITCH);
            PageContext.SetSwitchValue(switchNode, null);
        }
    }
}
