using System.Xml;
using BrileRix.Xmlaccess;

namespace BrileRix.Metadata
{
    /// <summary>
    /// A request or response message of an operation, held as a document.
    /// </summary>
    public interface OmMessage
    {
        bool IsRequest();

        long GetSize();

        DocumentInstance GetDocumentInstance();

        XmlElement GetDocumentElement();
    }
}
