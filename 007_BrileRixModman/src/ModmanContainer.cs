/*
 * Declares host hooks: runtime module check permission and registering loader finders.
 */
using BrileRix.Xmlaccess.Utils;
namespace BrileRix.Modman
{
	public interface  ModmanContainer
	{
		bool AllowRuntimeModuleChecks();
		void AddContainerModuleFinders( ModelLoader loader,  ErrorList errs);
	}
}
