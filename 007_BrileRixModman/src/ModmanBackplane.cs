/*
 * Drives the module lifecycle for one container. LoadDescriptions builds a ModelLoader that holds
 * the container's finders plus any static test files. CreateModules replays selections into a
 * Selection, picks descriptions and loads each into a ModmanModule, appending any test modules.
 * InitializeModules, InitializeModulesComplete and DestroyModules then call each module in list
 * order. The calls must run in that order: CreateModules needs the loader made by LoadDescriptions
 * and discards it, and the later steps iterate the M_modules list it fills.
 */
using BrileRix.Framework.Util;
using BrileRix.Modman.Finders;
using BrileRix.Modman.Model;
using BrileRix.Xmlaccess.Utils;
using LogLevel = BrileRix.Logging.Level;
using Logger = BrileRix.Logging.Logger;
namespace BrileRix.Modman
{
	public class ModmanBackplane
	{
		private static readonly string CLASS_NAME = Package.NAME + ".ModmanBackplane";
		private static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
		/// <summary>
		/// Static, so files added here are shared by every backplane whose LoadDescriptions runs
		/// afterwards.
		/// </summary>
		private static FileModuleFinder M_testFiles = null;
		protected internal ModmanContainer M_basicContainer;
		private ModelLoader M_loader;
		private JArrayList/* <ModuleDesc> */ M_moduleDescs;
		protected internal JArrayList/* <ModmanModule> */ M_modules;
		protected internal JArrayList/* <ModmanModule> */ M_testModules;
		public ModmanBackplane( ModmanContainer container)
		{
			M_basicContainer = container;
		}
		public static void AddTestModuleFile(string filename)
		{
			if (M_testFiles == null)
				M_testFiles = new FileModuleFinder();
			M_testFiles.AddModuleFile(filename);
		}
		/// <summary>
		/// Modules accumulate across calls; they are included only if added before CreateModules
		/// runs.
		/// </summary>
		public virtual void AddTestModules( ModmanModule[] mods)
		{
			if (M_testModules == null)
				M_testModules = new JArrayList();
			M_testModules.EnsureCapacity(mods.Length + M_testModules.Size());
			for (int i = 0, n = mods.Length; i < n; i++)
				M_testModules.Add(mods[i]);
		}
		protected internal virtual void LoadDescriptions( ErrorList errs)
		{
			// A fresh loader on each call; the container's finders are registered before the test
			// file finder.
			M_loader = new ModelLoader(this);
			M_basicContainer.AddContainerModuleFinders(M_loader, errs);
			if (M_testFiles != null)
				M_loader.AddModuleFinder(M_testFiles);
			M_loader.LoadModuleFiles(errs);
		}
		protected internal virtual void CreateModules( ErrorList errs)
		{
			CreateModules(errs, true);
		}
		protected internal virtual void CreateModules( ErrorList errs, bool defaultSelectAll)
		{
			Selection sel = new Selection(errs);
			M_loader.ReplaySelections(sel);
			M_moduleDescs = new JArrayList();
			// If any modules are selected, only those are used; with none selected, all modules
			// are used when defaultSelectAll is true, otherwise none, leaving only test modules.
			IJList selected = M_loader.GetSelectedModules();
			if (selected.Size() > 0)
				M_moduleDescs.AddAll(M_loader.GetSelectedModules());
			else if (defaultSelectAll)
				M_moduleDescs.AddAll(M_loader.GetAllModules());
			// The loader is dropped here, so calling CreateModules again without a new
			// LoadDescriptions fails on the null loader.
			M_loader = null;
			M_modules = new JArrayList();
			for( IJIterator iter = M_moduleDescs.Iterator(); iter.HasNext(); )
			{
				ModuleDesc desc = (ModuleDesc) iter.Next();
				ModmanModule mod = desc.Load(errs);
				// Descriptions whose Load returns null are skipped rather than added.
				if (mod != null)
					M_modules.Add(mod);
			}
			// Test modules go after loaded ones, so they are initialized and destroyed after them.
			if (M_testModules != null)
				M_modules.AddAll(M_testModules);
		}
		protected internal virtual void InitializeModules()
		{
			// The level is checked once, so no log arguments are built per module when FINEST is
			// off.
			bool doLogging = Logger.IsLoggable(LogLevel.FINEST);
			for( IJIterator iter = M_modules.Iterator(); iter.HasNext(); )
			{
				ModmanModule mod = (ModmanModule) iter.Next();
				if (doLogging)
				{
					Logger.Log(LogLevel.FINEST, "Initializing module {0}", new object[]{
						mod.GetType().FullName
					});

				}
				mod.Initialize(this);
			}
		}
		protected internal virtual void InitializeModulesComplete()
		{
			for( IJIterator iter = M_modules.Iterator(); iter.HasNext(); )
			{
				ModmanModule mod = (ModmanModule) iter.Next();
				mod.InitializationComplete(this);
			}
			// Descriptions are released once every module has completed initialization.
			M_moduleDescs = null;
		}
		/// <summary>
		/// Modules are destroyed in the same order they were initialized, not reversed.
		/// </summary>
		protected internal virtual void DestroyModules()
		{
			bool doLogging = Logger.IsLoggable(LogLevel.FINEST);
			for( IJIterator iter = M_modules.Iterator(); iter.HasNext(); )
			{
				ModmanModule mod = (ModmanModule) iter.Next();
				if (doLogging)
				{
					Logger.Log(LogLevel.FINEST, "Destroying module {0}", new object[]{
						mod.GetType().FullName
					});

				}
				mod.Destroy(this);
			}
		}
	}
}
