using BrileRix.Framework.IO;

namespace BrileRix.Util
{
	//A CopyingInputStream allows the user to clone to content (i.e. a copy of bits through different input streams).
	public interface CopyingInputStream
	{
		/// <summary>
		/// Writes the content to the given stream so it can be read again elsewhere.
		/// </summary>
		void CopyToStream( JOutputStream @out );

	}
}
