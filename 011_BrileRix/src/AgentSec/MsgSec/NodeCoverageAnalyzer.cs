using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;


namespace BrileRix.AgentSec.MsgSec
{
  /// <summary>
  /// Analyzes a collection of nodes for coverage of Elements. It
  /// only processes Nodes whose (possibly, indirect) parent nodes
  /// are Elements. Until cleared, the analyzer will accumulate
  /// all Nodes and Elements that were added. After a series of
  /// Nodes have been added, the minimal set of element that cover
  /// this set of nodes can be obtained.
  /// </summary>
  public class NodeCoverageAnalyzer
  {
    private static readonly string CLASS_NAME = "com.brilerix.agent.msgsec" + ".NodeCoverageAnalyzer";
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static TextManager Errors = Package.Errors;
    private static string NL = JSystem.GetProperty("line.separator");
    /// <summary>
    /// When true, elements with no child nodes are recorded as analyzed but never enter the minimal
    /// set.
    /// </summary>
    private bool IgnEmpty = true;
    /// <summary>
    /// Nodes given to Add, used to skip repeats; a node that fails the Element check is never
    /// recorded.
    /// </summary>
    private IJSet AnalyzedNodes = null;
    private IJSet AnalyzedElements = null;
    /// <summary>
    /// Invariant: no element in this set contains another element of the set.
    /// </summary>
    private IJSet MinimalElementSet = null;

    /// <summary>
    /// Constructs a new analyzer without any Nodes.
    /// </summary>
    public NodeCoverageAnalyzer(bool ignoreEmptyElems) : this((IJCollection)null, ignoreEmptyElems)
    {
    }

    /// <summary>
    /// Constructs a new analyzer from the Nodes provided.
    /// </summary>
    public NodeCoverageAnalyzer(IJCollection nodes, bool ignoreEmptyElems)
    {
      IgnEmpty = ignoreEmptyElems;
      AnalyzedNodes = new JHashSet();
      AnalyzedElements = new JHashSet();
      MinimalElementSet = new JHashSet();
      Add(nodes);
    }

    /// <summary>
    /// Adds the Nodes provides and uses them for coverage analysis.
    /// Invoking this method is the same as invoking <code>add(Node)</code>
    /// for each of the Nodes in the collection provided.
    /// </summary>
    public virtual void Add(IJCollection nodes)
    {
      if (nodes == null)
      {
	return;
      }
      IJIterator it = nodes.Iterator();
      while (it.HasNext())
      {
	Add((XmlNode)it.Next());
      }
    }

    /// <summary>
    /// Adds a Node and uses it in coverage analysis.
    /// The Node provided must be part of an Element and not return
    /// null from a getElement().
    /// </summary>
    public virtual void Add(XmlNode newNode)
    {
      // A node already seen is ignored, so adding the same node twice has no effect.
      if (AnalyzedNodes.Contains(newNode))
      {
	return;
      }
      XmlNode n = newNode;
      // Climbs to the nearest enclosing Element; attributes have no ParentNode, so OwnerElement is
      // followed instead.
      while (n != null && (!(n is XmlElement)))
      {
	if (n is XmlAttribute)
	{
	  n = (((XmlAttribute)n).OwnerElement);
	}
	else
	{
	  n = n.ParentNode;
	}
      }
      if (n == null)
      {
	// Reached for nodes detached from any Element, such as a document node or an unattached
	// fragment.
	throw new System.ArgumentException("NodeCoverageAnalyzer cannot be given a Node" + " which does not belong to some Element.");
      }
      // Required for the next If clause
      AnalyzedNodes.Add(newNode);
      XmlElement addE = ((XmlElement)n);
      // Several nodes can map to the same element; it is placed in the minimal set at most once.
      if (AnalyzedElements.Contains(addE))
      {
	return;
      }
      AnalyzedElements.Add(addE);
      if (IgnEmpty && (!addE.HasChildNodes))
      {
	return;
      }
      bool isRemoved = false;
      IJIterator it = MinimalElementSet.Iterator();
      while (it.HasNext())
      {
	XmlElement e = (XmlElement)it.Next();
	// Once addE has displaced a member, no other member can contain it, since that member would
	// also contain the displaced one and break the invariant.
	if (!isRemoved && NodeHolder.Contains(e, addE))
	{
	  return;
	}
	// Members inside addE are dropped so that addE alone covers them; for example, adding a Body
	// after one of its children leaves only the Body.
	if(NodeHolder.Contains(addE, e)) 
	{
	  it.Remove();
	  isRemoved = true;
	}
      }
      MinimalElementSet.Add(addE);
    }

    /// <summary>
    /// Returns the Set of all Nodes handed to add method.
    /// This method never returns null.
    /// </summary>
    public virtual IJSet GetAnalyzedNodes()
    {
      return AnalyzedNodes;
    }

    /// <summary>
    /// Retrieves the minimum number of Element's that cover
    /// the set of nodes added to this analyzer. This method never
    /// returns null.
    /// </summary>
    public virtual IJSet GetMinimalElementSet()
    {
      return MinimalElementSet;
    }

  }
}
