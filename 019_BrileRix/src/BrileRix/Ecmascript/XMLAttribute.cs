using System;

namespace BrileRix.Ecmascript{

	/// <summary>
	/// One attribute of an XML value: its qualified name ("p:local" or "local") and its value.
	/// Scripts get it from attribute(name).
	/// </summary>
	public class XMLAttribute
	{
		private XML Owner;
		private String Name;
		private String Value;
		public virtual XML GetOwner()
		{
			return this.Owner;
		}
		public virtual void SetOwner(XML owner)
		{
			this.Owner = owner;
		}
		public virtual String GetName()
		{
			return this.Name;
		}
		public virtual void SetName(String name)
		{
			this.Name = name;
		}
		public virtual String GetValue()
		{
			return this.Value;
		}
		public virtual void SetValue(String value)
		{
			this.Value = value;
		}
		/// <summary>
		/// The part of the name before ':', or null for an unprefixed name.
		/// </summary>
		public virtual String GetPrefix()
		{
			int colon = this.Name.IndexOf(':');
			return colon < 0 ? null : this.Name.Substring(0, colon);
		}
		public virtual String GetLocalName()
		{
			return this.Name.Substring(this.Name.IndexOf(':') + 1);
		}
		/// <summary>
		/// A copy with the same name and value and no owner.
		/// </summary>
		public virtual XMLAttribute Copy()
		{
			XMLAttribute copy = new XMLAttribute();
			copy.Name = this.Name;
			copy.Value = this.Value;
			return copy;
		}
		public override String ToString()
		{
			return this.Value;
		}
	}
}
