/*
 * Finds elements by their id attribute. It builds one id-to-element table per document on the
 * first lookup and caches it until Invalidate drops it.
 */
using System;
using System.Collections;
using System.Xml;

namespace BrileRix.Xmlaccess
{
	
internal class IdMap
{
	private Hashtable DocumentMaps;
	
	internal IdMap()
	{
		DocumentMaps = new Hashtable();
	}
	internal XmlNode LookupID(XmlDocument document, String id)
	{
		// Tables are keyed by document instance, so after a document changes, Invalidate must be
		// called or lookups return stale nodes.
		Hashtable map = (Hashtable)DocumentMaps[document];
		if (map == null)
		{
			map = MakeMap(document);
			DocumentMaps[document] = map;
		}
		return (XmlNode)map[id];
	}
	public void Invalidate(XmlDocument document)
	{
		DocumentMaps.Remove(document);
	}
	private Hashtable MakeMap(XmlDocument document)
	{
		Hashtable map = new Hashtable();
		AddIds(map, document);
		return map;
	}
	private void AddIds(Hashtable map, XmlNode current)
	{
		if (current == null)
			return;
    
		switch (current.NodeType)
		{
			case XmlNodeType.Element:
				XmlAttribute attr = ((XmlElement)current).GetAttributeNode("id");
				if (attr != null)
				{
					// When two elements share an id, the later one in document order overwrites
					// the earlier.
					map[attr.Value] = current;
				}
				break;
			case XmlNodeType.Document:
				// do nothing
				break;
			// Only the document node and elements are walked; any other node stops the recursion.
			default:
				return;
		}
		for(XmlNode child = current.FirstChild; child != null; child = child.
			NextSibling) {
			if(child.NodeType == XmlNodeType.Element)
				AddIds(map, child);
		}
	}
}

}
