/*
 * A chained namespace prefix map: a lookup falls back to the parent map when the local map has no
 * entry, and All merges the parent's entries with the local ones. The default namespace is stored
 * under the empty prefix. A map created without a parent starts with prefix "xsd" bound to the XML
 * Schema namespace.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;

namespace BrileRix.XmlSchema.Dom
{
	public class XSNamespaceMap : NamespaceMap
	{
    	private XSNamespaceMap _parent;

	    public XSNamespaceMap() : this(null) 
		{
	        Add("xsd", "http://www.w3.org/2001/XMLSchema");
	    }

        public XSNamespaceMap(XSNamespaceMap parent):base() 
		{
			_AP_Init();
	        _parent = parent;
	    }

        public virtual string GetDefaultNamespace() 
		{
	        return GetNamespaceForPrefix("");
	    }

        public virtual void AddDefault(string ns) 
		{
	        base.Add("", ns);
	    }


        public virtual void RemoveDefault() 
		{
	        base.Remove("");
	    }

	    public override IJSet All() 
		{
	        IJSet result = _parent != null ? _parent.All() : new JHashSet();
	        result.AddAll(base.All());
	        return result;
	    }

	    public override string GetNamespaceForPrefix(string prefix) 
		{
	        String nsUri = base.GetNamespaceForPrefix(prefix);
	        if (nsUri == null && _parent != null) {
	        	nsUri = _parent.GetNamespaceForPrefix(prefix);
	        }
	        return nsUri;
	    }
		private void _AP_Init()
		{
			_parent = null;
		}
	}
}
