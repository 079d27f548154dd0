/*
 * Declares the read side of one XML signature: the certificate, chain and public key behind it,
 * its signature element, signature and canonicalization method names, and a boolean check of the
 * signature value.
 */
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using BrileRix.AgentNS;
using BrileRix.Security.Util;
using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;
using BrileRix.Framework.Servlet;


using BrileRix.Common.MsgSec;
using BrileRix.Common.MsgSec.XmlDSig;

namespace BrileRix.AgentSec.MsgSec.XMLDSig {
    public interface SigHolder {
        JX509Certificate                GetCertificate();
        JX509Certificate[]              GetCertificateChain();
        JPublicKey                      GetPublicKey();
        XmlElement                      GetSignatureElement();
        String                          GetSignatureMethod();
        String                          GetCanonicalizationMethod();
        /// <summary>
        /// Two Covers overloads ask the same question for an XML node holder and for an attachment
        /// holder.
        /// </summary>
        bool                            Covers(NodeHolder nh);
        bool                            Covers(AttachmentHolder ah);
        bool                            CheckSigValue();
    }
}
