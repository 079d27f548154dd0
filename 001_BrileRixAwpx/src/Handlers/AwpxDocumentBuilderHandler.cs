using System.Text;

using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;

using BrileRix.XmlSchema;
using BrileRix.XmlSchema.Dom;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Awpx.Handlers
{
  public class AwpxDocumentBuilderHandler : AwpxBaseDocumentBuilderHandler
  {
    public const string SOAP_ENV_TYPE = "soapEnvType";
    public const string SOAP_BODY_TYPES_ARRAY = "soapBodyTypes";
    public const string SOAP_BODY = "soapBody";

    private string _xmlString;          //string containing the Soap document XML
    private string _opName;             //operation name passed in
    private string _targetNs;            //document namespace
    private IJList _typeNames;          //soap:Body type names, QNames
    private IJMap _types;               //document type name -> XSType
    private XSElementNode _documentEl;   //the element at the top of the instance
    private string _computedInstanceDefinitions;      //computed javascript instance declarations

    public AwpxDocumentBuilderHandler()
    {
      _xmlString = "";
      _opName = null;
      _targetNs = null;
      _typeNames = new JLinkedList();
      _types = new JHashMap();
      _documentEl = null;
      _computedInstanceDefinitions = null;
    }

    public override void Init()
    {
      base.Init();

      //We want a test action name when used in the WTAF test editor.
      //When used elsewhere it'll get set when set of element declaration is set.
      if (GetParent() is AwpxTestContainerHandler)
      {
        SetOperationName("TestSoapAction");
        SetTargetNamespace("http://www.test.here.there/TestSoapAction");
      }
    }

    public virtual void SetSoapDocumentElement(XSElementNode value) { _documentEl = value; }
    public virtual XSElementNode GetSoapDocumentElement() { return _documentEl; }

    public virtual void SetSoapDocumentElementDeclaration(XSElementDeclaration ed)
    {
      //establish the operation name and target namespace
      QName elName = ed.GetName();
      SetOperationName(elName.GetLocalname());
      SetTargetNamespace(elName.GetNamespace());

      //add all the child element declarations for the complex type
      XSType type = ed.GetElementType();
      if (type is XSComplexType)
      {
        XSComplexType ct = (XSComplexType)type;
        // Only complex content is walked; simple-content or simple types add no body types.
        if (ct.IsComplexContent())
        {
          AddDocumentTypeChild(ct.GetParticle());
        }
      }
    }

    /// <summary>
    /// Recurses through nested groups depth-first, so element declarations are recorded in document
    /// order.
    /// </summary>
    private void AddDocumentTypeChild(XSParticle p)
    {
      if (p is XSElementDeclaration)
      {
        XSElementDeclaration ed = (XSElementDeclaration)p;
        AddDocumentType(ed.GetName(), ed.GetElementType());
      }
      else if (p is XSGroup)
      {
        XSGroup g = (XSGroup)p;
        for (IJIterator it = g.GetItems().Iterator(); it.HasNext(); )
        {
          AddDocumentTypeChild((XSParticle)it.Next());
        }
      }
    }

    public virtual void AddDocumentType(QName name, XSType type) 
    {
      Logger.Finer("Adding document type '" + name + "'");
      // A repeated name is listed again but maps to its last type, so its definition is generated
      // once per listing.
      _typeNames.Add(name);
      _types.Put(name, type);
    }
    public virtual IJMap GetDocumentTypes() { return _types; }
    public virtual void SetOperationName(string value) { _opName = value; }
    public virtual string GetOperationName() { return _opName; }

    public virtual string GetSoapAction()
    {
      // Without a namespace the bare operation name is the action, and if the operation name is
      // null too the result is null.
      if (_targetNs == null) return _opName;
      // Joins namespace and operation with exactly one slash, e.g. "urn:x/" and "Op" give
      // "urn:x/Op", and "urn:x" and "Op" also give "urn:x/Op".
      return (_targetNs.EndsWith("/")) ? _targetNs + _opName : _targetNs + '/' + _opName;
    }

    public virtual void SetTargetNamespace(string value) { _targetNs = value; }
    public override string GetTargetNamespace() { return _targetNs; }

    protected internal override string GetRootElementJSTypeName() { return SOAP_ENV_TYPE; }
    protected internal override string GetRootElementJSInstName() { return SOAP_BODY; }
    protected internal override XSElementNode GetAnnotatedInstance() { return GetSoapDocumentElement(); }

    public virtual string GetDocumentTypeJSDefinitions()
    {
      StringBuilder defs = new StringBuilder();

      int definesAnyContentIdx = 0;

      //generate the array of argument types
      StringBuilder args = new StringBuilder();
      _ = args.Append("var ").Append(SOAP_BODY_TYPES_ARRAY).Append(" = [ ");

      for (IJIterator it = _typeNames.Iterator(); it.HasNext(); )
      {
        QName name = (QName)it.Next();
        XSType type = (XSType)_types.Get(name);
        // Skips entries whose name or type is null; the index is left unchanged, so no gap appears
        // in the generated names.
        if (name == null || type == null) continue;
                
        // The returned index becomes the start index for the next type, so each top-level type's
        // instance name is the index it was given here and the array lists them in insertion
        // order.
        int nextIdx = AppendDocumentTypeJSDefinition(defs, definesAnyContentIdx, 0, name, type, false);

        _ = args.Append(GetTypeInstanceName(definesAnyContentIdx));
        // The separator is decided by the iterator, so if the last entries are skipped the array
        // text ends with a trailing comma.
        if (it.HasNext()) _ = args.Append(", ");

        //mark a namespace attribute if the prefix wasn't going to be generated, else do nothing
        string nsuri = name.GetNamespace();
        // A namespace declaration is emitted only when the type's namespace differs from the
        // target namespace; names in the target namespace, or with no namespace, get no xmlns
        // attribute.
        if (nsuri != null && ((GetTargetNamespace() == null) || !GetTargetNamespace().Equals(nsuri)))
        {
          string prefix = GetPrefix(name.GetNamespace());
          _ = defs.Append(GetTypeInstanceName(definesAnyContentIdx)).
                   Append(".addAttribute(new AttributeType('");
          // With no prefix for the namespace, a default xmlns declaration is written instead of a
          // prefixed one.
          if (prefix != null) _ = defs.Append("xmlns:").Append(prefix);
          else                _ = defs.Append("xmlns");
          _ = defs.Append("','string','");
          _ = defs.Append(name.GetNamespace());
          _ = defs.Append("'));\n");
        }

        definesAnyContentIdx = nextIdx;
      }

      _ = args.Append(" ];\n");
      _ = defs.Append(args.ToString());

      Logger.Finer("Returning document type declarations: " + defs);
      // Instance declarations are rebuilt as a side effect here, so
      // GetDocumentInstanceJSDefinitions returns null until this method has run at least once.
      ComputeDocumentInstanceJSDefinitions();

      return defs.ToString();
    }


    private bool IsSoapBodyElement(XSElementNode node)
    {
      QName qn = node.GetName();
      return ("http://schemas.xmlsoap.org/soap/envelope/".Equals(qn.GetNamespace()) &&
              "Body".Equals(qn.GetLocalname()));
    }


    public virtual string GetDocumentInstanceJSDefinitions() { return _computedInstanceDefinitions; } //computed above in Get

    private void ComputeDocumentInstanceJSDefinitions()
    {
      StringBuilder b = new StringBuilder();

      if (_documentEl != null)
      {
        //if the instance document root element is a soap body, we will need to exclude it, and just generate
        //the contents.
        if (IsSoapBodyElement(_documentEl))
        {
          //iterate over the children
          for (XSElementNode n = _documentEl.GetFirstChild(); n != null; n = n.GetNextSibling())
          {
            AppendNodeInstanceJSDefinition(b, 0, 1, n);
          }
        }
        //else, this is not wrapped in a soap body; this is the top element
        else
        {
          AppendNodeInstanceJSDefinition(b, 0, 1, _documentEl);
        }
      }
      else
      {
        // With no instance element, a single child is created from the operation name's type.
        _ = b.Append(SOAP_BODY).Append(".addChildFromType('").Append(GetOperationName()).Append("');\n");
      }
      Logger.Finer("Returning document instance declarations: " + b);
      _computedInstanceDefinitions = b.ToString();
    }

    /// <summary>
    /// The stored string is decoded; GetEncodedXmlString re-encodes it on each call.
    /// </summary>
    public virtual void SetEncodedXmlString(string encodedXmlString) { _xmlString = JURLDecoder.Decode(encodedXmlString); }
    public virtual string GetEncodedXmlString() { return JURLEncoder.Encode(_xmlString); }
    public virtual string GetXmlString() { return _xmlString; }

    public virtual DocumentInstance GetXML() 
    { 
      // An empty or null string yields no instance rather than a parse attempt.
      if (_xmlString != null && _xmlString.Length > 0) 
      {
        return DocumentInstanceFactory.Create(_xmlString, false);       
      }
      return null;
    }
    
  }
}
