/*
 * Holds a page's class name and singleton flag through its setters. Execute writes nothing and
 * leaves the body unprocessed.
 */
namespace BrileRix.Awpx.Tags {
    using System;

    public class AwpxPageTag : AwpxBaseTag {
        private String Classname;
        private bool Singleton;

        public virtual void SetClassname(String value) {
            this.Classname = value;
        }

        public virtual String GetClassname() {
            return this.Classname;
        }

        public virtual void SetSingleton(bool value) {
            this.Singleton = value;
        }

        public virtual bool GetSingleton() {
            return this.Singleton;
        }

        public override void Execute() {}
    }
}
