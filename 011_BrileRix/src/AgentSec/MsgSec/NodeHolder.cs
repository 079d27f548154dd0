using System;
using System.Xml;
namespace BrileRix.AgentSec.MsgSec
{
  /// <summary>
  /// A node wrapper used by the XMLEncrypt action and other
  /// MsgSec components.
  /// </summary>
  public class NodeHolder
  {
    private XmlNode Node = null;

    public NodeHolder(XmlNode node)
    {
      Node = node;
    }

    /// <summary>
    /// Returns the wrapped node.
    /// </summary>
    public virtual XmlNode GetNode()
    {
      return Node;
    }

    /// <summary>
    /// Determines if this Node is covered by the <code>NodeAndAttachmentCoverer</code>
    /// according to its rules. If neither the Node is not covered, the caller must call
    /// the <code>isCoveredBy(NodeHolder)</code> method.
    /// </summary>
    /// <returns><code>true</code> if the supplied coverer covers this Node</returns>
    public virtual bool IsCoveredBy(NodeAndAttachmentCoverer nc)
    {
      return nc.Covers(this);
    }


    /// <summary>
    /// Determines if this Node is covered by the <code>NodeHolder</code>
    /// according to its rules. If neither the Node is not covered, the caller must call
    /// the <code>isCoveredBy(NodeAndAttachmentCoverer)</code> method.
    /// </summary>
    /// <returns><code>true</code> if the supplied NodeHolder covers this one</returns>
    public virtual bool IsCoveredBy(NodeHolder other)
    {
      // Covered when the other holder's node equals this node or is an ancestor of it.
      return Contains(other.GetNode(), GetNode());
    }

    /// <summary>
    /// Determines if an Element or Attribute Node contains another Element or Attribute Node.
    /// </summary>
    /// <returns><code>true</code> if n2 is the same Node as n1 or an attribute or child of n1</returns>
    public static bool Contains(XmlNode n1, XmlNode n2)
    {
      // Both nodes are required; a null argument throws instead of returning false.
      if (n1 == null || n2 == null)
      {
	throw new System.ArgumentException( "Node n1 or n2 is null" );
      }
      // Walks upward from n2 by reference comparison, using OwnerElement for attributes since
      // their ParentNode is null; returns false once the top of the tree is reached.
      while (n2 != null)
      {
	if (n2 == n1)
	{
	  return true;
	}
	else if (n2 is XmlAttribute)
	{
	  n2 = (((XmlAttribute)n2).OwnerElement);
	}
	else
	{
	  n2 = n2.ParentNode;
	}
      }
      return false;
    }
  }
}
