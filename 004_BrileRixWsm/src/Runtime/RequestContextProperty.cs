using BrileRix.Wsm.Model;
using BrileRix.Wsm.Runtime;
namespace BrileRix.Wsm.Runtime {
    // Summary:
    //     This class represents a special version of //message context property// that is
    //     applicable to //SOAP requests//. By having this distinct class, we can
    //     model the differences between request and //response// messages.
    public class RequestContextProperty : MsgCxtProperty
    {
        /// <summary>
        /// Adds no behaviour beyond MsgCxtProperty; the distinct type alone marks the property as
        /// taken from a request.
        /// </summary>
        public RequestContextProperty(Application _app, ContextPropertyDef _cpDef) : 
                base(_app, _cpDef)
        {
        }
    }
}
