/*
 * Sets a named property, by reflection through AwpxReflectionUtil, on an object found in the page
 * context's scope under Id. A missing object is only logged as a warning, and the tag then does
 * nothing. Any failure while setting the property is rethrown as a TagEngineException. The tag
 * writes no output and does not process its body.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;
    using BrileRix.Awpx.Utils;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.Logging;

    using System;

    public class AwpxSetPropertyTag : AwpxBaseTag {
        private String Id;
        private String Property;
        private Object Expr;

        public virtual String GetId() {
            return this.Id;
        }

        public virtual void SetId(String value) {
            this.Id = value;
        }

        public virtual String GetProperty() {
            return this.Property;
        }

        public virtual void SetProperty(String value) {
            this.Property = value;
        }

        public virtual Object GetExpression() {
            return this.Expr;
        }

        public virtual void SetExpression(Object value) {
            this.Expr = value;
        }

        public override void Execute() {
            Object obj = PageContext.GetScopeObject(Id);
            if (obj == null) {
                Lgr.Warning(
                    "Object '" + Support.ToString(Id)
                    + "' is not defined");
                return;
            }

            try {
                AwpxReflectionUtil.Set(
                    obj,
                    this.Property,
                    Expr);
            } catch (Exception e) {
                throw new TagEngineException(e);
            }
        }
    }
}
