/*
 * Declares how an ID string is resolved to an element of a given XmlDocument.
 */
using System;
using System.Xml;
using BrileRix.AgentNS;
namespace BrileRix.AgentSec.MsgSec.XMLDSig {
    public interface SigIDResolver {
        XmlElement      ResolveID       (XmlDocument doc, String id);
    }
}
