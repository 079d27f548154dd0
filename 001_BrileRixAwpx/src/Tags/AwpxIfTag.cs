/*
 * Renders its body only when the expression is true. It records that outcome on the parent XML
 * node as LAST_IF_WAS_TRUE or LAST_IF_WAS_FALSE, where later tags under the same parent can read
 * it.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    using System.Xml;

    public class AwpxIfTag : AwpxBaseTag {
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
                Expr ? PageContext.LAST_IF_WAS_TRUE : PageContext.LAST_IF_WAS_FALSE);
            if (Expr) {
                PageContext.ProcessContent();
            }
        }
    }
}
