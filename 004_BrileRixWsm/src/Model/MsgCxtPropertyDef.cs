/*
 * Defines a context property bound to one service, operation and message phase, and keeps the
 * phase as text and as a numeric code that match each other. Names are built by joining service,
 * operation and phase with dots. The message name and the qualified name are cached, and both
 * caches are cleared whenever the phase changes. Static helpers convert between phase text and
 * codes and build the name of a context's message property, which InternalContextPropertyDef uses
 * to find its dependency.
 */
namespace BrileRix.Wsm.Model {
    using System;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.Metadata.Impl;
    using BrileRix.Xmlaccess;
    [Serializable]
    public class MsgCxtPropertyDef : ContextPropertyDef , IMsgProperty , AppValidatable {
        
        /// <summary>
        /// Static but not const or readonly, so it can be reassigned. Every generated message
        /// property name ends with its current value.
        /// </summary>
        public static String MSG_PROP_NAME = "message";

        /// <summary>
        /// Aliases for shared constants: APP_MSG_REQUEST, APP_MSG_RESPONSE and APP_MSG_FAULT equal
        /// phase codes 0, 1 and 2.
        /// </summary>
        public const int APP_MSG_REQUEST = IMsgProperty_Constants.REQUEST_PHASE;
        public const int APP_MSG_RESPONSE = IMsgProperty_Constants.RESPONSE_PHASE;
        public const int APP_MSG_FAULT = IMsgProperty_Constants.FAULT_PHASE;
        public const int EDITOR_CHARACTERISTIC = IMsgProperty_Constants.FLAG_CUSTOM;
        public const int TRANSPORT_CHARACTERISTIC = IMsgProperty_Constants.FLAG_BUILTIN;
        
        private String SvcName;
        private String OpName;
        /// <summary>
        /// Kept in step with Phase by the two setters and the constructor.
        /// </summary>
        private int PhaseCode;
        private String Phase;
        private String MMsgName;
        /// <summary>
        /// Visible to subclasses and the assembly. Null means it is rebuilt on the next
        /// GetQualifiedName call.
        /// </summary>
        protected internal String MQualifiedName;
        
        /// <summary>
        /// SetPhaseCodeFromPhase throws ArgumentException unless phase is request, response or
        /// fault, so a constructed object starts with a known phase.
        /// </summary>
        public MsgCxtPropertyDef(String propName, String svcName, String opName, String phase): base(propName)  {
            SvcName = svcName;
            OpName = opName;
            Phase = phase;
            SetPhaseCodeFromPhase();
        }
        
        /// <summary>
        /// Example: Orders, Submit and request give Orders.Submit.request.
        /// </summary>
        public static String GenMessageName(String svc, String op, String phase) {
            return Support.ToString(svc) + "." + Support.ToString(op) + "." + Support.ToString(phase);
        }
        
        /// <summary>
        /// Example: Orders.Submit.request.message, the same form that GenMsgPropertyName gives for
        /// a context.
        /// </summary>
        public virtual String GetMsgPropName() {
            return Support.ToString(GetMessageName()) + '.' + Support.ToString(MSG_PROP_NAME);
        }
        
        /// <summary>
        /// The name is cached on first use; SetPhase and SetPhaseCode clear the cache.
        /// </summary>
        public virtual String GetMessageName() {
            if (MMsgName == null) {
                MMsgName = GenMessageName(SvcName, OpName, Phase);
            }
            return MMsgName;
        }
        
        /// <summary>
        /// Example: Orders, Submit, fault and the property name code give Orders.Submit.fault.code.
        /// </summary>
        public override String GetQualifiedName() {
            if (MQualifiedName == null) {
                MQualifiedName = Support.ToString(SvcName) + "." + Support.ToString(OpName) + "." + Support.ToString(Phase) + "." + Support.ToString(GetFullName());
            }
            return MQualifiedName;
        }
        
        /// <summary>
        /// Only the request, response, fault and builtin flags are recognized. Any other value,
        /// including several flags combined in one int, gives false, so pass one flag at a time.
        /// </summary>
        public virtual bool HasCharacteristic(int flag) {
            bool result;
            switch (flag) {
                case IMsgProperty_Constants.FLAG_REQUEST:  {
                        result = GetPhaseCode() == IMsgProperty_Constants.REQUEST_PHASE;
                        break;
                    }
                case IMsgProperty_Constants.FLAG_RESPONSE:  {
                        result = GetPhaseCode() == IMsgProperty_Constants.RESPONSE_PHASE;
                        break;
                    }
                case IMsgProperty_Constants.FLAG_FAULT:  {
                        result = GetPhaseCode() == IMsgProperty_Constants.FAULT_PHASE;
                        break;
                    }
                case IMsgProperty_Constants.FLAG_BUILTIN:  {
                        result = IsBuiltIn();
                        break;
                    }
                default:  {
                        result = false;
                        break;
                    }
            }
            return result;
        }
        
        public virtual String GetmType() {
            return null;
        }
        
        /// <summary>
        /// Unlike SetPhaseCodeFromPhase, any text other than request or response maps to the fault
        /// code instead of throwing. A null phase throws on Equals.
        /// </summary>
        public static int GetPhaseCode(String phase) {
            return (phase.Equals(IMsgProperty_Constants.REQUEST))?IMsgProperty_Constants.REQUEST_PHASE:(phase.Equals(IMsgProperty_Constants.RESPONSE))?IMsgProperty_Constants.RESPONSE_PHASE:IMsgProperty_Constants.FAULT_PHASE;
        }
        
        private void SetPhaseCodeFromPhase() {
            if (IMsgProperty_Constants.REQUEST.Equals(Phase)) {
                PhaseCode = IMsgProperty_Constants.REQUEST_PHASE;
            }
            else if (IMsgProperty_Constants.RESPONSE.Equals(Phase)) {
                PhaseCode = IMsgProperty_Constants.RESPONSE_PHASE;
            }
            else if (IMsgProperty_Constants.FAULT.Equals(Phase)) {
                PhaseCode = IMsgProperty_Constants.FAULT_PHASE;
            }
            else {
                throw new ArgumentException("Unrecognized phase: " + Support.ToString(Phase));
            }
        }
        
        /// <summary>
        /// A code other than 0, 1 or 2 matches no case and leaves Phase as it was.
        /// </summary>
        private void SetPhaseFromPhaseCode() {
            switch (PhaseCode) {
                case IMsgProperty_Constants.REQUEST_PHASE:  {
                        Phase = IMsgProperty_Constants.REQUEST;
                        break;
                    }
                case IMsgProperty_Constants.RESPONSE_PHASE:  {
                        Phase = IMsgProperty_Constants.RESPONSE;
                        break;
                    }
                case IMsgProperty_Constants.FAULT_PHASE:  {
                        Phase = IMsgProperty_Constants.FAULT;
                        break;
                    }
            }
        }
        
        public virtual String GetServiceName() {
            return SvcName;
        }
        
        public virtual int GetPhaseCode() {
            return PhaseCode;
        }
        
        public virtual void SetName(String name) {
            UpdateName(name);
        }

        public virtual String GetPhase() {
            return Phase;
        }

        /// <summary>
        /// Sets the code, derives the phase text from it, and then clears both cached names so they
        /// are rebuilt with the new phase.
        /// </summary>
        public virtual void SetPhaseCode(int phaseCode) {
            PhaseCode = phaseCode;
            SetPhaseFromPhaseCode();
            MMsgName = null;
            MQualifiedName = null;
        }

        /// <summary>
        /// Phase must be stored before SetPhaseCodeFromPhase reads it. The caches are cleared last
        /// so that the next getter rebuilds them.
        /// </summary>
        public virtual void SetPhase(String phase) {
            Phase = phase;
            SetPhaseCodeFromPhase();
            MMsgName = null;
            MQualifiedName = null;
        }

        public virtual String GetOperationName() {
            return OpName;
        }
        
        /// <summary>
        /// Builds the message property name for a context without an instance, for example
        /// Orders.Submit.response.message.
        /// </summary>
        public static String GenMsgPropertyName(ContextDef cxtDef, String phase) {
            return Support.ToString(MsgCxtPropertyDef.GenMessageName(cxtDef.GetWebServiceId(), cxtDef.GetOperationName(), phase)) + "." + Support.ToString(MSG_PROP_NAME);
        }
        
        /// <summary>
        /// Converts codes back to text: 0 gives request, 1 gives response and 2 gives fault. Any
        /// other code throws ArgumentException.
        /// </summary>
        public static String GetPhaseFromCode(int phaseCode) {
            switch (phaseCode) {
                case IMsgProperty_Constants.REQUEST_PHASE: {
                    return IMsgProperty_Constants.REQUEST;
                }
                case IMsgProperty_Constants.RESPONSE_PHASE: {
                    return IMsgProperty_Constants.RESPONSE;
                }
                case IMsgProperty_Constants.FAULT_PHASE: {
                    return IMsgProperty_Constants.FAULT;
                }
                default: {
                    throw new ArgumentException("Invalid phase code: " + Support.ToString(JInteger.ToString(phaseCode)));
                }
            }
        }
    }
}
