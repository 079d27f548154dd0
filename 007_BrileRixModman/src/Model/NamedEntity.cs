/*
 * Base for entities identified by a qualified name and a version: equality, hashing and ordering
 * use only those two values, and reading XML fills them from attributes before walking the child
 * elements. Subclasses extend reading by overriding HandleAttrs and HandleElement, and any child
 * that no override claims is reported as unrecognized.
 */
using System;
using BrileRix.Xmlaccess.Utils;
using System.Xml;
using BrileRix.Framework.IO;
using QName = BrileRix.Xmlaccess.Xml.QName;
using Util = BrileRix.Util;

namespace BrileRix.Modman.Model
{
	
	/// <summary>A parent class for Manager entities that have a name and a
	/// version.
	///
	/// </summary>
	public abstract class NamedEntity:System.IComparable
	{
		/// <summary>
		/// The loader is required as well, since HandleAttrs reads the name through it.
		/// </summary>
		virtual public bool IsValid()
		{
			return M_loader != null && M_name != null && M_version != null;
		}
		
		/// <summary>
		/// Loader, element and subclass state are ignored, so two entities with the same name and
		/// version are equal and count as duplicates in hash sets; GetHashCode uses the same two
		/// values to stay consistent.
		/// </summary>
		public override bool Equals(System.Object o)
		{
			if (o != null && o is NamedEntity)
			{
				NamedEntity ne = (NamedEntity)o;
				return Util.ObjectUtil.Equals2(M_name, ne.M_name) && Util.ObjectUtil.Equals2(M_version, ne.M_version);
			}
			return false;
		}
		
		virtual public int CompareTo(System.Object o)
		{
			int res;
			NamedEntity ne = (NamedEntity) o;
			
			// Dereferences this entity's name and version, so unlike Equals it needs both to be
			// set; an argument that is not a NamedEntity makes the cast throw.
			res = M_name.CompareTo(ne.M_name);
			if (res != 0)
				return res;
			
			res = M_version.CompareTo(ne.M_version);
			return res;
		}
		
		public override int GetHashCode()
		{
			int hash_code = Util.ObjectUtil.HashCode(M_name, 0);
			hash_code = Util.ObjectUtil.HashCode(M_version, hash_code);
			return hash_code;
		}
		
		virtual public ModelLoader GetLoader()
		{
			return M_loader;
		}
		
		virtual public void  SetLoader(ModelLoader loader)
		{
			M_loader = loader;
		}
		
		virtual public System.Xml.XmlElement GetSourceElement()
		{
			return M_element;
		}
		
		/// <summary> Return the QName of the entity.</summary>
		virtual public QName GetName()
		{
			return M_name;
		}
		
		/// <summary>Return the version of the entity.</summary>
		virtual public Version GetVersion()
		{
			return M_version;
		}
		
		virtual public bool Matches(QName name, Version low, Version high)
		{
			// The name must be equal before the version range is checked at all.
			if (!M_name.Equals(name))
				return false;
			return M_version.Matches(low, high);
		}
		
		public override System.String ToString()
		{
			System.Text.StringBuilder res = new System.Text.StringBuilder();
			BrileRix.Framework.Lang.StringBufferSupport.Append(res, M_name).Append(" ");
			BrileRix.Framework.Lang.StringBufferSupport.Append(res, M_version);
			return res.ToString();
		}

		/// <summary>
		/// Saves the element first and reads attributes before children, so child handlers can rely
		/// on the name and version already being read.
		/// </summary>
		public virtual void ReadXML(XmlElement el, ErrorList errs)
		{
			M_element = el;

			HandleAttrs(el, errs);
			XmlElement c1 = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(el, null);
			for (; c1 != null; c1 = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(c1, null))
			{
				bool handled = HandleElement(c1, errs);
				if (!handled)
				{
					BrileRix.Xmlaccess.Xml.DOMError.UnrecognizedElement(c1, errs);
				}
			}
		}
		
		protected internal virtual bool HandleElement(XmlElement el, ErrorList errs)
		{
			return false;
		}
		
		protected internal virtual void HandleAttrs(XmlElement el, ErrorList errs)
		{
			// GetLoader() is dereferenced here, so the loader must be set before reading.
			M_name = GetLoader().ReadName("name", el, errs);
			M_version = Version.CreateFromXML(el, errs);
		}
		
		protected internal ModelLoader M_loader;
		/// <summary> The qualified name for this object.</summary>
		protected internal QName M_name;
		/// <summary> Our version.</summary>
		protected internal Version M_version;
		/// <summary> The XML element that contains information about this entity.</summary>
		protected internal XmlElement M_element;
		
		protected internal NamedEntity()
		{
		}
		
		protected internal NamedEntity(ModelLoader loader, QName name, Version v)
		{
			M_loader = loader;
			M_name = name;
			M_version = v;
		}
	}
}
