/*
 * Base for XML signature actions, built on MsgSecActionBase with an XmlDsigModuleConfigurator. The
 * constructor copies the module's instrument list and calls SetInstruments only when that list has
 * entries. GetWssSignatureElements evaluates an XPath for ds:Signature children under WSS_XPATH,
 * binding prefixes through the standard signature namespace map.
 */
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.DOM;
using BrileRix.Framework.Util;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess;
namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
  public abstract class SignatureActionBase : MsgSecActionBase, Validatable
  {
    protected internal static readonly string WSS_SIGNATURES_XPATH = Framework.Support.ToString(WSS_XPATH) + "/ds:Signature";
    
    protected internal IJList SigInstruments = null;


    protected internal SignatureActionBase(AgentConfig newConf, XmlNode root,
					   XmlDsigModuleConfigurator dsigCfg)
      : base(newConf,root,dsigCfg)
      {
	SigInstruments = dsigCfg.GetXmlDsigModule().GetInstruments();
	if (SigInstruments != null && SigInstruments.Size() > 0)
	{
	  SetInstruments();
	}    
      }

    protected internal virtual NodeIterator GetWssSignatureElements(DocumentInstance doc)
    {
      XPathExpression sigXPath = XPathExpressionFactory.Create(WSS_SIGNATURES_XPATH, XmlDsigConstants.STD_SIG_NAMESPACES);
      return (doc.Evaluate(sigXPath).AsNodeSet());
    }
    protected internal virtual XmlDsigModuleConfigurator GetDsigCfg()
    {
      // The cast throws InvalidCastException when the stored configuration is not an
      // XmlDsigModuleConfigurator.
      return (XmlDsigModuleConfigurator)GetConfiguration();
    }
  }
}
