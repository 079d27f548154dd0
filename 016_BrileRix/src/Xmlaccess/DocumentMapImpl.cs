using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using DateTime = System.DateTime;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Xmlaccess {
  // {package-scope}
  /// <summary>
  /// Implementation of the DocumentMap interface.
  // {description}
  /// A DocumentMap is a map from a symbol to an XSchema document
  /// with evaluatable and transformable properties.  It can
  /// contain a number of XSchema documence which can then be
  /// located and used by XPath/XSLT expressions using the
  /// exported symbols that are associated with them.
  /// </summary>

  internal
    class DocumentMapImpl : XMLContextImpl, DocumentMap, XMLContext, DotnetDocumentFinder,
    DocumentFinder {

    // {attribute}
    private IJMap map;
    /// <summary>
    /// Index by local name for entries added with a null namespace only; it must be kept in step
    /// with map on every Add and Remove.
    /// </summary>
    private IJMap stringMap;
    private XmlDocument myDoc;
    private Object owner;
    /// <summary>
    /// Set at the start of each evaluation or transform and read through StartTime, for example by
    /// the current date and time function. Since it is a shared field, overlapping calls overwrite
    /// it.
    /// </summary>
    private DateTime startTime;
    /// <summary>
    /// Taken from the last expression or transformer run; GetNamespaceForPrefix returns null until
    /// one has set it.
    /// </summary>
    private PrefixResolver theResolver;
    private XmlNode topNode;
    private IdMap idMap = new IdMap();

    // {constructor}

    internal
      DocumentMapImpl(
    )  : this(null) {
    }

    // {constructor}
    internal
      DocumentMapImpl(
      Object owner
      )   {
    this.owner=owner;
    this.map=new JHashMap();
    this.stringMap=new JHashMap();
    // Empty document used as the context for XPath evaluation; the registered documents are
    // reached through this finder.
    this.myDoc=DocumentInstanceImpl.NewXmlDocument();
    }



    // {operation}

///<summary>
    /// Adds a XSchema document to this map.
    /// Adds a XSchema document to this map.
///</summary>

    public
      DocumentInstance Add(
      string  name,
      DocumentInstance  doc)
      {
      // A plain string is registered under a QName with a null namespace, so it also goes into
      // stringMap.
      return Add(new QName(null,name),doc);
    }

///<summary>
    /// Adds a XSchema document to this map.
    /// Adds a XSchema document to this map.
///</summary>

    public
      DocumentInstance Add(
      QName  name,
      DocumentInstance  doc
      )   {
      // Only entries with no namespace can be looked up by plain string. Adding the same name
      // again replaces the earlier document in both maps.
      if (name.GetNamespace()==null)
        stringMap.Put(name.GetLocalname(),doc);
    // Returns the document previously held under this name, or null.
    return (DocumentInstance) map.Put(name,doc);
  }


///<summary>
    /// Removes the document associated with name.
    /// Removes the document associated with name.
///</summary>

    public
      DocumentInstance Remove(
      string  name)
      {
      return Remove(new QName(null,name));
    }

///<summary>
    /// Removes the document associated with name.
    /// Removes the document associated with name.
///</summary>

    public
      DocumentInstance Remove(
      QName  name
      )  {
      if (name.GetNamespace()==null)
        stringMap.Remove(name.GetLocalname());
    // Returns the removed document, or null if the name was not registered.
    return (DocumentInstance) map.Remove(name);
  }

///<summary>
    /// Removes the cached IDs of the DocumentInstance, so that the id() function
    /// will work on the updated document.
    /// Removes the cached IDs of the DocumentInstance, so that the id() function
    /// will work on the updated document.
///</summary>

    public
      void Invalidate(
      string  name
      )   {
      Invalidate(new QName(null,name));
    }

///<summary>
    /// Removes the cached IDs of the DocumentInstance, so that the id() function
    /// will work on the updated document.
    /// Marks the document associated with name, so that the id() function will work
    /// on the updated document.
///</summary>
    public
      void Invalidate
      (
      QName  name
      )   {
    // Unknown names are ignored. The id cache is cleared before the document's own invalidation so
    // that later id() lookups rebuild from the current DOM.
    DocumentInstance doc=Get(name);
    if (doc!=null) {
      this.idMap.Invalidate(doc.GetDOM());
      doc.Invalidate();
    }
  }
    
    public  XmlNode LookupID(XmlDocument document, string href) {
      return idMap.LookupID(document, href);
    }

    public XmlDocument GetDocument(String uri, String local) {
      // A null uri means a name with no namespace, looked up through stringMap.
      if (uri==null)
        return GetDocument(local);
      else
        return GetDocument(new QName(uri, local));
    }
    

///<summary>
    /// Returns a document associated with name.
    /// Returns a document associated with name.
///</summary>

    public
      XmlDocument GetDocument(
      string  name
      )   {
        DocumentInstance di = this.Get(name);
        return di == null ? null : di.GetDOM();
    }

///<summary>
    /// Returns a document associated with name.
    /// Returns a document associated with name.
///</summary>

    public
      XmlDocument GetDocument(
      QName  name
      )   {
        DocumentInstance di = this.Get(name);
        return di == null ? null : di.GetDOM();
    }

///<summary>
    /// Returns the object that owns this map.
    /// Returns the object that owns this map.
///</summary>

    public
      Object GetOwner(
      )   {
    return this.owner;
  }


    public string GetNamespaceForPrefix(String prefix) {
      if (this.theResolver == null)
        return null;
      else
        return this.theResolver.GetNamespaceForPrefix(prefix);
    }

///<summary>
    /// Returns the DocumentInstance associated with name.
    /// Returns the DocumentInstance associated with name.
///</summary>

    public
      DocumentInstance Get(
      string  name
      )   {
    // Finds only documents added with no namespace; a document added with a namespace is not found
    // by its local name alone.
    return (DocumentInstance) stringMap.Get(name);
  }


///<summary>
    /// Returns the DocumentInstance associated with name.
    /// Returns the DocumentInstance associated with name.
///</summary>

    public
      DocumentInstance Get(
      QName  name
      )   {
    return (DocumentInstance) map.Get(name);
  }


///<summary>
    /// Returns a set of all the keys in the map.
    /// Returns a set of all the keys in the map.
///</summary>

    public
      IJSet GetNames(
      )   {
    // Holds QName keys, including those for entries that have no namespace.
    return map.KeySet();
  }



///<summary>
    /// Evaluates the XPath expression using the external variables
    /// and resolvers.
    /// Evaluates the XPath expression using the external variables
    /// and resolvers.
///</summary>
    public
      XPathObject Evaluate(
          XPathExpression  expr,
          IJMap  pars,
          NamespaceResolver  res
          )   {

      // The cast means the expression must come from this library's implementation; any other type
      // throws InvalidCastException.
      XPathExpressionImpl exprImpl=(XPathExpressionImpl)expr.GetExpressionImplementation();

      // Capture the time before execution so every current date and time call within one
      // evaluation gives the same value.
      this.startTime=System.DateTime.Now;
      this.theResolver=exprImpl.GetResolver(res);
      // The expression runs against the empty myDoc; documents are resolved through this object as
      // the finder.
      return exprImpl.Execute(myDoc,pars,res,this);
    }

///<summary>
    /// Evaluates the XPath expression using the external variables
    /// and resolvers.
    /// Evaluates the XPath expression using the external variables
    /// and resolvers.
///</summary>
    public
      XPathObject Evaluate(
          XPathExpression  expr,
          NamespaceResolver  res
          )   {

      return this.Evaluate(expr,null,res);
    }

///<summary>
    /// Evaluates the XPath expression using the external variables
    /// and resolvers.
    /// Evaluates the XPath expression using the external variables
    /// and resolvers.
///</summary>
    public
      XPathObject Evaluate(
          XPathExpression  expr
          )   {

      return this.Evaluate(expr,null,null);
    }

    public
      XmlElement Evaluate(
      XPathDestination dest
      )   {
      // Destination must come from this library's implementation, or the cast fails.
      return ((XPathDestinationImpl)dest.GetDestinationImplementation()).Evaluate((DocumentMap)this);
    }


    public DocumentFinder GetDocumentFinder(){
    return this;
  }

///<summary>
    /// Runs the document as the stylesheet on the node with the external variables.
    /// Runs the document as the stylesheet on the node with the external variables.
///</summary>
    public
      override XmlNode
      Transform(
          XSLTTransformer transform,
          XmlNode  node,
          IJMap  vars
          )   {
    // The transformer must derive from AbstractXSLTTransformer to reach DoTransform.
    AbstractXSLTTransformer xformer = (AbstractXSLTTransformer)transform;

    this.startTime=System.DateTime.Now;
    // A transformer that is not a PrefixResolver sets the resolver to null, so prefix lookups then
    // return null.
    this.theResolver=xformer as PrefixResolver;
    
    return xformer.DoTransform(node,this,vars);
  }

///<summary>
    /// Runs the document as the stylesheet on the node with the external variables.
    /// Runs the document as the stylesheet on the node with the external variables.
///</summary>

    public
      override DocumentInstance
      TransformToDocument(
          XSLTTransformer transform,
          XmlNode  node,
          IJMap  vars
          )   {
    // The same setup as Transform: cast the transformer, stamp the start time, then set the
    // resolver.
    AbstractXSLTTransformer xformer = (AbstractXSLTTransformer)transform;

    this.startTime=System.DateTime.Now;
    this.theResolver=xformer as PrefixResolver;
    
    return xformer.DoTransformToDocument(node,
              this,
              vars
              );
  }

///<summary>
    /// Runs the document as the stylesheet on the node with the external variables.
    /// Runs the document as the stylesheet on the node with the external variables.
///</summary>

    public
      override JInputStream
      TransformToStream(
          XSLTTransformer transform,
          XmlNode  node,
          IJMap  vars
          )   {
    // The same setup as Transform: cast the transformer, stamp the start time, then set the
    // resolver.
    AbstractXSLTTransformer xformer = (AbstractXSLTTransformer)transform;

    this.startTime = System.DateTime.Now;
    this.theResolver=xformer as PrefixResolver;
    
    return xformer.DoTransformToStream(node,
               this,
               vars
               );
  }

///<summary>
    /// Runs the document as the stylesheet on the node with the external variables.
    /// Runs the document as the stylesheet on the node with the external variables.
///</summary>

    public
      override
      byte[]
      TransformToBytes(
          XSLTTransformer transform,
          XmlNode  node,
          IJMap  vars
          )   {
    // The same setup as Transform: cast the transformer, stamp the start time, then set the
    // resolver.
    AbstractXSLTTransformer xformer = (AbstractXSLTTransformer)transform;

    this.startTime=System.DateTime.Now;
    this.theResolver=xformer as PrefixResolver;
    
    return xformer.DoTransformToBytes( node,
               this,
               vars
               );
  }


    public DateTime StartTime {
      get {
        return this.startTime;
      }
    }

    public XmlNode GetTopNode(
      )   {
        // The lock ensures concurrent first calls create only one document.
        lock (this){
        if(this.topNode==null)
          this.topNode=new XmlDocument();
      }
      return this.topNode;
    }


    public IJSet EntrySet() {
      return map.EntrySet();
    }
   }
}
