/*
 * Reads authentication definitions from agent configuration XML into a map keyed by qualified
 * name, and turns useAuthentication elements into references to those definitions. The host drives
 * a run in order: StartConfigSteps creates an empty map, ConfigReadStep fills it, and
 * ConfigurationComplete makes this configurator the module's current one, so lookups then use the
 * new map. An aborted run leaves the module's previous configurator in place. A definition without
 * a name gets a generated one written back onto its element, so ConfigReadStep and
 * ReadAuthnReference give the same element the same name whichever reaches it first.
 */
using System;
using System.Xml;

using BrileRix.AgentNS;

using BrileRix.DOM;

using BrileRix.Framework;

using BrileRix.Framework.Util;

using BrileRix.Logging;

using BrileRix.System_Mappings;

using BrileRix.Util;

using BrileRix.Util.Text;

using BrileRix.Xmlaccess;

using BrileRix.Xmlaccess.Digester;

using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentSec.Authn {
  using String = System.String;
  public class AgentAuthnModuleConfigurator : ExtensionConfig, AgentAuthnConfig
  {

    private const string CLASS_LOCAL = "AgentAuthnModuleConfigurator";

    // XML element and attribute names
    private const string AUTHN_DEF_TAG = "authenticationDef";
    private const string USE_AUTHN_TAG = "useAuthentication";
    private const string NAME_ATTR = "name";
    private const string GEN_NAME_ATTR = "generatedName";
    private const string REF_ATTR = "ref";
    private const string REF_EXPR_TAG = "refExpr";

    /// <summary>
    /// Generated names are this prefix followed by a decimal counter value, as built in
    /// ReferToUniqueAuthnDefName.
    /// </summary>
    private const string UNIQUE_NAME_PREFIX = "com-brilerix-generated-authn-def-";

    private static readonly string CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;

    /// <summary>
    /// The leading ".//" matches authenticationDef elements at any depth below the given node,
    /// including inline ones nested inside a useAuthentication element.
    /// </summary>
    private static readonly string AUTHN_DEFS_XPATH =
      ".//" +
      Support.ToString(Package.PREFIX) + ":" +
      AUTHN_DEF_TAG;

    private static Logger Logger = Logger.GetLogger(CLASS_NAME);

    private static TextManager Errors = Package.Errors;

    /** The "parent" */
    private AgentAuthnModule AgAuthnMod;
    /** maps authn-defs to their  defs */
    private IJMap /* <QName,AuthenticationDef> */ AuthnDefs;
    /** counters for unique, generated authn-def names */
    private static long NameCounter = 0;
    /// <summary>
    /// NameCounter is static and shared by every configurator, and NameMutex guards it, so
    /// generated numbers keep rising across configuration runs and threads instead of restarting at
    /// zero.
    /// </summary>
    private static object NameMutex = new object();

    internal AgentAuthnModuleConfigurator (AgentAuthnModule an) {
      AgAuthnMod  = an;
    }

    /// <summary>
    /// The definition map is null until this runs, so GetAuthnDef must not be called earlier; each
    /// run starts from an empty map and carries no definitions over from earlier runs.
    /// </summary>
    public virtual void StartConfigSteps (AgentConfig newConf) {
      Logger.Log(Level.FINE,Errors.GetText("configuring-authn-module","startConfigSteps"));
      AuthnDefs = new JHashMap();
    }


    // reads authn definition element from XML configuration file
    public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step) {

      Logger.Log(Level.FINE,Errors.GetText("configuring-authn-module","configReadStep"));
      NodeIterator authnDefIterator = newConf.GetNodeIterator(configDoc, AUTHN_DEFS_XPATH);
      if (authnDefIterator != null) {
        // Each element is handled on its own; a failure in one is reported and the loop moves on
        // to the next.
        for (XmlNode authnDefNode; (authnDefNode = authnDefIterator.NextNode()) != null;) {
          if (authnDefNode is XmlElement) {
            XmlElement authnDefEl = (XmlElement)authnDefNode;
            QName qName;
            String name = BrileRix.Xmlaccess.Xml.DOM.GetAttr(authnDefEl, (string)null, NAME_ATTR);
            // Name precedence is the name attribute, then an existing generatedName, then a newly
            // generated one; only the first goes through BuildDefinitionQName.
            if (name != null) {
              qName = newConf.BuildDefinitionQName(name);
            } else {
              name = BrileRix.Xmlaccess.Xml.DOM.GetAttr(authnDefEl, (string)null, GEN_NAME_ATTR);
              if (name == null) {
                // For example, the first unnamed element in the process gets generatedName
                // "com-brilerix-generated-authn-def-0" written onto it.
                name = AddGeneratedNameToElement(authnDefEl);
              }
              // Generated names are qualified with a null namespace.
              qName = GetGeneratedQName(name);
            }
            try {
              AuthnDefs.Put(qName,AuthnDef.NewInstance(qName,authnDefEl,AgAuthnMod.GetEncryptor()));
            } catch (Exception e) {
              // The report points at the node carried by an AuthnConfigException when it has one,
              // otherwise at the whole definition element.
              XmlNode badNode = null;
              if (e is AuthnConfigException) {
                badNode = ((AuthnConfigException)e).GetBadNode();
              }
              if (badNode == null) {
                badNode = authnDefNode;
              }
              String mesg = Errors.GetText("bad-authn-def", badNode.Name);
              ((Digester)newConf).ReportError(AgentConfig_Constants.ERROR, badNode, (Exception)null, mesg, null);
            }
          }
        }
      }
    }

    // nothing to do in this step
    public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step) {
      Logger.Log(Level.FINE,Errors.GetText("configuring-authn-module","configProcessStep"));
    }

    public virtual void EndConfigSteps(AgentConfig newConf) {
      String mesg = Errors.GetText("configuring-authn-module","endConfigSteps");
      Logger.Log(Level.FINE,mesg);
    }

    public virtual void ConfigurationComplete(AgentConfig newConf) {
      String mesg = Errors.GetText("configuring-authn-module","configurationComplete");
      Logger.Log(Level.FINE,mesg);
      // This is the step that publishes the map built in this run; before it,
      // GetCurrentConfigurator still returns the earlier configurator.
      AgAuthnMod.SetCurrentConfigurator(this);
    }

    public virtual void ConfigurationAbort(AgentConfig newConf) {
      Logger.Log(Level.FINE,Errors.GetText("configuring-authn-module","configurationAbort"));
    }

    public virtual AgentAuthnModule GetAgentAuthnModule () {
      return AgAuthnMod;
    }

    public virtual String GetName() {
      return AgAuthnMod.GetName();
    }
    public virtual String GetVersion() {
      return AgAuthnMod.GetVersion();
    }

    // IMPLEMENT the Config portion of the AgentAuthnConfig interface

    /**
       retrieve an authentication definition
     */
    public virtual AuthenticationDefinition GetAuthnDef(QName adName) {
      // Lookup is by the exact qualified name built when the definition was read, whether from its
      // name attribute or a generated name.
      return (AuthenticationDefinition) AuthnDefs.Get(adName);
    }

    /**
       One element in the Package.NS namespace may use an authn def.
       This method will read that element and return an AuthnReference
       for use by the implementer of the interface.
    */
    public virtual AuthenticationReference ReadAuthnReference(AgentConfig conf, XmlElement elem) {
      AuthenticationReference ar = null;
      String mesg = null;

      // Without a useAuthentication child in the package namespace, the element uses no
      // authentication and null is returned.
      XmlElement authEl = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(elem,Package.NS,USE_AUTHN_TAG);

      if (authEl == null) {
        // not using authentication
        return null;
      }

      QName nameRef = null;

      // Precedence is the ref attribute, then a refExpr child, then an inline authenticationDef
      // child.
      String name = BrileRix.Xmlaccess.Xml.DOM.GetAttr(authEl,(string)null,REF_ATTR);
      if (name != null) {
        nameRef = conf.BuildReferenceQName(name,authEl);
      }
      else {
        XmlElement refExpr = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(authEl,Package.NS,REF_EXPR_TAG);
        if (refExpr != null) {
          XPathExpression xpath = null;
          // If the xpath child is missing or does not parse, ar stays null and nameRef stays null,
          // so the method returns null.
          XmlNode xpathNode = ((Digester)conf).GetRequiredChild(refExpr,
                                                    Package.NS, "xpath", "XPath expression");
          if (xpathNode != null) {
            xpath = conf.ParseXPathExpression((XmlElement)xpathNode);
            if (xpath != null) {
              ar = new DynamicAuthenticationReference(this, xpath);
            }
          }
        }
        else {
          // With neither a ref nor a refExpr, an inline definition must be present; otherwise the
          // error is reported against the outer element and null is returned.
          XmlElement authnDef = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(authEl,Package.NS,AUTHN_DEF_TAG);
          if (authnDef == null) {
            mesg = Errors.GetText("use-authn-has-no-ref-or-def", elem.LocalName);
            Logger.Log(Level.CONFIG, mesg);
            ((Digester)conf).ReportError(AgentConfig_Constants.ERROR, elem, (Exception)null,mesg, null);
            return null;
          }

          name = BrileRix.Xmlaccess.Xml.DOM.GetAttr(authnDef,(string)null,NAME_ATTR);
          if (name != null) {
            nameRef = conf.BuildReferenceQName(name,authnDef);
          }
          else {
            name = BrileRix.Xmlaccess.Xml.DOM.GetAttr(authnDef, (string) null, GEN_NAME_ATTR);
            if (name == null) {
              // This writes the same generatedName attribute that ConfigReadStep reads, so the
              // reference and the stored definition agree on the name.
              name = AddGeneratedNameToElement(authnDef);
            }
            nameRef = GetGeneratedQName(name);
          }
        }
      }

      // Only the name-based branches set nameRef; the refExpr branch has already set ar directly.
      if (nameRef != null) {
        ar = new StaticAuthenticationReference(this,nameRef,elem);
      }  
      return ar;
    }

    private static String AddGeneratedNameToElement(XmlElement elem)  {
      // The attribute is set on the element itself, so a later read of the same element finds it
      // and reuses the name.
      String name = GenUniqueAuthnDefName();
      BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(elem,GEN_NAME_ATTR,name);
      return name;
    }

    private static QName GetGeneratedQName (String genName) {
      return new QName((string)null,genName);
    }

    private static String GenUniqueAuthnDefName () {
      long n;
      // Only the read and increment are locked; the string is built outside the lock from the
      // value taken.
      lock(NameMutex) {
        n = NameCounter++; }
      return ReferToUniqueAuthnDefName(n);
    }

    /// <summary>
    /// For example, 5 gives "com-brilerix-generated-authn-def-5".
    /// </summary>
    public static String ReferToUniqueAuthnDefName (long val) {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(sb, UNIQUE_NAME_PREFIX), val);
      return sb.ToString();
    }
  }
}
