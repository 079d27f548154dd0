/*
 * Defines the built-in message property for the fault phase of one service operation. It is named
 * by MSG_PROP_NAME and gets a generated description, for example Fault Message for Orders.Submit
 * for service Orders and operation Submit.
 */
namespace BrileRix.Wsm.Model {
    using System;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Metadata.Impl;
    using BrileRix.Xmlaccess;
    [Serializable]
    public class FaultContextPropertyDef : MsgCxtPropertyDef {
        public FaultContextPropertyDef(String svcName, String opName): base(MsgCxtPropertyDef.MSG_PROP_NAME, svcName, opName, IMsgProperty_Constants.FAULT) {
            SetDescription("Fault Message for " + Support.ToString(svcName) + "." + Support.ToString(opName));
            SetBuiltIn(true);
        }
        
        public override int GetPropertyType() {
            return 5;
        }
    }
}
