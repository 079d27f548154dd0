/*
 * Resolves an instrument name, given as the first XPath argument, into the node set of matching
 * instrument elements. A prefixed name has its prefix mapped to a namespace through the finder; an
 * unprefixed name gets a null namespace. Lookup first tries the scalar location under the
 * instruments document and, only if that finds nothing, the indexed location under a document
 * named after the instrument. Without a finder it logs a severe error and returns the node set of
 * an array made by NodeArrayFactory.Create.
 */
namespace BrileRix.Instruments {

    using System;

    using BrileRix.Xmlaccess;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Xmlaccess.Intrinsics;
    using BrileRix.Logging;
    using BrileRix.Util.Text;

    /// <summary>
    /// This performs the  getInstruments function.  This finds all instruments
    /// whose X Path matches, and returns all the instruments in a node
    /// set
    /// </summary>

    public class GetInstrumentUIExec : FunctionExecutor {

        public virtual XPathObject Execute (XPathObject[] objects, DocumentFinder finder) {
            string instStr = objects [0].AsString ();

            NodeArray node = null;

            if (null != finder) {

                // prepare qualified name for node set extraction
                QName instQName = null;
                
                if (null != instStr) {
                    // A colon marks a prefixed name. The finder maps the prefix to a namespace
                    // URI, which is combined with the local part into the qualified name.
                    if (instStr.IndexOf (":") >= 0) {
                        // Get instrument name, localname and namespace
                        string prefix = InstrumentElement.GetPrefix (instStr);
                        String localName = InstrumentElement.GetLocalName (instStr);
                        string uri = finder.GetNamespaceForPrefix (prefix);
                        instQName = new QName (uri, localName);
                    } else {
                        instQName = new QName (null, instStr);
                    }
                }

                if (null != instQName) {
                    // search for instrument in document
                    node = GetScalarInstrument (finder, instQName);
                    // The indexed lookup runs only on an empty scalar result, so a scalar
                    // instrument with the same name is returned instead.
                    if (node.Size () == 0)
                        node = GetIndexedInstrument (finder, instQName);
                }

            } else {
                M_logger.Log (Level.SEVERE, Errors.GetText ("err-null-finder",
                    new object [] {instStr}));
                node = NodeArrayFactory.Create (finder);
            }

            return (node.AsNodeSet ());
        }


        private NodeArray GetIndexedInstrument (DocumentFinder finder, QName instQName) {

            string instDocName = instQName.GetFullname ();
            // Indexed instruments sit in a document named by the instrument's full name. Its child
            // with the local name, in any namespace, is the container, and its children that match
            // both namespace and local name are returned.
            NodeArray instTop = NodeArrayFactory.GetTopNode (finder, instDocName);

            // navigate to indexed node
            NodeArray indexedInstNode = instTop.FindChildren (null, instQName.GetLocalname ());
            return indexedInstNode.FindChildren (instQName.GetNamespace (), instQName.GetLocalname ());
        }

        private NodeArray GetScalarInstrument (DocumentFinder finder, QName instQName) {

            // Scalar instruments are children of the instruments element in the common instrument
            // document.
            NodeArray amfTop = NodeArrayFactory.GetTopNode (finder, InstrumentConstants.INSTRUMENT_DOC_NAME);
            NodeArray instElementNode = amfTop.FindChildren (null, "instruments");
            return instElementNode.FindChildren (instQName.GetNamespace (), instQName.GetLocalname ());
        }

        private const string CLASS_LOCAL = "GetInstrumentUIExec";
        private static readonly string CLASS_NAME = "com.brilerix.util.instruments" + "."
            + CLASS_LOCAL;
        private static Logger M_logger = Logger.GetLogger (CLASS_NAME);
        private static TextManager Errors = Package.Errors;

    }
}
