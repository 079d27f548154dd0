using BrileRix.Wsm.Model;
using BrileRix.Wsm.Runtime;
namespace BrileRix.Wsm.Runtime {
    // Summary:
    //     This class represents a special version of //message context property// that is
    //     applicable to //SOAP response messages//. By having this distinct class,
    //     we can model the differences between //request// and response messages.
    public class ResponseContextProperty : MsgCxtProperty
    {
        /// <summary>
        /// Adds no behaviour beyond MsgCxtProperty; the distinct type alone marks the property as
        /// taken from a response.
        /// </summary>
        public ResponseContextProperty(Application _app, ContextPropertyDef _cpDef) : 
                base(_app, _cpDef)
        {
        }
    }
}
