/*
 * Supplies the XML signature operations of the message security layer. Each verifier request gets
 * a new SignatureVerifier, while _AP_Init builds one signer and one ID resolver at construction
 * and every later call returns those same instances. Both inner classes keep a reference to their
 * provider but forward straight to Signer.Sign and to SignedXml's Id lookup.
 */
namespace BrileRix.AgentSec.MsgSec.XMLDSig.DotNet {
    using BrileRix = global::BrileRix;
    /// <summary>
    /// Provider that verifies with SignatureVerifier and signs through the static Signer.
    /// </summary>
    public class DigSigProviderImpl : DigSigProvider, MsgSecProvider {
        /// <summary>
        /// Built once by _AP_Init in the constructor, so GetSigner and GetIDResolver never return
        /// null.
        /// </summary>
        private DigSigProviderImpl.SignerImpl SignerInstance;
        private DigSigProviderImpl.SigIDResolverImpl IdResolver;
        /// <summary>
        /// Creates a new verifier on each call, bound to the given signature element.
        /// </summary>
        public virtual SigHolder GetSignatureVerifier(System.Xml.XmlElement node) {
            return new BrileRix.AgentSec.MsgSec.XMLDSig.DotNet.SignatureVerifier(node);
        }
        public virtual SigBuilder GetSigner() {
            return this.SignerInstance;
        }
        public virtual SigIDResolver GetIDResolver() {
            return this.IdResolver;
        }
        internal class SignerImpl : SigBuilder {
            private DigSigProviderImpl _AP_this;
            public virtual BrileRix.AgentNS.Action.Result Sign(BrileRix.AgentNS.Context ctx, BrileRix.AgentNS.Action action, string docName, BrileRix.Framework.Util.IJSet elems2sign, BrileRix.Framework.Util.IJSet attachs2sign, BrileRix.Common.MsgSec.XmlDSig.SignatureParameters sigParams, string sigRefId) {
                // Passes every argument through unchanged and returns Signer's result.
                return Signer.Sign(ctx, action, docName, elems2sign, attachs2sign, sigParams, sigRefId);
            }
            internal SignerImpl(DigSigProviderImpl _AP_this) {
                this._AP_this = _AP_this;
            }
        }
        internal class SigIDResolverImpl : SigIDResolver {
            private DigSigProviderImpl _AP_this;
            /// <summary>
            /// The element whose Id attribute (such as wsu:Id) has the given value, as a signature
            /// reference finds it; null when none has.
            /// </summary>
            public virtual System.Xml.XmlElement ResolveID(System.Xml.XmlDocument doc, string id) {
                // A new SignedXml is made for each lookup and used only to find the element by its
                // Id.
                return new Microsoft.Web.Services.Security.SignedXml().GetIdElement(doc, id);
            }
            internal SigIDResolverImpl(DigSigProviderImpl _AP_this) {
                this._AP_this = _AP_this;
            }
        }
        private void _AP_Init() {
            SignerInstance = new DigSigProviderImpl.SignerImpl(this);
            IdResolver = new DigSigProviderImpl.SigIDResolverImpl(this);
        }
        public DigSigProviderImpl() {
            _AP_Init();
        }
    }
}
