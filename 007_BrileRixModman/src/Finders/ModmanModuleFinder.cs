/*
 * Declares a named source that adds found module descriptions to a collection.
 */
using BrileRix.Framework.Util;
namespace BrileRix.Modman.Finders
{
	public interface ModmanModuleFinder
	{
		string GetSourceName();
		void FindModules( IJCollection/* <ModuleDesc> */ found);
	}
}
