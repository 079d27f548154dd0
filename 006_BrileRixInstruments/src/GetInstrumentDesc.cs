namespace BrileRix.Instruments {

    using BrileRix.Xmlaccess.Intrinsics;
    
    /// <summary>
    /// Retrieve the top element document node of the instrument document.
    ///
    /// The top element document node can be retrieved:
    ///
    /// getInstrument("5")
    /// getInstrument("5.2")
    /// getInstrument("5.2.4")
    ///
    /// Remember if there are more canges in the future to grab, use the
    /// steps to get the top_most node, then walk through the node tree
    /// to the appropriate node.
    /// </summary>
    
    public class GetInstrumentDesc : FunctionDescriptor {
        public virtual string GetName () {
            return FUNCTION_NAME;
        }

        public virtual string GetDescription () {
            return FUNCTION_DESC;
        }

        /// <summary>
        /// The function takes exactly one argument, the instrument name, and does not default to
        /// the current node.
        /// </summary>
        public virtual int GetMinArgs () {
            return 1;
        }

        public virtual int GetMaxArgs () {
            return 1;
        }

        public virtual bool CurrentNodeIsDefaultArg () {
            return false;
        }

        public virtual string GetURI () {
            // The function is registered under this namespace URI together with the name
            // "getInstrument".
            return "http://namespace.brilerix.com/amf";
        }

        public virtual int GetReturnType () {
            // Return type code 10 matches the node set returned by GetInstrumentUIExec.
            return XPathObject.NODE_SET;
        }

        private const string FUNCTION_NAME = "getInstrument";
        private const string FUNCTION_DESC = "Returns node set where each node is the top element of each instrument.";
    }
}
