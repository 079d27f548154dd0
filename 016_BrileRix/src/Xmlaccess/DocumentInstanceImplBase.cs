using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;

using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace BrileRix.Xmlaccess {
  // {package-scope}
  /// <summary>
  /// Implementation of the DocumentInstance interface.
  // {description}
  /// A DocumentInstance is an XSchema document that can be
  /// evaluated by XPath expressions and can produce an output
  /// document when run through an XSTLT transformer...  It
  /// provides a number of methods that simplify the evaluation
  /// of XPath expressions and the transformation of the
  /// document.
  /// </summary>

  internal abstract
    class DocumentInstanceImplBase : XMLContextImpl {

    // {operation}

    public abstract
      XmlDocument GetDOM(
    )  ;


    /// <summary>
    /// The string result is declared only here, not on XMLContextImpl, so only document instances
    /// offer it.
    /// </summary>
    public abstract
      string TransformToString(
      XSLTTransformer transform,
      XmlNode  node,
      IJMap  vars
      )  ;


    // {shortcut}

///<summary>
    /// Transforms the document represented here with no external parameters.
    /// Transforms the document represented here with no external
    /// parameters.
///</summary>

    public virtual
      XmlNode
      Transform(
      XSLTTransformer transform
      )   {
      // Every overload below transforms this instance's own DOM, as returned by GetDOM, instead of
      // a node supplied by the caller.
      return Transform(transform,
                GetDOM(),
                null
                );
    }


///<summary>
    /// Transforms the document represented here with the parameters listed in vars.
    /// Transforms the document represented here with  parameters listed in vars.
///</summary>
    /// <param name="transform">XSLTTransformer.</param>
    /// <param name="vars">Additional variables to be used in the XSLTTransform. The key is of type DOM node and
    ///                    the object is its corresponding value.</param>
    /// <returns>XmlNode.</returns>
    public virtual
      XmlNode
      Transform(
      XSLTTransformer transform,
      IJMap  vars
      )   {
      // The vars keys are DOM nodes and the values are their parameter values; they are passed
      // through unchanged.
      return Transform(transform,
                GetDOM(),
                vars
                );
    }


///<summary>
    /// Transforms the document represented here with no external parameters.
    /// Transforms the document represented here with no external parameters.
///</summary>

    public virtual
      DocumentInstance
      TransformToDocument(
      XSLTTransformer transform
      )   {
      // Null vars: the transform runs with no external parameters.
      return TransformToDocument(transform,
                GetDOM(),
                null
                );
    }


///<summary>
    /// Transforms the document represented here with the parameters listed in vars.
    /// Transforms the document represented here with  parameters listed in vars.
///</summary>
    /// <param name="vars">Additional variables to be used in the XSLTTransform. The key is of type DOM node and
    ///                    the object is its corresponding value.</param>
    public virtual
      DocumentInstance
      TransformToDocument(
      XSLTTransformer transform,
      IJMap  vars
      )   {
      return TransformToDocument(transform,
                GetDOM(),
                vars
                );
    }


///<summary>
    /// Transforms the document represented here with no external parameters.
    /// Transforms the document represented here with no external parameters.
///</summary>

    public virtual
      JInputStream
      TransformToStream(
      XSLTTransformer transform
      )   {
      // Null vars: the transform runs with no external parameters.
      return TransformToStream(transform,
                GetDOM(),
                null
                );
    }


///<summary>
    /// Transforms the document represented here with the parameters listed in vars.
    /// Transforms the document represented here with  parameters listed in vars.
///</summary>
    /// <param name="vars">Additional variables to be used in the XSLTTransform. The key is of type DOM node and
    ///                    the object is its corresponding value.</param>
    public virtual
      JInputStream
      TransformToStream(
      XSLTTransformer transform,
      IJMap  vars
      )   {
      return TransformToStream(transform,
                GetDOM(),
                vars
                );
    }

///<summary>
    /// Transforms the document represented here with no external parameters.
    /// Transforms the document represented here with no external parameters.
///</summary>

    public virtual
      byte[]
      TransformToBytes(
      XSLTTransformer transform
      )   {
      // Null vars: the transform runs with no external parameters.
      return TransformToBytes(transform,
                GetDOM(),
                null
                );
    }


///<summary>
    /// Transforms the document represented here with the parameters listed in vars.
    /// Transforms the document represented here with  parameters listed in vars.
///</summary>
    /// <param name="vars">Additional variables to be used in the XSLTTransform. The key is of type DOM node and
    ///                    the object is its corresponding value.</param>
    public virtual
      byte[]
      TransformToBytes(
      XSLTTransformer transform,
      IJMap  vars
      )   {
      return TransformToBytes(transform,
                GetDOM(),
                vars
                );
    }


    public virtual
      string TransformToString(
      XSLTTransformer transform
      )  
      {
      // Null vars: the transform runs with no external parameters.
      return TransformToString(transform,
                GetDOM(),
                null
                );
    }


    public virtual
      string TransformToString(
      XSLTTransformer transform,
      IJMap  vars
      ) 
      {
      // Passes vars through to the abstract overload, which subclasses implement.
      return TransformToString(transform,
                GetDOM(),
                vars
                );
    }


  }
}
