namespace BrileRix.AgentNS.Log.Traffic {

/**
 * @remark Created 2001-Mar-24
 */
public class ContextDocInfo {
	/** Avoid instantiation. */
	private ContextDocInfo() {}

	/** 
	 * Get a string representation of the node reached by following the
	 * given path of qualified names from the root of the named document.
	 * @param ctx The context holding the documents.
	 * @remark Created 2001-Mar-24
	 */
	static public string GetInfo(Context ctx, string docName, 
		Xmlaccess.Xml.QName[] path) 
	{
		Xmlaccess.DocumentInstance doc = 
			ctx.Get(docName);
		
		// A missing document yields null, just like a path step that is not found.
		if (doc == null) return null;

		// An empty path returns the whole document.
		System.Xml.XmlNode pos = doc.GetDOM();

		int len = path.Length;

		for (int pix = 0; pix < len; ++pix)
		{
			string locname = path[pix].GetLocalname();

			string ns = path[pix].GetNamespace();
			// True when the name has a namespace; matching then uses local name plus namespace
			// URI, otherwise the full node name.
			bool hasNamespace = (ns != null);

			System.Xml.XmlNode childpos = pos.FirstChild;

			// Only direct children are searched, and the first match wins, so duplicate siblings
			// after it are never reached.
			for (; childpos != null; childpos = childpos.NextSibling)
			{
				if (hasNamespace)
				{
					string sname = childpos.LocalName;
					if (locname.Equals(sname))
					{
						string surl = DOM.NodeSupport.GetNamespaceURI(childpos);
						if (ns.Equals(surl))
						{
							pos = childpos;
							break;
						}
					}
				}
				else
				{
					
					if (locname.Equals(childpos.Name))
					{
						pos = childpos;
						break;
					}
				}
			}

			// if a path element is not found in the current position's
			// children, return
			if (childpos == null) return null;
		}

		return Xmlaccess.Utils.XMLUtils.GetNodeString(
			pos);
	}
}

}
