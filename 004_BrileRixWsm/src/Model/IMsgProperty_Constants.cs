/*
 * Shared constants for message properties: single-bit flags that fit together in an int, numeric
 * phase codes 0 to 2, and the phase strings that MsgCxtPropertyDef converts to and from those
 * codes.
 */
namespace BrileRix.Wsm.Model {
    #region Using Directives
    using System;
    #endregion
        
    public abstract class IMsgProperty_Constants {
        public const int FLAG_REQUEST = 1 << 0;
        public const int FLAG_RESPONSE = 1 << 1;
        public const int FLAG_FAULT = 1 << 2;
        /// <summary>
        /// Bits 3 and 7 are used by none of these flags.
        /// </summary>
        public const int FLAG_GENERATED = 1 << 4;
        public const int FLAG_CUSTOM = 1 << 5;
        public const int FLAG_BUILTIN = 1 << 6;
        public const int FLAG_VALID_KEY = 1 << 8;

        public const int REQUEST_PHASE = 0;
        public const int RESPONSE_PHASE = 1;
        public const int FAULT_PHASE = 2;

        public const String REQUEST = "request";
        public const String RESPONSE = "response";
        public const String FAULT = "fault";
    }
}
