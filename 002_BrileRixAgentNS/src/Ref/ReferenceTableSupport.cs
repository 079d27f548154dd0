using System;
using BrileRix.Util;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;
using System.Xml;

namespace BrileRix.AgentNS.Ref
{
 /**
  * A basic implementation of a reference table.
  *
  * <p>This implementation handles the mechanics of holding
  * onto a set of referenceable objects and keeping track of
  * what their name is. You can also use it to compile references
  * by telling it to attempt to add in all the contained objects.</p>
  *
  * @version $Date: 2003-11-03 13:23:36 -0800 (Mon, 03 Nov 2003) $, $Revision: 47010 $
  */
 public class ReferenceTableSupport : ReferenceTable
 {
  /*=============================================================*
   * Private instance variables                                  *
   *=============================================================*/
  private JHashMap Map;

  /*=============================================================*
   * Public instance methods                                     *
   *=============================================================*/
  /* see class docs */
  public ReferenceTableSupport()
   {
    Map = new JHashMap();
   }

  /* see class docs */
  public virtual Referenceable Reference(QName name)
   {
    Referenceable referenced;
    // The key must already have been added; a missing name is treated as a configuration error
    // rather than returning null.
    if (! Map.ContainsKey(name))
     {
      throw new ReferenceException("Dangling reference to "
                                   + Support.ToString(name));
     }
    referenced = (Referenceable)Map.Get(name);

    return referenced;
   }

  /* see class docs */
  public virtual Referenceable Reference(XmlElement root)
   {
    String ns = null;
    String name;
    QName qname;
    if (root.GetAttributeNode(ReferenceableSupport.INT_NS) != null)
     {
      ns = root.GetAttribute(ReferenceableSupport.INT_NS);
     }
    // An element without this attribute gives an empty local name, which matches only an entry
    // stored under that same name.
    name = root.GetAttribute(ReferenceableSupport.INT_NAME);
    qname = new QName(ns, name);

    if (! Map.ContainsKey(qname))
     {
      throw new ReferenceException("Dangling reference to "
                                   + Support.ToString(qname));
     }
    Referenceable referenced = (Referenceable)Map.Get(qname);

    return referenced;
   }

  /* see class docs */
  public virtual void Add(QName name, Referenceable item)
   {
    // Adding a name that already exists replaces the earlier item without warning.
    Map.Put(name, item);
   }

  /* see class docs */
  public virtual void CompileRefs()
   {
    IJIterator it = Map.EntrySet().Iterator();
    while (it.HasNext())
     {
      Referenceable item = (Referenceable)((IJMap_Entry)(it.Next())).GetValue();
      // The first failing reference throws and stops the loop, leaving later items uncompiled.
      item.CompileRef();
     }
   }

  /* see class docs */
  public virtual void CompileRefs(AgentConfig conf, String refName)
   {
    IJIterator it = Map.EntrySet().Iterator();
    while (it.HasNext())
     {
      Referenceable item = (Referenceable)((IJMap_Entry)(it.Next())).GetValue();
      try
       {
        // In this overload each failure is reported and the loop goes on, so all bad references
        // are listed in a single pass.
        item.CompileRef();
       }
      catch (ReferenceException ex)
       {
        conf.ReportError(AgentConfig_Constants.ERROR,
                                          null,
                                          null,
                                          "Couldn''t add {0} {1} : {2}",
                                          refName,
                                          item.GetPrintableName(),
                                          ex);
       }
     }
   }
 }
}
