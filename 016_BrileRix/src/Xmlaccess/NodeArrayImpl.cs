/*
 * Holds an ordered list of DOM nodes together with the document finder it came from, and derives
 * new lists by walking child nodes. The static GetTopNode methods seed a list from the finder's
 * top node or from a named document. FindChildren steps one level down, and every derived list
 * keeps the same finder. AsNodeSet turns the list into an XPath node-set.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;


namespace BrileRix.Xmlaccess
{
	
internal class NodeArrayImpl:NodeArray
{
	private ArrayList nodes;
	private DotnetDocumentFinder finder;
	
	internal NodeArrayImpl(DocumentFinder finder)
	{
		nodes = new ArrayList();
		// Any finder that is not a DotnetDocumentFinder fails here with an invalid cast.
		this.finder = (DotnetDocumentFinder)finder;
	}
	internal static NodeArray GetTopNode(DocumentFinder f)
	{
		DotnetDocumentFinder finder = (DotnetDocumentFinder)f;
		NodeArrayImpl list = new NodeArrayImpl(finder);
		list.nodes.Add(finder.GetTopNode());
		return list;
	}
	
	internal static NodeArray GetTopNode(DocumentFinder f, QName docName)
	{
		DotnetDocumentFinder finder = (DotnetDocumentFinder)f;
		NodeArrayImpl list = new NodeArrayImpl(finder);
		XmlDocument doc = finder.GetDocument(docName.GetNamespace(), docName.GetLocalname());
		// A document the finder cannot find yields an empty list rather than null.
		if (doc != null)
			list.nodes.Add(doc);
		return list;
	}

	internal static NodeArray GetTopNode(DocumentFinder f, String docName)
	{
		DotnetDocumentFinder finder = (DotnetDocumentFinder)f;
		NodeArrayImpl list = new NodeArrayImpl(finder);
		// The string overload looks the document up with no namespace.
		XmlDocument doc = finder.GetDocument(null, docName);

		if (doc != null)
			list.nodes.Add(doc);
		return list;
	}

	// ---------- NodeArray interface ---------
	public virtual void Append(NodeArray other)
	{
		// Only NodeArrayImpl arguments are accepted. The other list's nodes are added by reference
		// after this list's nodes.
		nodes.AddRange(((NodeArrayImpl)other).nodes);
	}
	public virtual int Size()
	{
		return nodes.Count;
	}
	
	// Given a list of nodes X, returns a NodeList of all the child nodes of all the nodes
	// in X. 
	public virtual NodeArray FindChildren()
	{
		NodeArrayImpl newList = new NodeArrayImpl(this.finder);
		IEnumerator nodesEnum = nodes.GetEnumerator();
		while(nodesEnum.MoveNext()) 
		{
			XmlNode curr = (XmlNode)nodesEnum.Current;
			if(curr != null) 
			{
				// Every child is taken in document order, including text and comment nodes.
				for  ( XmlNode child = curr.FirstChild; child != null; child = child.NextSibling)
					newList.nodes.Add(child);  
			}
		}
		return newList; 
	}
	// Given an array of nodes X, return an array of all of The element node children
	// of nodes in X whose expanded-name matches the given ExpandedName.
	public virtual NodeArray FindChildren(String uri, String localName)
	{
		NodeArrayImpl newList = new NodeArrayImpl(this.finder);
		IEnumerator nodesEnum = nodes.GetEnumerator();
		while(nodesEnum.MoveNext()) 
		{
			XmlNode curr = (XmlNode)nodesEnum.Current;
			if(curr != null) 
			{
				for  ( XmlNode child = curr.FirstChild; child != null; child = child.NextSibling)
				{
					if(child.NodeType != XmlNodeType.Element)
						continue;
					String str = child.NamespaceURI;
					// A null uri matches only elements that have no namespace. For example, uri
					// null with localName "item" accepts <item/> but skips an item element bound
					// to a namespace.
					if(uri == null && !(str == System.String.Empty))
						continue;
					if(uri != null && !uri.Equals(str))
						continue;
					if(!( localName.Equals(child.LocalName) ))
						continue;
					newList.nodes.Add(child);
				}  
			}
		}
		return newList; 
	}
	public virtual XPathObject AsNodeSet()
	{
		ArrayList newList = new ArrayList();
		IEnumerator iterate = nodes.GetEnumerator();
		XmlNode curr;
		while (iterate.MoveNext())
		{	
			curr = (XmlNode)iterate.Current;
			// Each node gets its own navigator so that the array iterator can present them as one
			// node-set in list order.
			newList.Add(curr.CreateNavigator());
		}
		XPathNodeIterator iter = BrileRix.Xmlaccess.Intrinsics.Iterators.GetArrayIterator(
				newList);
		return new BrileRix.Xmlaccess.Intrinsics.Objects.
				XNodeSet(iter);	
	}
}
}
