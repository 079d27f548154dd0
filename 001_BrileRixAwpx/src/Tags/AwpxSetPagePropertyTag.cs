/*
 * Stores the expression value as a page object under Id, where later tags on the page can look it
 * up by that name. It writes nothing and does not process its body.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    using System;

    public class AwpxSetPagePropertyTag : AwpxBaseTag {
        private String Id;
        private Object Expr;
        public virtual String GetId() {
            return this.Id;
        }

        public virtual void SetId(String value) {
            this.Id = value;
        }

        public virtual Object GetExpression() {
            return this.Expr;
        }

        public virtual void SetExpression(Object value) {
            this.Expr = value;
        }

        public override void Execute() {
            PageContext.SetPageObject(this.Id, this.Expr);
        }
    }
}
