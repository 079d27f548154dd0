/*
 * Gives a model entity a lazily created list of capabilities: capability child elements are parsed
 * into Capability objects while reading XML, other children go to the base handler, and callers
 * can dump the list or test it against a name and version range.
 */
using System;
using BrileRix.Xmlaccess.Utils;
using System.Xml;

namespace BrileRix.Modman.Model
{
	
	/// <summary>An abstract parent class gathering the features shared by
	/// Features and EnvironmentDescs.
	/// 
	/// </summary>

    abstract public class CapableEntity : ModelEntity
	{
		
		public virtual void  Dump(System.String indent, BrileRix.Framework.IO.JPrintStream @out)
		{
			// The list stays null until the first capability element is read, so an entity without
			// capabilities prints nothing.
			if (M_caps == null)
				return ;
			
			BrileRix.Framework.Util.IJIterator iter = M_caps.Iterator();
			while (iter.HasNext())
			{
				Capability cap = (Capability) iter.Next();
				@out.Println(indent + "has " + cap.ToString());
			}
		}
		
		protected internal override bool HandleElement(XmlElement el, ErrorList errs)
		{
			if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "capability"))
			{
				Capability cap = new Capability(GetLoader());
				cap.ReadXML(el, errs);
				if (M_caps == null)
				{
					M_caps = new BrileRix.Framework.Util.JArrayList();
				}
				M_caps.Add(cap);
				return true;
			}
			else
			{
				return base.HandleElement(el, errs);
			}
		}
		
		/// <summary>
		/// Returns true at the first capability whose name equals name and whose version passes
		/// Version.Matches for low and high; returns false when the list is missing or nothing
		/// matches.
		/// </summary>
		virtual public bool HasCapability(BrileRix.Xmlaccess.Xml.QName name, Version low, Version high)
		{
			if (M_caps != null)
			{
				BrileRix.Framework.Util.IJIterator iter = M_caps.Iterator();
				while (iter.HasNext())
				{
					Capability cap = (Capability) iter.Next();
					if (cap.Matches(name, low, high))
						return true;
				}
			}
			return false;
		}
		
		/// <summary>All the capabilities of the entity. </summary>
		protected internal BrileRix.Framework.Util.JArrayList M_caps;
		
		protected internal CapableEntity()
		{
		}
	}
}
