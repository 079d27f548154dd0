using BrileRix.Framework.Util;

namespace BrileRix.Metadata
{
    /// <summary>
    /// A web service described by a WSDL, with its operations by name.
    /// </summary>
    public interface OmWebService : OmObject
    {
        string GetWsdlUrl();

        string GetPort();

        IJCollection GetOperations();

        OmOperation GetOperation(string name);
    }
}
