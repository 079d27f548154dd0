/*
 * Declares a validatable trust check for a certificate chain, one certificate or a public key,
 * with the DereferenceObjects hook KeyHolder also has.
 */
using BrileRix.AgentNS;
using BrileRix.Framework.Util;
using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;
using BrileRix.Security.Util;
namespace BrileRix.Common.Trust {
    public interface TrustModel : Validatable {
        bool IsTrusted(JCertificate[] certChain);
        bool IsTrusted(JCertificate cert);
        bool IsTrusted(JPublicKey pubKey);
        void DereferenceObjects(Dereferencer deref);
    }
}
