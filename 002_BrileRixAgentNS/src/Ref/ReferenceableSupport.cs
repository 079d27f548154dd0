using System;
using System.Text;
using BrileRix.Util;

using BrileRix.Framework.Text;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;

using System.Xml;

namespace BrileRix.AgentNS.Ref
{
 /**
  * A utility class for referenceable objects.
  *
  * <p>Eventually this should be refactored to allow for robust reference.
  * Currently it does not.</p>
  *
  * @version $Date: 2003-11-06 12:09:04 -0800 (Thu, 06 Nov 2003) $, $Revision: 47187 $
  */
 public class ReferenceableSupport : Referenceable
 {
  /*=============================================================*
   * Constants                                                   *
   *=============================================================*/
  /**
   * Prefix for dynamically generated names.
   *
   * <p>We don't use the <code>class:0x...</code> naming convention
   * because we thought we might want to do something smarter
   * here in the future. This might have been premature, but it would
   * have been harder to refactor this to handle dynamic names
   * than to make a method/field here. The prefix also looks cooler
   * than Java's representation of objects with no name.</p>
  */
  private const String UNIQUE_NAME_PREFIX = "brilerix-ref";

  /*=============================================================*
   * Private static variables                                    *
   *=============================================================*/

  // This will not be a QName since wsdl has a specific part (name, peroid)
  // which cannot contain an ampersand.
  internal const String INT_NS = "internalNS";
  /// <summary>
  /// These attributes are written onto the config element so that Reference(XmlElement) can find
  /// the entry again by its name.
  /// </summary>
  internal const String INT_NAME = "internalName";

  /// <summary>
  /// The counter is static and shared by all instances, and the lock keeps generated names unique
  /// across threads.
  /// </summary>
  private static Object NameMutex = new Object();
  private static long NameCounter = 0;

  /*=============================================================*
   * Private Instance variables                                  *
   *=============================================================*/
  private ReferenceTable Table;
  private Referenceable RefItem;
  private QName RefName;
  private QName Qname;
  private Referenceable RealItem;
  private bool M_hasGeneratedName;

  /*=============================================================*
   * Public instance methods                                     *
   *=============================================================*/
  /* see class docs */
  public ReferenceableSupport( AgentConfig config,
                               String name,
                               Referenceable realItem)
   {
    // With a direct item, RefItem is set now, so CompileRef returns it without a table lookup.
    Qname = config.BuildDefinitionQName(name);

    Table = null;
    RealItem = realItem;
    RefItem = realItem;
   }

  /* see class docs */
  public ReferenceableSupport( AgentConfig config,
                               QName name,
                               Referenceable realItem)
   {
    Qname = name;
    Table = null;
    RealItem = realItem;
    RefItem = realItem;
   }

  /* see class docs */
  public ReferenceableSupport( AgentConfig config,
                               XmlNode node,
                               ReferenceTable table,
                               Referenceable realItem)
   {
    // RefItem stays null here, so CompileRef does the lookup later and needs this table whenever a
    // ref attribute was given.
    Table = table;
    RealItem = realItem;
    Configure(config, node);
   }

  /* see class docs */
  public virtual String GetPrintableName()
   {
    return Qname.ToString();
   }

  /* see class docs */
  public virtual QName GetQName()
   {
    return Qname;
   }

  /* see class docs */
  public virtual bool IsReference()
   {
    return RefName != null;
   }

  /* see class docs */
  public virtual bool HasGeneratedName()
   {
    return M_hasGeneratedName;
   }

  /* see class docs */
  public virtual Referenceable CompileRef()
   {
    // The result is cached, so the table is read at most once per instance.
    if (RefItem == null) {
     Referenceable item;
     // if we're not a reference, we just return our own item.
     // if we are a reference, and we have already referenced
     // from the table, return the "real" item.
     item = RealItem;
     if (RefName != null)
      {
       // A missing name throws ReferenceException from the table rather than returning null.
       item = Table.Reference(RefName);
       // A chain of references is refused, so any item returned is always a real definition.
       if (item.IsReference())
        {
         throw (new ReferenceException("Multi-level references " +
                                           "are not allowed."));
        }
      }

     // unless one of the above conditions was fulfilled
     // we should resolve it to the real thing
     RefItem = item;
    }
    return RefItem;
   }

  /* see class docs */
  public virtual Referenceable ResolveRef()
   {
    // This returns null until CompileRef has run on a table-built instance.
    return RefItem;
   }

  /*=============================================================*
   * Private Instance Methods                                    *
   *=============================================================*/

  private void Configure(AgentConfig config, XmlNode node)
  {
    XmlElement xmlNode = (XmlElement)node;
    // handle name

    // can't just set intName directly because intName might have been
    // passed to the method with a namespace definition already.  I.e. the name
    // might have been created by using a qname such as: acme_farm:myAction
    // which has a namespace of urn:acmewebserver.com/farm

    XmlNode nameNode = xmlNode.GetAttributeNode("name");
    if (nameNode != null)
     {
      Qname = config.BuildDefinitionQName(nameNode.Value);
     }
    else
     {
      // A null namespace means no internal namespace attribute is written below.
      Qname = new QName(null, GetUniqueName());
      M_hasGeneratedName = true;
     }

    // Once you parse the QName out of the new document you have to re-add
    // it to the document because it could have changed with a remap

    //Ex: ap:internalNS="urn:contact2" ap:internalName="method1"
    if (Qname.GetNamespace() != null)
     {
      // The attributes record the name after any namespace remapping, not as it was written in the
      // document.
      BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(xmlNode, INT_NS, Qname.GetNamespace());
     }

    BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(xmlNode, INT_NAME, Qname.GetLocalname());

    // handle reference
    nameNode = xmlNode.GetAttributeNode("ref");
    RefName = null;

    if (nameNode != null)
     {
      RefName = config.BuildReferenceQName(nameNode.Value, xmlNode);
     }
   }


  private static String GetUniqueName()
   {
    long l;
    lock( NameMutex )
     {
      // The value is read and incremented inside the lock; the formatting happens outside it.
      l = NameCounter++;
     }
    return ReferToUniqueName( l );
   }

  /**
   * Returns a printable string that identifies a non-String
   * long value as one that is assumed to be derived from a unique name.
   *
   * @param val the value from which a unique name would be derived.
   * @return a printable string.
   */
  public static String ReferToUniqueName( long val )
   {
    String sval;
    StringBuilder sb = new StringBuilder();
    sb.Append( ReferenceableSupport.UNIQUE_NAME_PREFIX );
    sb.Append( "-" );
    // make sure we have a fixed width for unambiguity
    JDecimalFormat numberFormat = new JDecimalFormat( "000" );
    // The pattern pads to at least three digits, so 7 becomes "brilerix-ref-007", while 1234 stays
    // "brilerix-ref-1234".
    sval = numberFormat.Format( val );
    sb.Append( sval );
    return sb.ToString();
   }

  /**
   * Restart this class's name counter from 0.
   *
   * <p>Currently, this is only useful for testing situations.</p>
   */
  public static void Reset()
   {
    // This runs without the lock, so it must not be called while names are being generated.
    NameCounter = 0;
   }
 }
}
