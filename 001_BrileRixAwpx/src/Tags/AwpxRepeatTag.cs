/*
 * Writes the string Count times as literal text and never processes the body; a Count of zero or
 * less writes nothing.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    using System;

    public class AwpxRepeatTag : AwpxBaseTag {
        private String Str;
        private int Count;
        public virtual String GetString() {
            return this.Str;
        }

        public virtual void SetString(String value) {
            this.Str = value;
        }

        public virtual int GetCount() {
            return this.Count;
        }

        public virtual void SetCount(int value) {
            this.Count = value;
        }

        public override void Execute() {
            for (int i = 0; i < Count; i++) {
                Out.WriteLiteralText(Str);
            }
        }
    }
}
