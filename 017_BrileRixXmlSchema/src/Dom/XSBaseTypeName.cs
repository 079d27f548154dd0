using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;


namespace BrileRix.XmlSchema.Dom
{
  /// <summary>
  /// <p>A data structure for containing base type names. This serves two purposes:  
  /// (1) if the base type for an XsSimpleTypeDefn is a simple type that does not correspond
  /// to an XsSimpleTypeDefn within the containing XsSchema, the baseTypeName is a non-null 
  ///  QName that must also not occur as an XsSimpleTypeDefn within the XsSchema domain.
  /// (2) if either of the <em>list</em> or xs:union constructs are used to derive an instance
  /// XsSimpleTypeDefn, an XsBaseTypeName is constructed. </p>
  ///
  /// <p>XML code       : &lt;xs:nmtokens&gt; <br/>
  /// XSBaseTypeName : list{{http://www.w3.org/2001/XMLSchema}:nmtokens}<br/>
  ///
  /// <br/>           : &lt;xs:NMTOKEN&gt; <br/>
  /// XSBaseTypeName : {http://www.w3.org/2001/XMLSchema}:NMTOKENS<br/>
  ///
  /// <br/> &lt;xs:union&gt; [with two xs:list embedded]
  ///    &lt;xs:list itemType="NMTOKEN"/&gt;
  ///    &lt;xs:list itemType="Name"/&gt;
  /// &lt;/xs:union&gt; <br/>
  /// 
  /// XSBaseTypeName : union{{list(NMTOKEN)}, {list(Name)}} <br/></p>
  /// </summary>
  public class XSBaseTypeName
  {
    /// <summary>
    /// Creates an instance of XsBaseTypeName with the specified list attributes.
    /// </summary>
    /// <param name="isList"></param>
    /// <param name="baseName"></param>
    public XSBaseTypeName(bool isList, QName baseName)
    { _isList = isList;
      _baseName = baseName;
    }

    /// <summary>
    /// Creates an instance of XsBaseTypeName where union == true, with the specifeid
    /// set of XsBaseTypeNames.
    /// </summary>
    /// <param name="unionNames">an IJSet of XsBaseTypeName instances that make up this
    /// union. If null, the union stays empty.</param>
    public XSBaseTypeName(IJSet unionNames)
    { _isUnion = true;
      if (unionNames != null)
        _unionNames.AddAll(unionNames);
    }

    // methods  

    /// <summary>
    /// True, if this qname is derived from a list of elements.
    /// </summary>
    public virtual bool IsList()
    { return _isList;
    }

    /// <summary>
    /// True, if this qname is the result of a union.
    /// </summary> 
    public virtual bool IsUnion()
    { return _isUnion;
    }

    /// <summary>
    /// Returns the name of (non-null if ! ( isList() or isUnion() ) .
    /// </summary>
    public virtual QName GetBaseName()
    { return _baseName;
    }

    /// <summary> 
    /// Returns an IJSet of XsBaseTypeName qnames. This is empty if
    /// isUnion == false.
    /// </summary>
    public virtual IJSet GetUnionBaseTypeNames()
    { return _unionNames;
    }

    /// <summary>
    /// Tests equality based on base type name. Does NOT do a deep comparison
    /// in case of union types. Only list and base names are considered.
    /// </summary>
    public override bool Equals(object obj)
    { if (this == obj)
        return true;

      // Only the base name and list/union flags are compared directly; the union set is compared
      // only when this side has members, so a union with no members equals any union on the other
      // side.
      if (obj is XSBaseTypeName)
      { XSBaseTypeName that = (XSBaseTypeName)obj;
        bool result = (this._isList == that._isList) &&
          (this._isUnion == that._isUnion);

        // With a null base name on this side, the other side's base name is never checked, so a
        // union and a list may compare equal when the other flags match.
        if (_baseName != null)
          result = result && _baseName.Equals(that._baseName);

        // Uses the set's own equality, so member order does not matter but each member's Equals
        // decides matching.
        if (_unionNames.Size() > 0)
          result = result && _unionNames.Equals(that._unionNames);

        return result;
      }
      else
        return false;
    }

    /// <summary>
    /// Implementation of overridden method. This uses the base name if available, then
    /// the union names if any, and returns the identity hashcode otherwise.
    /// </summary>
    public override int GetHashCode()
    { if (_baseName != null)
        return _baseName.GetHashCode();

      // Unions with no members and no base name fall back to identity hashing, even though Equals
      // can treat two such instances as equal.
      if (_unionNames.Size() > 0)
        return _unionNames.GetHashCode();

      return base.GetHashCode();
    }

    /// <summary>
    /// Prints the name for the given named type, with the namespace in parens preceeding
    /// if this is a namespace other than XMLSchema-qualified. This method is idempotent.
    /// </summary>
    /// <param name="qn">the name to print.</param>
    internal static string GetPrintableName(QName qn)
    { return GetPrintableName(qn, false);
    }

    /// <summary>
    /// Prints the name for the given named type, with the namespace in parens preceeding
    /// if this is a namespace other than XMLSchema-qualified. This method is idempotent.
    /// </summary>
    /// <param name="qn">the name to print.</param> 
    /// <param name="localName">if true, prints only localnames.</param>
    internal static string GetPrintableName(QName qn, bool localName)
    { if (qn == null)
        return null;

      if (localName)
        return qn.GetLocalname();

      // Only the XML Schema namespace is abbreviated, to "xsd:"; every other name prints through
      // QName.ToString unchanged.
      if ("http://www.w3.org/2001/XMLSchema".Equals(qn.GetNamespace()))
        return "xsd:" + qn.GetLocalname();

      return qn.ToString();
    }

    public override string ToString()
    { return ToString(false);
    }

    /// <summary> 
    /// Returns the given string, abbreviating the namespace to xsd:
    /// </summary>
    public virtual string ToString(bool localName)
    { StringBuilder buff = new StringBuilder();

      if (!IsUnion())
      { if (IsList())
          buff.Append("list{");
      
        // For a union this branch is skipped, so a null base name is printed only for plain or
        // list names, where GetPrintableName returns null and Append adds nothing.
        buff.Append(GetPrintableName(GetBaseName(), localName));

        if (IsList())
          buff.Append('}');
      }
      else
      { // union. This appears as union{SortedBaseTypeName1, SortedBaseTypeName2}, with the
        // subtypes sorted alphanumerically.
        IJList names = new JArrayList();
        // Each member is printed recursively with the same localName flag, so nested lists and
        // unions keep one naming style.
        for (IJIterator iter = GetUnionBaseTypeNames().Iterator(); iter.HasNext(); )
        { XSBaseTypeName name = (XSBaseTypeName)iter.Next();
          names.Add(name.ToString(localName));
        }

        // Sorting makes the output independent of hash-set order, so equal unions print
        // identically, e.g. union{xsd:Name,xsd:NMTOKEN}.
        JCollections.Sort(names);
        
        buff.Append("union{");
        for (IJIterator iter = names.Iterator(); iter.HasNext(); )
        { buff.Append(iter.Next());

          // A comma goes only between items, with no space, and an empty union prints as union{}.
          if (iter.HasNext())
            buff.Append(',');
        }

        buff.Append('}');
      }

      return buff.ToString();
    }

    // fields
    private bool _isList;
    private bool _isUnion;
    private QName _baseName;
    private IJSet _unionNames = new JHashSet();
  }
}
