/*
 * Carries two boolean settings, both true after construction, that instance nodes receive when
 * building an XPath expression; callers change them through the setters before passing the object
 * on, and it keeps no other state.
 */
using BrileRix.Framework.Util;

using BrileRix.Xmlaccess;
namespace BrileRix.XmlSchema.Dom{
    public class XPathExpressionOptions{

        private  bool _soapEncodingSupported;

        private  bool _useEntireDocument;
        public XPathExpressionOptions() {
            _soapEncodingSupported = true;
            _useEntireDocument = true;
        }

        public virtual  void  SetSoapEncodingSupported(bool soapEncodingSupported) {
            _soapEncodingSupported = soapEncodingSupported;
        }

        public virtual  bool  IsSoapEncodingSupported() {
            return _soapEncodingSupported;
        }

        public virtual  void  SetUseEntireDocument(bool useEntireDocument) {
            _useEntireDocument = useEntireDocument;
        }

        public virtual  bool  IsUseEntireDocument() {
            return _useEntireDocument;
        }
    }
}
