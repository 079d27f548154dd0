using System;

namespace BrileRix.Wsm.Model {
    /**
     * This exception indicates that an <code>ApplicationDef</code> failed to be
     * validated.
     *
     * @see ApplicationDef
     */
    [Serializable]
    public class ValidationException : Exception {
        /**
         * Creates a new validation exception.
         */
        public ValidationException () {}
        
        /**
         * Creates a new validation exception.
         *
         * @param message information about the error.
         */
        public ValidationException (String message) : base(message) {}
    }
}
