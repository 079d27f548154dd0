using System;
using BrileRix.Framework.IO;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// Finds the documents that schema imports and includes name.
	/// </summary>
	public interface XSUriFinder
	{
		/// <summary>Returns a stream on the document at uri, or null when it can not be found</summary>
		JInputStream GetInputStream(String uri);
	}
}
