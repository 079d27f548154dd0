// Stand-in for Microsoft.Web.Services.Security.ReferenceList of WSE 1.0 (Web Services
// Enhancements), which no package registry serves. Only the members the project calls.
namespace Microsoft.Web.Services.Security
{
    using System.Collections;
    using System.Xml;

    /// <summary>
    /// The ids (without '#') of the EncryptedData elements that an xenc:ReferenceList names.
    /// </summary>
    public class ReferenceList : IEnumerable
    {
        private ArrayList ids = new ArrayList();

        internal ReferenceList(XmlElement referenceList)
        {
            if (referenceList == null)
            {
                return;
            }
            foreach (XmlNode node in referenceList.GetElementsByTagName("DataReference", SecurityOutputFilter.XencNamespace))
            {
                string uri = ((XmlElement) node).GetAttribute("URI");
                ids.Add(uri.StartsWith("#") ? uri.Substring(1) : uri);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return ids.GetEnumerator();
        }
    }
}
