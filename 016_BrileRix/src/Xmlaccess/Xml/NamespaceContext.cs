using System;
using System.Xml;
using BrileRix.Xmlaccess.Utils;

using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Xml
{
	#region Class NamespaceContext

	/// <summary>
	/// This class handles namespace declarations, qualified names and
	/// element and attribute creation in a document.
	/// </summary>
	public class NamespaceContext
	{
		private XmlDocument Owner;
		private XmlElement DeclPoint;
		private JHashMap Uris = new JHashMap();		// uri -> prefix
		private JHashMap Prefixes = new JHashMap();	// prefix -> uri

		/// <summary>
		/// Seeds both lookup maps from the namespaces in scope at declPoint, so names created later
		/// reuse prefixes that are already declared instead of adding new declarations.
		/// </summary>
		public NamespaceContext(XmlElement declPoint)
		{
			this.DeclPoint = declPoint;
			this.Owner = declPoint.OwnerDocument;
			NamespaceResolver mappings = XMLUtils.GetNamespacesForElement(declPoint);
			IJIterator it = mappings.GetMappings();
			while (it.HasNext())
			{
				IJMap_Entry entry = (IJMap_Entry)it.Next();
				System.String prefix = (System.String)entry.GetKey();
				System.String uri = (System.String)entry.GetValue();
				// Uris keeps one prefix per URI, so when several prefixes in scope map to the same
				// URI, the one iterated last wins.
				Uris.Put(uri, prefix);
				Prefixes.Put(prefix, uri);
			}
		}

		/// <summary>
		/// Create a new namespace context for a document and root
		/// element.
		/// </summary>
		/// <param name="doc">The document this NamespaceContext will belong to.</param>
		/// <param name="rootNS">The namespace of the root element.</param>
		/// <param name="rootPrefix">The prefix of the root element.</param>
		/// <param name="rootLocal">The local name of the root element.</param>
		public NamespaceContext(XmlDocument doc, System.String rootNS, System.String rootPrefix, System.String rootLocal)
		{
			this.Owner = doc;
			// The root element carries the root namespace declaration and becomes the single point
			// where all later declarations are added. The document must not already have a
			// document element, or AppendChild throws.
			this.DeclPoint = DOM.CreateElementWithNamespaceDecl(doc, rootNS, rootPrefix, rootLocal);
			doc.AppendChild(this.DeclPoint);
			// With a null rootNS no mapping is recorded, and rootPrefix may be null.
			if (rootNS != null) 
			{
				if (rootPrefix == null)
					throw new System.ArgumentException("rootPrefix == null");
				Uris.Put(rootNS, rootPrefix);
				// The value stored is the prefix itself, not rootNS; only ContainsKey is used on
				// Prefixes in this class, so only the key matters for collision checks.
				Prefixes.Put(rootPrefix, rootPrefix);
			}
		}

		/// <summary>
		/// Get the declaration point this NamespaceContext is tied to.
		/// </summary>
		public virtual XmlElement GetDeclarationPoint()
		{
			return DeclPoint;
		}

		/// <summary>
		/// Create a value for a name containing a potential namespace
		/// component.  Adds declaration to the proper point in the document
		/// if necessary.
		/// </summary>
		/// <param name="name">The name to create a value for.</param>
		/// <returns>The value corresponding to the name.</returns>
		public virtual System.String CreateQValue(QName name)
		{
			System.String ns = name.GetNamespace();
			System.String local = name.GetLocalname();
			System.String origName = name.GetOriginalName();
			System.String inprefix;
			// The prefix in the original spelling is only a suggestion; GetPrefix prefers any
			// prefix already bound to the namespace.
			int colonAt = origName.IndexOf(':');
			if (colonAt > 0) 
			{
				inprefix = origName.Substring(0, colonAt);
			} 
			else
			{
				inprefix = null;
			}
			System.String prefix = GetPrefix(ns, inprefix);
			// The result always contains a colon, even when the namespace is null; a null
			// namespace finds no prefix and gets a generated one such as "ns1".
			return System.String.Concat(prefix, ":", local);
		}

		/// <summary>
		/// Create a value for a name containing a potential namespace
		/// component.  Adds declaration to the proper point in the document
		/// if necessary.
		/// </summary>
		/// <param name="ns">The namespace to use for the QName.</param>
		/// <param name="qname">The name to create a value for.</param>
		/// <returns>The value corresponding to the name.</returns>
		public virtual System.String CreateQValue(System.String ns, System.String qname)
		{
			System.String inprefix;
			System.String local;
			// A leading colon (index 0) is not treated as a separator, so the whole string becomes
			// the local part.
			int colon = qname.IndexOf(':');
			if (colon > 0) 
			{
				inprefix = qname.Substring(0, colon);
				local = qname.Substring(colon+1);
			} 
			else
			{
				inprefix = null;
				local = qname;
			}
			System.String prefix = GetPrefix(ns, inprefix);
			return System.String.Concat(prefix, ":", local);
		}

		/// <summary>
		/// Create a value for a name containing a potential namespace
		/// component.  Adds declaration to the proper point in the document
		/// if necessary.
		/// </summary>
		/// <param name="ns">The namespace component of the qname.</param>
		/// <param name="inprefix">The suggested prefix of the name.</param>
		/// <param name="local">The local component of the name.</param>
		/// <returns>The value corresponding to the name.</returns>
		public virtual System.String CreateQValue(System.String ns, System.String inprefix, System.String local)
		{
			
			System.String prefix = GetPrefix(ns, inprefix);
			return System.String.Concat(prefix, ":", local);
		}

		/// <summary>
		/// Create an element with a namespace.
		/// </summary>
		public virtual XmlElement CreateElement(System.String ns, System.String prefix, System.String local)
		{
			// With a null namespace the caller's prefix is passed through unchanged and no
			// declaration is added.
			if (ns != null) 
			{
				prefix = this.GetPrefix(ns, prefix);
			}
			return DOM.CreateElement(Owner, ns, prefix, local);
		}

		/// <summary>
		/// Import a node and adjust its namespace declarations as appropriate.
		/// </summary>
		/// <param name="inputNode">The node to import.</param>
		/// <returns>The imported node.</returns>
		public virtual XmlNode ImportNode(XmlNode inputNode)
		{
			return XMLUtils.ImportNode(inputNode, Owner);
		}


		private System.String GetPrefix(System.String ns, System.String inprefix)
		{
			// An existing binding for ns always wins over inprefix, so the same URI is never
			// declared twice under different prefixes from this context.
			System.String prefix = (System.String)Uris.Get(ns);

			//if no prefix, look for one
			if (prefix == null) 
			{
				System.String first;
				int i = 1;
				// With no suggestion, candidates are ns1, ns2, ns3 and so on; with suggestion "x",
				// they are x, x2, x3, since i starts at 1 and is incremented before use.
				if (inprefix == null) 
				{
					inprefix = "ns";
					first = "ns1";
				} 
				else
				{
					first = inprefix;
				}

				// Only prefixes known to this context are checked; a prefix declared further down
				// the tree is not seen.
				if (Prefixes.ContainsKey(first)) 
				{
					do
					{
						first = System.String.Concat(inprefix, (++i).ToString());
					} 
					while(Prefixes.ContainsKey(first));
				}

				prefix = first;

				// put it in
				AddDecl(ns, prefix);
			}
			return prefix;
		}

		/// <summary>
		/// Both maps are updated and the xmlns attribute is written on DeclPoint together, so the
		/// maps and the document stay in step.
		/// </summary>
		virtual internal void AddDecl(System.String ns, System.String prefix)
		{
			Uris.Put(ns, prefix);
			Prefixes.Put(prefix, ns);
			DOM.AddNamespaceAttr(DeclPoint, prefix, ns);
		}

	}

	#endregion
}
