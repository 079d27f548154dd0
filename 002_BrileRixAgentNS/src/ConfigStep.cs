/*
 * Defines exactly two named configuration steps, CONFIGURE and COMPILE, as the only instances
 * allowed by a private constructor; they compare to strings by name.
 */
namespace BrileRix.AgentNS
{
    using System;

    public class ConfigStep{

        internal String Name;

        public static readonly ConfigStep CONFIGURE = new ConfigStep("CONFIGURE");
        public static readonly ConfigStep COMPILE   = new ConfigStep("COMPILE");

        private ConfigStep(String name){
            Name = name;
        }

        public override String ToString() {
            return Name;
        }
 
        /**
         * Test if this ConfigStep is the same as the String argument.
         */
        public virtual bool Equals(String name){
            // This is an overload, not an override of Equals(object), so it runs only for
            // string-typed arguments; the comparison is case-sensitive, and null gives false.
            return Name.Equals(name);
        }
    }
}
