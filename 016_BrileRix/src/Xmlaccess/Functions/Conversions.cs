/*
 * Registers two XPath extension functions: to-node parses a string argument into a document node
 * set, and to-string serializes the first node of a node set back to text. LoadFunctions installs
 * both once, under a lock on the type, and later calls do nothing. BaseFunction supplies the name,
 * description, namespace and the fixed one-argument arity, and each instance serves as both the
 * function's descriptor and its executor.
 */
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Xmlaccess.Functions
{
  public class Conversions
  {
    private static bool FunctionsLoaded = false;

    private Conversions()
    {
    }

    public static void LoadFunctions()
    {
      // Locking on the type together with the flag means concurrent or repeated calls install each
      // function once.
      lock (typeof(Conversions))
      {
        if (!FunctionsLoaded)
        {
          Install(new CvtToNode());
          Install(new CvtToString());
          FunctionsLoaded = true;
        }
      }
    }

    private static void Install(BaseFunction func)
    {
      // One object is registered as both descriptor and executor.
      FunctionManager.InstallFunction(func, func);
    }

    internal abstract class BaseFunction : FunctionExecutor, FunctionDescriptor
    {
      private string M_name;
      private string M_description;

      public abstract int GetReturnType();
      public abstract XPathObject Execute(XPathObject[] @params, DocumentFinder finder);

      internal BaseFunction(string name, string description)
      {
        M_name = name;
        M_description = description;
      }

      public virtual string GetName()
      {
        return M_name;
      }

      public virtual string GetDescription()
      {
        return M_description;
      }

      /// <summary>
      /// Exactly one argument; CurrentNodeIsDefaultArg false means the context node is never
      /// supplied in its place.
      /// </summary>
      public virtual int GetMinArgs()
      {
        return 1;
      }

      public virtual int GetMaxArgs()
      {
        return 1;
      }

      public virtual bool CurrentNodeIsDefaultArg()
      {
        return false;
      }

      public virtual string GetURI()
      {
        return "http://namespace.brilerix.com/amf";
      }
    }

    /// <summary>
    /// Parse a String into a Node
    /// </summary>
    internal class CvtToNode : BaseFunction
    {
      internal CvtToNode() : base("to-node", "Parse a string into an XML document") { }

      public override int GetReturnType()
      {
        return XPathObject.NODE_SET;
      }

      public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        // Any argument type is first converted to a string, then parsed.
        string content = @params[0].AsString();
        return ConversionSupport.MakeDocument(content, finder);
      }
    }

    /// <summary>
    /// Convert a node to a string
    /// </summary>
    internal class CvtToString : BaseFunction
    {
      internal CvtToString() : base("to-string", "convert a subtree of an XML document into a string") { }

      public override int GetReturnType()
      {
        return XPathObject.STRING;
      }

      public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        NodeIterator nl = @params[0].AsNodeSet();

        // Further nodes are ignored; an empty node set yields the empty string.
        XmlNode n = nl.NextNode(); // just take the first Node
        string s = "";
        if (n != null)
        {

          IdentityTransformer transformer = XSLTFactory.NewIdentityTransformer();

          // The identity transform serializes the whole subtree under the node, which is then
          // turned back into a string.
          byte[] stuff = transformer.TransformToBytes(n);

          s = StringSupport.CreateString(stuff);
        }

        return XPathObjectFactory.Create(s);
      }
    }
  }
}
