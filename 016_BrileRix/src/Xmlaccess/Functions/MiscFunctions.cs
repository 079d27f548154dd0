/*
 * Supplies five XPath extension functions: evaluating a named XPath expression, matching a fault
 * name against templates, drawing a random number, building a qualified-name string, and comparing
 * two qualified names. LoadFunctions installs them once, under a lock on the type. The abstract
 * Function base holds the name, description and namespace and offers GetQName helpers that turn
 * argument and prefix errors into XsltException, so each function reports failures the same way.
 */
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.Framework.Lang;
using BrileRix.DOM;
using System.Xml.Xsl;
using System.Xml;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Xmlaccess.Functions
{
  public class MiscFunctions
  {
    /// <summary>
    /// Set only inside the lock in LoadFunctions, so repeated calls skip installation.
    /// </summary>
    private static bool FunctionsLoaded = false;

    private MiscFunctions() { }

    public static void LoadFunctions()
    {
      lock (typeof(MiscFunctions))
      {
        if (!FunctionsLoaded)
        {
          Install(new Evaluate());
          Install(new FaultMatches());
          Install(new RandomNumber());
          Install(new QualifiedName());
          Install(new QualifiedNameEquals());
          FunctionsLoaded = true;
        }
      }
    }

    private static void Install(Function func)
    {
      FunctionManager.InstallFunction(func, func);
    }

    public abstract class Function : FunctionExecutor, FunctionDescriptor
    {
      private string M_name;
      private string M_description;

      public abstract int GetMinArgs();
      public abstract int GetMaxArgs();
      public abstract int GetReturnType();
      public abstract XPathObject Execute(XPathObject[] @params, DocumentFinder finder);

      public Function(string name, string description)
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

      public virtual bool CurrentNodeIsDefaultArg()
      {
        return false;
      }

      public virtual string GetURI()
      {
        return "http://namespace.brilerix.com/amf";
      }

      /// <summary>
      /// Both an invalid argument and an unknown prefix become XsltException carrying the same
      /// message.
      /// </summary>
      protected internal virtual QName GetQName(XPathObject xobj)
      {
        try
        {
          return new QName(xobj);
        }
        catch (System.ArgumentException ae)
        {
          throw new XsltException(ae.Message);
        }
        catch (QName.UnknownNamespaceException ue)
        {
          throw new XsltException(ue.Message);
        }
      }

      /// <summary>
      /// Node form of the conversion; only an unknown namespace is translated here.
      /// </summary>
      protected internal virtual QName GetQName(XmlNode node)
      {
        try
        {
          return new QName(node);
        }
        catch (QName.UnknownNamespaceException ue)
        {
          throw new XsltException(ue.Message);
        }
      }
    }

    /// <summary>
    /// Evaluate XPath function
    /// </summary>
    internal class Evaluate : Function
    {
      internal Evaluate() : base("evaluate", "evaluate XPath function") { }

      public override int GetMinArgs()
      {
        return 1;
      }

      public override int GetMaxArgs()
      {
        return 1;
      }

      public override int GetReturnType()
      {
        return XPathObject.ANY;
      }

      public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        // The argument names the expression; the finder must also be an XPathExpressionManager, or
        // the call fails with that name in the message.
        QName qname = GetQName(@params[0]);

        XPathExpressionManager xpem;

        if (finder is XPathExpressionManager)
          xpem = (XPathExpressionManager)finder;
        else
          throw new XsltException(JMessageFormat.Format("There is no XPath expression named ''{0}''.", new object[] { qname }));

        return xpem.Evaluate(qname);
      }
    }

    /// <summary>
    /// Checks if a fault matches a template
    /// </summary>
    internal class FaultMatches : Function
    {
      internal FaultMatches() : base("faultMatches", "check if fault matches") { }

      public override int GetMinArgs()
      {
        return 2;
      }

      public override int GetMaxArgs()
      {
        return 2;
      }

      public override int GetReturnType()
      {
        return XPathObject.BOOLEAN;
      }

      public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        bool b = false;

        QName faultName = null;

        XPathObject arg0 = @params[0];
        // Type codes at or above NODE_SET are treated as node sets; only the first node names the
        // fault, and an empty set leaves faultName null, so the result is false.
        if (arg0.GetTypeCode() >= XPathObject.NODE_SET)
        {
          NodeIterator iter = arg0.AsNodeSet();
          XmlNode n1 = iter.NextNode();
          if (n1 != null)
            faultName = GetQName(n1);
        }
        else
          faultName = GetQName(arg0);

        if (faultName != null)
        {
          // With a node set, every node is a template and the first match wins; an empty set gives
          // false.
          if ((@params[1].GetTypeCode() >= XPathObject.NODE_SET))
          {
            NodeIterator iter = @params[1].AsNodeSet();
            for (XmlNode n2 = iter.NextNode(); n2 != null; n2 = iter.NextNode())
            {
              QName template = GetQName(n2);
              // it was a matching template if any one of the templates match
              if (FaultMatchesTemplate(faultName, template))
              {
                b = true;
                break;
              }
            }
          }
          else
          {
            // its either a String or a non-node set XPath object
            b = FaultMatchesTemplate(faultName, GetQName(@params[1]));
          }
        }

        return XPathObjectFactory.Create(b);
      }

      /// <summary>
      /// A template with no namespace matches faults in any namespace; otherwise the namespaces
      /// must be equal, so a fault without a namespace never matches a namespaced template.
      /// </summary>
      private bool FaultMatchesTemplate(QName fault, QName match)
      {
        string templateNs = match.GetNamespace();
        if (templateNs != null)
        {
          if (!templateNs.Equals(fault.GetNamespace()))
            return false;
        }

        string faultName = fault.GetLocalname();
        string matchName = match.GetLocalname();

        // The template's local name must be a dotted prefix. Example: fault "io.timeout" with
        // template "io" gives len 2 and faultName[2] '.', so true; template "i" gives faultName[1]
        // 'o', so false; "io" matches "io" exactly.
        if (!faultName.StartsWith(matchName))
          return false;

        int len = matchName.Length;
        if (faultName.Length > len && faultName[len] != '.')
          return false;
        return true;
      }
    }

    /// <summary>
    /// Create a random double.
    /// </summary>
    public class RandomNumber : Function
    {
      /// <summary>
      /// One generator is shared by all calls; Lock serializes draws and reseeding.
      /// </summary>
      private static JRandom Rand = new JRandom();
      private static object Lock = new object();

      public RandomNumber() : base("random", "random number between 0 and 1") { }

      public override int GetMinArgs()
      {
        return 0;
      }

      public override int GetMaxArgs()
      {
        return 0;
      }

      public override int GetReturnType()
      {
        return XPathObject.NUMBER;
      }

      public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        double r;
        lock (Lock)
        {
          r = Rand.NextDouble();
        }
        return XPathObjectFactory.Create(r);
      }

      /// <summary>
      /// Replaces the shared generator for all later calls to random.
      /// </summary>
      public static void SetSeed(long seed)
      {
        lock (Lock)
        {
          Rand = new JRandom(seed);
        }
      }

    }

    internal class QualifiedName : Function
    {
      internal QualifiedName() : base("qname", "create a qualified name") { }

      public override int GetMinArgs()
      {
        return 2;
      }

      public override int GetMaxArgs()
      {
        return 2;
      }

      public override int GetReturnType()
      {
        return XPathObject.STRING;
      }

      public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        // Two modes: a node-set first argument is the context for resolving the prefix of the
        // second, while any other first argument is taken as the namespace URI string.
        XPathObject obj = @params[0];
        if (obj.GetTypeCode() >= XPathObject.NODE_SET)
        {
          string qname = @params[1].AsString();
          // Example: "x:item" gives idx 1, prefix "x" and local name "item"; "item" has no colon
          // and returns at once without consulting the node.
          int idx = qname.IndexOf(':');
          if (idx < 0)
          {
            // there is no : so this is a local name with no namespace
            return FormatQName(null, qname);
          }
          else
          {
            NodeIterator iter = obj.AsNodeSet();
            XmlNode node = iter.NextNode();
            string prefix = StringSupport.Substring(qname, 0, idx);
            string ns = null;
            if (node != null)
              ns = Xmlaccess.Utils.XMLUtils.GetNamespaceForNode(node, prefix); // this looks from the give node up the parent chain
            // An empty node set also ends here, since no node is available to resolve the prefix.
            if (ns == null)
              throw new XsltException("Cannot resolve prefix " + BrileRix.Framework.Support.ToString(prefix));
            return FormatQName(ns, System_Mappings.String.substring(qname, idx + 1));
          }
        }
        else
        {
          string uri = @params[0].AsString();
          string local = @params[1].AsString();
          return FormatQName(uri, local);
        }
      }

      /// <summary>
      /// Produces "{uri}local", e.g. uri "ns1" and local "b" give "{ns1}b"; a null or empty uri
      /// gives the bare local name.
      /// </summary>
      private XPathObject FormatQName(string uri, string local)
      {
        string str;
        if (uri != null && !uri.Equals(""))
        {
          System.Text.StringBuilder buf = new System.Text.StringBuilder();
          System_Mappings.StringBuilder.append(buf, '{');
          System_Mappings.StringBuilder.append(buf, uri);
          System_Mappings.StringBuilder.append(buf, '}');
          System_Mappings.StringBuilder.append(buf, local);
          str = buf.ToString();
        }
        else
          str = local;
        return XPathObjectFactory.Create(str);
      }
    }

    internal class QualifiedNameEquals : Function
    {
      internal QualifiedNameEquals() : base("qnameEquals", "are qualified names equal?") { }

      public override int GetMinArgs()
      {
        return 2;
      }

      public override int GetMaxArgs()
      {
        return 2;
      }

      public override int GetReturnType()
      {
        return XPathObject.BOOLEAN;
      }

      public override XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        // Both arguments go through GetQName, so an unresolvable name fails with XsltException
        // rather than comparing false.
        QName n1 = GetQName(@params[0]);
        QName n2 = GetQName(@params[1]);
        return XPathObjectFactory.Create(n2.Equals(n1));
      }
    }
  }
}
