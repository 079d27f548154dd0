/*
 * Runs a backplane over an inner container whose only finder reads the resource
 * "com.brilerix.modules.xml" through a given load context Type. Initialize uses a new ErrorList,
 * then loads, creates (selecting all when nothing is selected), initializes and completes the
 * modules in that order. Any collected errors are printed to the error stream and thrown as
 * InvalidOperationException.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using ErrorList = BrileRix.Xmlaccess.Utils.ErrorList;

namespace BrileRix.Modman
{

	public class SimpleModmanBackplane : ModmanBackplane
	{
    
         	internal sealed class SimpleContainer : ModmanContainer
		{
			internal Type LoadContext;
			internal bool AllowChecks;
            
			public bool AllowRuntimeModuleChecks()
			{
				return AllowChecks;
			}
            
			public void AddContainerModuleFinders( ModelLoader loader,  ErrorList errs)
			{
				// A new finder is registered on every call, using the stored load context.
				BrileRix.Modman.Finders.ModmanModuleFinder mcf = new BrileRix.Modman.Finders.ServicesResourceModuleFinder("com.brilerix.modules.xml", LoadContext);
				loader.AddModuleFinder(mcf);
			}
		}
        
        
		private SimpleContainer Container;
		private ErrorList Errors;
		public SimpleModmanBackplane( Type loadContext):base(new SimpleContainer())
		{
			// The base constructor received a SimpleContainer, so this cast succeeds.
			Container = (SimpleContainer) M_basicContainer;
			Container.LoadContext = loadContext;
		}
        
		public virtual SimpleModmanBackplane Initialize()
		{
			Errors = ErrorList.Create();
			LoadDescriptions(Errors);
			CreateModules(Errors);
			InitializeModules();
			InitializeModulesComplete();
			// Errors are checked only after every step has run, so modules are already initialized
			// when the exception is thrown.
			if (Errors.HasErrors())
			{
				string errStr = "Modman has encountered errors while initializing: " + Support.ToString(JSystem.GetProperty("line.separator")) + Support.ToString(Errors.ToString(false));
				JSystem.Err.Println(errStr);
				throw new System.InvalidOperationException(errStr);
			}
			return this;
		}
        
        
		public virtual SimpleModmanBackplane Initialize( bool allowChecks)
		{
			// Sets the flag AllowRuntimeModuleChecks reports, before initialization runs.
			Container.AllowChecks = allowChecks;
			return Initialize();
		}
        
        
		/// <summary>
		/// Null until Initialize has run.
		/// </summary>
		public virtual ErrorList GetErrorList()
		{
			return Errors;
		}
        
	}
}
