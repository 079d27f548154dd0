using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.Ref
{
	/// <summary>
	/// An item that may be a reference to another. Unresolved references must be resolved before
	/// use.
	/// </summary>
	public interface Referenceable {
        string GetPrintableName();	// use this String to print
        QName GetQName();
        
        bool IsReference();		// returns "true" if this is a reference, any unresolved
                                        // items must be resolved before use,

        Referenceable CompileRef();	// if you might have unresolved references to be resolved within
                                        // your item method, call this on yourself, else return reference;

        Referenceable ResolveRef();	// generally do not override this.
    }
}
