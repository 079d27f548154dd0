using BrileRix.Wsm.Model;
using BrileRix.Wsm.Runtime;
namespace BrileRix.Wsm.Runtime {
    // Summary:
    //     This class represents a special version of //message context property// that is
    //     applicable to //SOAP fault// messages.
    public class FaultContextProperty : MsgCxtProperty
    {
        /// <summary>
        /// Adds no behaviour; only the type marks this property as taken from a fault.
        /// </summary>
        public FaultContextProperty(Application _appIns, ContextPropertyDef _cpDef) : 
                base(_appIns, _cpDef)
        {
        }
    }
}
