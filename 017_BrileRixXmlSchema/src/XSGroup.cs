using System;
using BrileRix.Framework.Util;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A model group (all, choice, sequence) or a reference to a named one.
	/// </summary>
	public interface XSGroup : XSParticle, XSNamedObject
	{
		/// <summary>True when the group refers to a named group</summary>
		bool IsReference();

		/// <summary>Returns the group referred to, or null</summary>
		XSGroup GetReference();

		/// <summary>Returns XSGroup_Constants.ALL, CHOICE or SEQUENCE</summary>
		int GetGroupType();

		/// <summary>Returns "all", "choice" or "sequence"</summary>
		String GetGroupTypeAsString();

		/// <summary>Returns the particles of the group</summary>
		IJCollection GetItems();
	}
}
