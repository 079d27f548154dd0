/*
 * Declares a named source of input content that can be closed.
 */
using BrileRix.Framework.IO;
namespace BrileRix.Modman.Resources
{
	public interface Resource
	{
        
		string GetName();
		JInputStream GetContent();
		void Close();
	}
}
