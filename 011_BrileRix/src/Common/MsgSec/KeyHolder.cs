/*
 * Declares a validatable holder of one key with its certificate, chain, key element, keystore,
 * alias and password, plus a DereferenceObjects step that receives a Dereferencer mapping QNames
 * to objects.
 */
using System;
using System.Xml;
using BrileRix.Security.Util;
using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;


namespace BrileRix.Common.MsgSec {
    public interface KeyHolder : Validatable {
        void            DereferenceObjects  (Dereferencer deref);
        XmlElement      GetKeyElement       ();
        JKey            GetKey              ();
        JX509Certificate      GetCert             ();
        JX509Certificate[]    GetCertChain        ();
        Keystore        GetKeystore         ();
        String          GetAlias            ();
        String          GetPwd              ();
    }
}
