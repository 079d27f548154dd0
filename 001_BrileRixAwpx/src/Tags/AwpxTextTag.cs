/*
 * Writes a localized message looked up by Id with up to five parameters, P1 through P5. When no
 * text exists for that id, it falls back to rendering the tag's body.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Utils;

    using System;

    public class AwpxTextTag : AwpxBaseTag {
        private String Id;
        private Object P1;
        private Object P2;
        private Object P3;
        private Object P4;
        private Object P5;
        public virtual String GetId() {
            return this.Id;
        }

        public virtual void SetId(String value) {
            this.Id = value;
        }

        public virtual Object GetP1() {
            return this.P1;
        }

        public virtual void SetP1(Object value) {
            this.P1 = value;
        }

        public virtual Object GetP2() {
            return this.P2;
        }

        public virtual void SetP2(Object value) {
            this.P2 = value;
        }

        public virtual Object GetP3() {
            return this.P3;
        }

        public virtual void SetP3(Object value) {
            this.P3 = value;
        }

        public virtual Object GetP4() {
            return this.P4;
        }

        public virtual void SetP4(Object value) {
            this.P4 = value;
        }

        public virtual Object GetP5() {
            return this.P5;
        }

        public virtual void SetP5(Object value) {
            this.P5 = value;
        }

        public override void Execute() {
            String message = null;
            // All five parameters are always passed, with unset ones as null.
            message = PageContext.GetTextOrNull(
                Id,
                new Object[] { P1, P2, P3, P4, P5 });

            // The body acts as default text, so the page still shows something when the id has no
            // entry.
            if (message != null) {
                Out.WriteLiteralText(message);
            } else {
                PageContext.ProcessContent();
            }
        }
    }
}
