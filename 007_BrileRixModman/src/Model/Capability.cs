/*
 * Represents a named, versioned capability that a CapableEntity reads from capability elements; it
 * adds only constructors and a prefixed string form to the named-entity base.
 */
using System;
using System.Xml;
using QName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.Modman.Model
{
	
	/// <summary>Object to represent a Manager Forte capability.
	/// 
	/// </summary>
	
	public class Capability:NamedEntity
	{
       public Capability(ModelLoader loader)
		{
			SetLoader(loader);
		}
		
		public Capability(ModelLoader loader, QName name, int major, int minor, int tiny):base(loader, name, new Version(major, minor, tiny))
		{
		}
		
		public override System.String ToString()
		{
			return "capability " + BrileRix.Framework.Support.ToString(base.ToString());
		}
	}
}
