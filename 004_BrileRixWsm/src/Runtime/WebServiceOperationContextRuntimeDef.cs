using BrileRix.Wsm.Model;
namespace BrileRix.Wsm.Runtime {
    // Summary:
    //     This class models the definition of a runtime //web service operation//. 
    //     
    //     //Instance Data//
    //     
    //     _none_
    public class WebServiceOperationContextRuntimeDef : WSOpContextDef
    {
        /// <summary>
        /// Adds no state; both definitions pass unchanged to WSOpContextDef.
        /// </summary>
        public WebServiceOperationContextRuntimeDef(ApplicationDef _appDef, WebServiceOperationDef _wsodf) : 
                base(_appDef, _wsodf)
        {
        }
    }
}
