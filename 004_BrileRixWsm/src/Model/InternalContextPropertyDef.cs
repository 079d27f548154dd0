/*
 * Defines built-in properties tied to one operation context and phase, each picked by an internal
 * type code such as count, arrival or sender. Each property depends on the message property for
 * its phase. That property is found by the generated name service.operation.phase.message, and
 * DeclareDependencies links the two in both directions. The class also copies the context's
 * correlation sets into a caller's list and reports whether its type always carries a value.
 */
namespace BrileRix.Wsm.Model {
    #region Using Directives
    using System;
    using BrileRix.Framework;
    using BrileRix.Framework.Util;
    using BrileRix.Metadata.Impl;
    using BrileRix.Xmlaccess;
    using BrileRix.Logging;
    #endregion

    [Serializable]
    public class InternalContextPropertyDef : MsgCxtPropertyDef {

        /// <summary>
        /// Name strings for internal properties. Only some of them have a matching type code below.
        /// </summary>
        public const String COUNT_PROPERTY_NAME = "count";
        public const String EXISTS_PROPERTY_NAME = "exists";
        public const String SENDER_PROPERTY_NAME = "sender";
        public const String DOCUMENT_PROPERTY_NAME = "document";
        public const String ARRIVALTIME_PROPERTY_NAME = "arrivalTime";
        public const String ACTOR_PROPERTY_NAME = "actor";
        public const String CODE_PROPERTY_NAME = "code";
        public const String DETAIL_PROPERTY_NAME = "detail";
        public const String STRING_PROPERTY_NAME = "string";
        /// <summary>
        /// Type codes passed to the constructor; GetPropertyType and AlwaysHasValue switch on them.
        /// </summary>
        public const int COUNT_PROPERTY = 0;
        public const int ARRIVAL_PROPERTY = 1;
        public const int ARRIVALTIME_PROPERTY = 2;
        public const int SENDER_PROPERTY = 3;
        
        private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.model.InternalContextPropertyDef");
        
        private WSOpContextDef WsocDef;
        private int MPropType;

        /// <summary>
        /// The service id and operation name are read from _wsocDef before it is stored, so it must
        /// be non-null here, even though later methods check WsocDef for null.
        /// </summary>
        public InternalContextPropertyDef(WSOpContextDef _wsocDef, String _iname, String phase, int propertyType): base(_iname, _wsocDef.GetWebServiceId(), _wsocDef.GetOperationName(), phase) {
            WsocDef = _wsocDef;
            BIsBuiltIn = true;
            MPropType = propertyType;
        }
        
        public virtual String GetInternalName() {
            return GetFullName();
        }
        
        public virtual int GetInternalPropType() {
            return MPropType;
        }

        public virtual ContextDef GetContextDef() {
            return WsocDef;
        }

        /// <summary>
        /// Maps internal codes to property type numbers: count gives 2, sender 3, arrival 4 and
        /// arrival time 6. Any other code gives -1.
        /// </summary>
        public override int GetPropertyType() {
            int jpropType = -1;
            switch (MPropType) {
                case SENDER_PROPERTY: {
                    jpropType = 3;
                    break;
                }
                case ARRIVALTIME_PROPERTY: {
                    jpropType = 6;
                    break;
                }
                case ARRIVAL_PROPERTY: {
                    jpropType = 4;
                    break;
                }
                case COUNT_PROPERTY: {
                    jpropType = 2;
                    break;
                }
            }
            return jpropType;
        }
        
        /// <summary>
        /// Example: for a context with service id Orders, operation Submit and phase request, this
        /// looks up Orders.Submit.request.message. If that property is found, this property becomes
        /// its dependent and it becomes this property's dependency. If it is not found, nothing is
        /// linked.
        /// </summary>
        public override void DeclareDependencies(ApplicationDef appDef) {
            Lgr.Fine("Declare Dependencies for Property " + Support.ToString(GetQualifiedName()));
            if (WsocDef != null) {
                String msgPropertyName = MsgCxtPropertyDef.GenMsgPropertyName(WsocDef, GetPhase());
                ContextPropertyDef _msgProperty = (ContextPropertyDef) WsocDef.FindProperty(msgPropertyName);
                if (_msgProperty != null) {
                    _msgProperty.AddDependent(this);
                    AddDependency(_msgProperty);
                }
            }
        }
        
        /// <summary>
        /// Adds each of the context's correlation sets only if cSets lacks it, so repeated calls or
        /// sets shared between properties create no duplicates.
        /// </summary>
        public override void AddCorrelationSets(JArrayList cSets) {
            if (WsocDef != null) {
                for (int i = 0, max = WsocDef.GetNumCorrelations(); i < max; i++) {
                    CorrelationSet cSet = WsocDef.GetCorrelationMap(i).GetCorrelationSet();
                    if (!cSets.Contains(cSet)) {
                        cSets.Add(cSet);
                    }
                }
            }
        }
        
        /// <summary>
        /// Count and arrival always have a value. Arrival time, sender and unknown codes report
        /// false.
        /// </summary>
        public virtual bool AlwaysHasValue() {
            switch (MPropType) {
                case COUNT_PROPERTY:
                case ARRIVAL_PROPERTY: {
                    return true;
                }
                case ARRIVALTIME_PROPERTY:
                case SENDER_PROPERTY: {
                    return false;
                }
                default: {
                    return false;
                }
            }
        }        
    }
}
