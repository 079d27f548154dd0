/*
 * Renders its body only when the expression is false. It records on the parent node whether that
 * body ran, as LAST_IF_WAS_TRUE when it did, so later tags under the same parent can see the
 * outcome.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    using System.Xml;

    public class AwpxIfFalseTag : AwpxBaseTag {
        private bool Expr;
        public virtual bool GetExpression() {
            return this.Expr;
        }

        public virtual void SetExpression(bool value) {
            this.Expr = value;
        }

        public override void Execute() {
            XmlNode ifNode = this.GetCurrentNode().ParentNode;
            PageContext.SetIfState(
                ifNode,
                !Expr ? PageContext.LAST_IF_WAS_TRUE : PageContext.LAST_IF_WAS_FALSE);
            if (!Expr) {
                PageContext.ProcessContent();
            }
        }
    }
}
