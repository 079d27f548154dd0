/*
 * Serves WSDL documents held inline in a collection element instead of fetching them. The
 * constructor indexes each file child in the amf namespace by its url attribute. GetInputStream
 * looks up a URI and returns that file element's text, encoded as UTF-8, in an in-memory stream.
 */
using System;
using System.IO;
using System.Xml;
using BrileRix.Util;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.XmlSchema;

namespace BrileRix.Wsutility.Wsdl {
  public class WSDLCollectionFinder : XSUriFinder {
    internal JHashMap M_map;

    internal WSDLCollectionFinder(XmlElement files) {
      // create the map containing the uri as the keys and the file element as the values.
      M_map = new JHashMap();
      
      for (XmlElement file = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(files);
      file != null;
      file = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(file)) {
        // Children with other names or namespaces are ignored, so they can never be found by URI.
        if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(file, "http://namespace.brilerix.com/amf", "file")) {
          string key = file.GetAttribute("url");

          M_map.Put(key, file);
        }
      }
    }
    
    public virtual JInputStream GetInputStream(String uri) {
      XmlElement wsdlElement = (XmlElement) M_map.Get(uri);

      // Lookup is an exact match on the url string, so a URI not listed in the collection raises
      // IOException.
      if (wsdlElement == null) {
        throw new IOException("URI '"+Support.ToString(uri)+"' not found in wsdlCollection.");
      }

      ByteOutputStream bos = new ByteOutputStream();
      JOutputStreamWriter jout = new JOutputStreamWriter(bos, "UTF-8");
      String wsdl = BrileRix.Xmlaccess.Xml.DOM.GetText(wsdlElement);
      int len = wsdl.Length;

      jout.Write(BrileRix.Xmlaccess.Xml.DOM.GetText(wsdlElement), 0, len);
      // Flush moves any characters still held by the writer into bos before its bytes are read
      // back as a stream.
      jout.Flush();

      return bos.GetInputStream();
    }
  }
}
