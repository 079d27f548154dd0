using System;

using BrileRix.Framework.IO;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;

using System.Xml;
using System.Xml.Xsl;

namespace BrileRix.Xmlaccess {

///<summary>
///Base implementation class for the {@link XMLContext} interface. 
///</summary>

  public abstract
    class XMLContextImpl : XPathExpressionManager{


    // {attribute}
    XPathExpressionManager  M_exprManager;

    // {operation}
///<summary>
///Runs the transform against a input node and returns a Node structure.
///</summary>

    public abstract
      XmlNode
      Transform
      (
      XSLTTransformer transform,
      XmlNode  node,
      IJMap  @params
      )  ;

///<summary>
///Runs the transform against an input node and returns a DocumentInstance.
///</summary>
    public abstract
      DocumentInstance
      TransformToDocument
      (
      XSLTTransformer transform,
      XmlNode  node,
      IJMap  @params
      )  ;

///<summary>
///Runs the transform against an input node and returns an stream.
///</summary>
    public abstract
      JInputStream
      TransformToStream
      (
      XSLTTransformer transform,
      XmlNode  node,
      IJMap  @params
      )  ;

///<summary>
///Runs the transform against an input node and returns an array of bytes.
///</summary>
    public abstract
      System.Byte[]
      TransformToBytes
          (
                XSLTTransformer transform,
      XmlNode  node,
      IJMap  @params
      )  ;


    // {class}
///<summary>
///Retrieves the object that will evaluate XPath expressions.
///</summary>
    public virtual
      XPathExpressionManager GetExpressionManager(
    )   {
    // Returns null until SetExpressionManager has been called with a value.
    return M_exprManager;
    }

///<summary>
///Assigns an object to evaluate XPath expressions.
///</summary>
    public virtual
      void SetExpressionManager
      (
      XPathExpressionManager mgr
      )   {
    M_exprManager=mgr;
    }

///<summary>
///Evaluates the XPath expression with the corresponding name.
///</summary>
    public virtual
      XPathObject Evaluate
      (
      QName  exprName
      )   {
      // Fails with XsltException when no expression manager has been assigned, before the call on
      // it would throw a NullReferenceException.
      CheckExprManager(exprName);
      return M_exprManager.Evaluate(exprName);
    }


  // {shortcut}

    public virtual
      XmlNode
      Transform
      (
      XSLTTransformer transform,
      XmlNode  node
      )   {
      // Passing null for the parameter map means the transform runs with no external parameters.
      return Transform(transform,node,null);
    }

///<summary>
    /// Runs the transformer against a input node and returns a DocumentInstance with default param values.
    /// Transforms the given input node with the given stylesheet, and returns a DocumentInstance.
///</summary>
    public virtual
      DocumentInstance
      TransformToDocument
      (
      XSLTTransformer transform,
      XmlNode  node
      )   {
      // Null parameter map: the transform runs with no external parameters.
      return TransformToDocument(transform,node,null);
    }

///<summary>
    /// Runs the transformer against a input node and returns a JInputStream.
///</summary>
    public virtual
      JInputStream
      TransformToStream
      (
      XSLTTransformer transform,
      XmlNode  node
      )   {
      // Null parameter map: the transform runs with no external parameters.
      return TransformToStream(transform,node,null);
    }

///<summary>
    /// Runs the transformer against a input node and returns a byte array representation of the output.
///</summary>
    public virtual
      byte[]
      TransformToBytes
      (
      XSLTTransformer transform,
      XmlNode  node
      )   {
      // Null parameter map: the transform runs with no external parameters.
      return TransformToBytes(transform,node,null);
    }


    // {method}

    private
      void CheckExprManager
      (
      QName  exprName
      )   {
    // The message names the expression, although the check is only on whether an expression
    // manager exists, not on whether this name is defined.
    if(M_exprManager == null)
      throw new XsltException(
      JMessageFormat.Format(
      "There is no XPath expression named {0}.",
      new System.Object[]{exprName}),
      null
      );
    }

  }
}
