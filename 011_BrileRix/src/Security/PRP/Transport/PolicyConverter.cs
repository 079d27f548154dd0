using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using BrileRix.DataStore;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Security.PRP.Util;
namespace BrileRix.Security.PRP.Transport
{
	using Common = BrileRix.Security.PRP.Util.Common;
  /// <summary>
  /// Base for converters between stored policies and their XML form. Subclasses supply the type,
  /// the format version, the root tag name and both Convert directions. A static registry maps each
  /// policy type to a converter class.
  /// </summary>
  public abstract class PolicyConverter
  {
    private const System.String PACKAGE_NAME = "com.brilerix.security.prp.transport";
    private static readonly System.String CLASS_NAME = PACKAGE_NAME + ".PolicyConverter";
    /// <summary>
    /// Every tag constant below carries the "ap:" prefix. ExportPolicy binds this prefix to the amf
    /// namespace URI, and ImportPolicy passes the same URI to its lookups, so the two must stay in
    /// step.
    /// </summary>
    internal static System.String AP_PFX = "ap" + ":";
    internal static readonly System.String POLICYSTORE = AP_PFX + "policyStoreExport";
    internal static readonly System.String POLICIES = AP_PFX + "policies";
    internal static readonly System.String TYPE_VERSION = AP_PFX + "typeVersion";
    internal static readonly System.String POLICY_TYPE = AP_PFX + "policyType";
    internal static readonly System.String POLICY_DATA = AP_PFX + "policyData";
    internal static readonly System.String POLICY_VERSION = AP_PFX + "policyVersion";
    internal static readonly System.String VERSION = AP_PFX + "version";

    private static Logger Logger = Logger.GetLogger(CLASS_NAME);

    private System.String CurrentNamespace;

    /// <summary> Exports the policy as an XML document into an arbitrary controller
    /// content model based XML document.
    /// 
    /// </summary>
    /// <param name="policy">the policy to convert.
    /// </param>
    /// <returns> a Convert instance containing the XML representation
    /// of the policy
    /// </returns>
    public abstract Convert Convert(Policy policy);

    /// <summary> Imports a policy from an arbitrary representation into a XML with a
    /// controller model.
    /// 
    /// </summary>
    /// <param name="convert">the Convert instance containing the XML representation
    /// of the policy
    /// </param>
    /// <returns> the Policy resulting from the conversion
    /// </returns>
    public abstract Policy Convert(Convert convert);

    /// <summary> Returns the defined type of policy is going to convert.
    /// 
    /// </summary>
    /// <returns> the policy type
    /// </returns>
    public abstract System.String getType();

    /// <summary> Returns the formatting version this particular converter supports
    /// 
    /// </summary>
    /// <returns> the version this converter supports
    /// </returns>
    public abstract System.String GetVersion();

    /// <summary>
    /// Name of the per-policy elements under ap:policies. ImportPolicy hands only children with
    /// this name to Convert(Convert).
    /// </summary>
    public abstract System.String GetRootName();

    /// <summary> Gets the converter defined to imports and/or exports policy given a
    /// particular type.
    /// 
    /// </summary>
    /// <param name="type">the type of converter being requested
    /// </param>
    /// <returns> a new instance of the converter registered for the given type,
    /// or null if none is registered or it cannot be instantiated
    /// </returns>
    
    public static PolicyConverter GetConverter(System.String type)
    {
      // Locks the same type object as RegisterConverter, so a lookup never runs during a Put.
      lock (typeof (PolicyConverter))
        {
          // An unregistered type gives null here, and the method then returns null.
          System.Type converter = (System.Type) Converters.Get(type);
          if (converter != null)
            {
              try
                {
                  // A new instance is made on each call, so callers never share the per-instance
                  // CurrentNamespace.
                  return (PolicyConverter) JClassLoader.NewInstance(converter);
                }
              catch (System.Exception e)
                {
                  // The exception is not rethrown and the caller gets null. The stack trace is
                  // printed only when FINE logging is on.
                  Logger.Warning("Failed to instanciate the converter class " + Support.ToString(converter));
                  if (Logger.IsLoggable(Level.FINE))
                    {
                      ThrowableSupport.printStackTraceToConsole(e);
                    }
                }
            }
          return null;
        }
    }
    
    /// <summary> Gets the converter in charge of importing and/or exporting policy.
    /// 
    /// </summary>
    /// <returns> the system default converter
    /// </returns>
    
    public static PolicyConverter GetDefaultConverter()
    {
      lock (typeof (PolicyConverter))
        {
          // Nested lock on the same type object. Monitor locks are re-entrant for the owning
          // thread, so this does not deadlock.
          return GetConverter("brilerix");
        }
    }
    
    /// <summary> Registers a converter for a given policy type supported by the
    /// client.
    /// 
    /// </summary>
    /// <param name="type">the type of policy this converter is going to import and/or
    /// export. This policy type should required to be unique, otherwise the
    /// last registered converter for the same version supersedes.
    /// </param>
    /// <param name="converter">the converter instance
    /// </param>
    
    public static void RegisterConverter(System.String type, System.Type converter)
    {
      lock (typeof (PolicyConverter))
        {
          // Put replaces any class already registered for this type, so the last registration
          // wins.
          Converters.Put(type, converter);
        }
    }
    
    /// <summary> Imports policies from an input stream into the specified policies list</summary>
    /// <param name="in">the stream contains policies data
    /// </param>
    /// <param name="policies">the list used to collect all incoming policies
    /// </param>
    /// <throws>  java.lang.Exception if input stream is invalid.
    /// </throws>
    public static void ImportPolicy(JInputStream @in, IJList policies)
    {
          DocumentInstance xml = DocumentInstanceFactory.Create(@in, false);
          XmlNode element = xml.GetDOM().DocumentElement; 

          // Each ap:policies element is one group: one type and version, followed by any number of
          // policy elements.
          XmlNode[] nodeList = Common.GetChildren(element, POLICIES, "http://namespace.brilerix.com/amf");
          for(int i=0; i<nodeList.Length; i++)
          {
            System.String ptype = Common.GetPathValue(nodeList[i], POLICY_TYPE, "http://namespace.brilerix.com/amf");
            System.String version = Common.GetPathValue(nodeList[i], VERSION, "http://namespace.brilerix.com/amf");
            // The converter is chosen per group, so one document can hold groups of different
            // types.
            PolicyConverter converter = GetConverter(ptype);
            // One Convert is reused for the whole group. SetNode swaps the node before each call,
            // so a converter must not keep the Convert after it returns.
            Convert convert = new Convert(ptype, version);
            XmlNode[] chldList = Common.GetChildren(nodeList[i], converter.GetRootName(), "http://namespace.brilerix.com/amf");
            for(int j=0; j<chldList.Length; j++)
            {
                convert.SetNode(chldList[j]);
                // Policies are appended in document order, group by group.
                policies.Add(converter.Convert(convert));
            }

          }

    }
    
    /// <summary> Exports policies into an output stream
    /// </summary>
    /// <param name="out">The ouput stream for accepted exported policies
    /// </param>
    /// <param name="policies">A list of policies being exported
    /// </param>
    /// <throws>  java.lang.Exception if any exception occurs. </throws>
    public virtual void ExportPolicy(JOutputStream @out, IJList policies)
    {
      // CurrentNamespace is set during an export and cleared at the end. Locking on this keeps two
      // exports on one instance from overlapping.
      lock (this)
            {
                 XMLCreator creator = new XMLCreator();
                 
                 XMLCreator.XMLElm elm = new XMLCreator.XMLElm(POLICYSTORE);
                 XMLCreator.XMLNamespace x = new XMLCreator.XMLNamespace("ap", "http://namespace.brilerix.com/amf");
                 elm.AddAttr(x);
                 // The returned scope level lets the final EndElement close every element opened
                 // since the root, including ap:policies, which is never closed on its own.
                 int myScopeLevel = creator.BeginElement(elm); 
                 // Set before any Convert call, so subclass Convert code can read the namespace
                 // through GetCurrentNamespace.
                 SetCurrentNamespace("http://namespace.brilerix.com/amf");
            creator.WriteRaw("\n<!-- list of policies -->");
            creator.BeginElement(POLICIES);
            creator.WriteRaw("\n<!-- type and version of converter -->");
            // Type and version are written inside ap:policies, ahead of the policies. ImportPolicy
            // reads them back as direct paths from that element.
            creator.BeginElement(POLICY_TYPE);
            creator.WriteText(this.getType());
            creator.EndElement();
            creator.BeginElement(VERSION);
            creator.WriteText(this.GetVersion());
            creator.EndElement();
            for (int i = 0; i < policies.Size(); i++)
                {
                    creator.WriteRaw("\n<!-- policy -->\n");
                    Convert aConverter = this.Convert((Policy)policies.Get(i));
                    // Converter output is inserted raw, not escaped. It must be well-formed XML,
                    // and its elements must be named by GetRootName for import to find them.
                    creator.WriteRaw(aConverter.GetAsString()); 
                }
            creator.EndElement(myScopeLevel);
            // Cleared before the write, so GetCurrentNamespace returns null outside an export.
            this.SetCurrentNamespace(null); 
             // The whole document is built in memory and written in a single call.
             @out.Write(StringSupport.GetBytes(creator.ToString()));
            
        }
    }
    
    protected internal virtual void SetCurrentNamespace(System.String @namespace)
    {
      CurrentNamespace = @namespace;
    }

    protected internal virtual System.String GetCurrentNamespace()
    {
      return CurrentNamespace;
    }

    /// <summary>
    /// Registers the "brilerix" converter when the type is first used, so GetDefaultConverter works
    /// with no setup. Converters is declared below but its initializer runs before this body.
    /// </summary>
    static PolicyConverter()
    {
      RegisterConverter("brilerix", typeof (StandardConverter));
    
    }
    private static JHashMap Converters = new JHashMap();
    }
}
