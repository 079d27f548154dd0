using System.Xml;
using BrileRix.Framework.Net;

namespace BrileRix.Metadata
{
    /// <summary>
    /// The agent that manages web services, reached at its management URL.
    /// </summary>
    public interface OmAgent : OmObject
    {
        JUrl GetURL();

        string GetWsdlUrlString();

        bool IsSame(string url);

        XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, string prefix, string @namespace);
    }
}
