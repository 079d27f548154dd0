using System.Xml;

namespace BrileRix.Metadata
{
    /// <summary>
    /// The persistent store that a model names for its exception records.
    /// </summary>
    public interface OmPersistence : OmObject
    {
        XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, string prefix, string @namespace);
    }
}
