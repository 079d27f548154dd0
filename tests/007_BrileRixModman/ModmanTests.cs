/*
 * Tests the module manager. It covers loading module lists from XML, creating modules by class
 * name, calling Initialize, InitializationComplete and Destroy in order, and choosing among
 * modules by features, capabilities, constraints, priority and version. RecordingModule subclasses
 * log each lifecycle call into one static list, which each test clears before it starts.
 * ListBackplane feeds one list string to the backplane through a container and runs the start-up
 * steps in order. StartFeature wraps the given modules in one selected feature and returns which
 * modules were initialized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Modman;
using BrileRix.Modman.Finders;
using BrileRix.Modman.Model;
using BrileRix.Wsutility.Messaging.Packagings.Dime.Wse;
using BrileRix.Wsutility.Wsclient.Http;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Utils;
using Xunit;

namespace BrileRix.Tests.Modman {
	/// <summary>Records the lifecycle calls Modman makes on the modules it creates.</summary>
	public class RecordingModule : ModmanModule {
		/// <summary>
		/// Static, so every module of every subclass appends to one list, and the class name in
		/// each entry tells which module made the call.
		/// </summary>
		public static readonly List<string> Events = new List<string>();

		public void Initialize(ModmanBackplane bp) {
			Events.Add(GetType().Name + ".Initialize");
		}

		public void InitializationComplete(ModmanBackplane bp) {
			Events.Add(GetType().Name + ".InitializationComplete");
		}

		public void Destroy(ModmanBackplane bp) {
			Events.Add(GetType().Name + ".Destroy");
		}
	}

	public class FileStoreModule : RecordingModule { }
	public class DbStoreModule : RecordingModule { }
	public class ReporterModule : RecordingModule { }
	public class AuditorModule : RecordingModule { }

	/// <summary>A backplane whose container finds one module list given as text.</summary>
	internal class ListBackplane : ModmanBackplane {
		/// <summary>
		/// Runtime module checks are turned off, and the only finder is a stream finder over the
		/// list text encoded as UTF-8.
		/// </summary>
		private class Container : ModmanContainer {
			private readonly string m_list;

			internal Container(string list) {
				m_list = list;
			}

			public bool AllowRuntimeModuleChecks() {
				return false;
			}

			public void AddContainerModuleFinders(ModelLoader loader, ErrorList errs) {
				StreamModuleFinder finder = new StreamModuleFinder();
				finder.AddModuleStream("test list", new JByteArrayInputStream(Encoding.UTF8.GetBytes(m_list)));
				loader.AddModuleFinder(finder);
			}
		}

		internal ListBackplane(string list) : base(new Container(list)) {
		}

		/// <summary>
		/// Descriptions are loaded before modules are created, and all modules are initialized
		/// before any completion call, which gives the event order the lifecycle test expects.
		/// Errors are collected in the returned list rather than thrown.
		/// </summary>
		internal ErrorList Start() {
			ErrorList errs = ErrorList.Create();
			LoadDescriptions(errs);
			CreateModules(errs);
			InitializeModules();
			InitializeModulesComplete();
			return errs;
		}

		internal void Stop() {
			DestroyModules();
		}
	}

	public class ModmanTests {
		private const string HEAD = "<ap:backplaneConfiguration xmlns:ap='http://namespace.brilerix.com/amf' targetNamespace='urn:test:modules'>";
		private const string TAIL = "</ap:backplaneConfiguration>";

		/// <summary>
		/// The class element holds an assembly-qualified type name, namespace plus class followed
		/// by the test assembly, so that Modman can create the module from it.
		/// </summary>
		private static string Module(string name, string klass, string body) {
			return "<ap:module name='" + name + "' version='1.0'>" + body
				+ "<ap:class>BrileRix.Tests.Modman." + klass + ", BrileRix.Tests</ap:class></ap:module>";
		}

		[Fact]
		public void FindsTheModuleListOfTheAssembly() {
			ModelLoader loader = new ModelLoader();
			// The finder reads the module-list resource from the assembly that contains
			// ModmanBackplane.
			loader.AddModuleFinder(new ServicesResourceModuleFinder(ModelLoader.RESOURCE_NAME, typeof(ModmanBackplane)));
			loader.LoadModuleFiles(ErrorList.Create());

			List<string> classes = new List<string>();
			for (IJIterator i = loader.GetAllModules().Iterator(); i.HasNext();)
				classes.Add(((ModuleDesc) i.Next()).GetImplementingClass());
			// The shipped list must contain the SOAP module and keep the SOAP, HTTP, web request
			// and DIME packaging modules in that order.
			int soap = classes.IndexOf(typeof(SOAPModule).FullName);
			Assert.True(soap >= 0);
			Assert.True(soap < classes.IndexOf(typeof(HTTPModule).FullName));
			Assert.True(classes.IndexOf(typeof(HTTPModule).FullName) < classes.IndexOf(typeof(WebRequestModule).FullName));
			Assert.True(classes.IndexOf(typeof(WebRequestModule).FullName) < classes.IndexOf(typeof(WseDimePackagingProtocol).FullName));
		}

		[Fact]
		public void CreatesInitializesAndDestroysModulesInListOrder() {
			RecordingModule.Events.Clear();
			ListBackplane bp = new ListBackplane(HEAD + Module("Files", "FileStoreModule", "")
				+ Module("Reports", "ReporterModule", "") + TAIL);

			Assert.False(bp.Start().HasErrors());
			bp.Stop();

			// Each phase runs over all modules in list order before the next phase starts, and
			// destruction follows list order too.
			Assert.Equal(new[] {
				"FileStoreModule.Initialize", "ReporterModule.Initialize",
				"FileStoreModule.InitializationComplete", "ReporterModule.InitializationComplete",
				"FileStoreModule.Destroy", "ReporterModule.Destroy" }, RecordingModule.Events);
		}

		[Fact]
		public void ConstraintsOfASelectedFeatureKeepTheBestModulesAndDropTheUnmet() {
			RecordingModule.Events.Clear();
			string storage = "<ap:capability name='storage' version='1.0'/>";
			ListBackplane bp = new ListBackplane(HEAD
				+ Module("FileStore", "FileStoreModule", storage)
				+ Module("DbStore", "DbStoreModule", storage).Replace("version='1.0'>", "version='1.0' priority='20'>")
				+ Module("Reporter", "ReporterModule", "<ap:constraint set='modules' test=\"hasCapability('storage')\" count='1'/>")
				+ Module("Auditor", "AuditorModule", "<ap:constraint set='modules' test=\"hasName('Vault')\"/>")
				+ "<ap:feature name='server' version='1.0'>"
				+ "<ap:module include='FileStore' version='1.0'/><ap:module include='DbStore' version='1.0'/>"
				+ "<ap:module include='Reporter' version='1.0'/><ap:module include='Auditor' version='1.0'/>"
				+ "</ap:feature>"
				+ "<ap:featureSelection name='server' version='1.0'/>" + TAIL);

			// Start reports no errors even though two of the four modules are left out.
			Assert.False(bp.Start().HasErrors());

			Assert.Contains("DbStoreModule.Initialize", RecordingModule.Events);
			Assert.Contains("ReporterModule.Initialize", RecordingModule.Events);
			Assert.DoesNotContain("FileStoreModule.Initialize", RecordingModule.Events);
			Assert.DoesNotContain("AuditorModule.Initialize", RecordingModule.Events);
		}

		/// <summary>Starts a list whose one selected feature includes every module given, each at its version.</summary>
		private static List<string> StartFeature(params string[] modules) {
			RecordingModule.Events.Clear();
			StringBuilder list = new StringBuilder(HEAD), feature = new StringBuilder("<ap:feature name='server' version='1.0'>");
			foreach (string m in modules) {
				list.Append(m);
				// For a module string such as "<ap:module name='Store' version='1.0'>…", splitting
				// on the quote gives Store at index 1 and 1.0 at index 3. The include therefore
				// names that module at that version.
				feature.Append("<ap:module include='" + m.Split('\'')[1] + "' version='" + m.Split('\'')[3] + "'/>");
			}
			ListBackplane bp = new ListBackplane(list + feature.ToString() + "</ap:feature><ap:featureSelection name='server' version='1.0'/>" + TAIL);
			Assert.False(bp.Start().HasErrors());
			return RecordingModule.Events.FindAll(e => e.EndsWith(".Initialize"));
		}

		private static string Version(string module, string version) {
			// Replaces the module's version attribute. Passing "1.0' priority='20" slips a
			// priority attribute in as well, and the version is still found at split index 3.
			return module.Replace("version='1.0'>", "version='" + version + "'>");
		}

		[Fact]
		public void OfTwoVersionsOfAModuleTheHigherPriorityThenTheHigherVersionIsKept() {
			string store = "<ap:capability name='store' version='1.0'/>";
			// The priority decides, whatever the name (which sets the order the two are compared in).
			foreach (string name in new[] { "Store", "Sec", "B" })
				Assert.Equal(new List<string> { "FileStoreModule.Initialize" }, StartFeature(
					Version(Module(name, "FileStoreModule", store), "1.0' priority='20"),
					Version(Module(name, "DbStoreModule", store), "2.0' priority='10")));
			// With equal priorities the higher version, also when it declares no capability.
			Assert.Equal(new List<string> { "DbStoreModule.Initialize", "ReporterModule.Initialize" }, StartFeature(
				Module("Cache", "FileStoreModule", store), Version(Module("Cache", "DbStoreModule", ""), "2.0"),
				Module("Other", "ReporterModule", "")));
		}

		[Fact]
		public void ConstraintsSettleOverPassesThatEachChangeOneModule() {
			// Pass 1 drops Store 1.0, pass 2 the user of its capability, pass 3 changes nothing.
			List<string> started = StartFeature(Module("Store", "FileStoreModule", "<ap:capability name='store' version='1.0'/>"),
				Version(Module("Store", "DbStoreModule", "<ap:capability name='store2' version='1.0'/>"), "2.0"),
				Module("User", "ReporterModule", "<ap:constraint set='modules' test=\"hasCapability('store')\" count='1'/>"),
				Module("Other", "AuditorModule", ""));
			// Sorted because the test checks which modules start, not the order they start in.
			started.Sort();
			Assert.Equal(new List<string> { "AuditorModule.Initialize", "DbStoreModule.Initialize" }, started);
		}

		[Fact]
		public void ARefusedSelectionLeavesTheSelectedEntityAsItWas() {
			StreamModuleFinder finder = new StreamModuleFinder();
			finder.AddModuleStream("test list", new JByteArrayInputStream(Encoding.UTF8.GetBytes(HEAD + Module("Files", "FileStoreModule", "")
				+ "<ap:feature name='server' version='1.0'><ap:module include='Files' version='1.0'/></ap:feature>"
				+ "<ap:feature name='hidden' version='1.0' visible='false'/>" + TAIL)));
			ModelLoader loader = new ModelLoader();
			loader.AddModuleFinder(finder);
			ErrorList errs = ErrorList.Create();
			loader.LoadModuleFiles(errs);
			// The version 1.0 is parsed once and used to look up both features in the list's
			// target namespace.
			BrileRix.Modman.Model.Version version = BrileRix.Modman.Model.Version.CreateFromString("1.0", errs);
			FeatureDesc server = loader.FindFeature(new BrileRix.Xmlaccess.Xml.QName("urn:test:modules", "server"), version);
			FeatureDesc hidden = loader.FindFeature(new BrileRix.Xmlaccess.Xml.QName("urn:test:modules", "hidden"), version);
			Selection sel = new Selection(errs);

			server.Select(true, sel);
			// The hidden feature (visible false) can't be selected, and the failed attempt must
			// leave the earlier selection in place.
			Assert.Throws<ArgumentException>(() => hidden.Select(true, sel));

			Assert.Same(server, sel.GetSelected());
			Assert.False(hidden.IsSelected());
		}

		[Fact]
		public void ReportsAModuleWhoseClassDoesNotExist() {
			RecordingModule.Events.Clear();
			// Ghost comes first in the list, so its failure must not stop the Files module after
			// it from being created.
			ListBackplane bp = new ListBackplane(HEAD + Module("Ghost", "NoSuchModule", "")
				+ Module("Files", "FileStoreModule", "") + TAIL);

			ErrorList errs = bp.Start();

			Assert.True(errs.HasErrors());
			// The error names the missing class, while the module whose class exists still gets
			// its Initialize and completion calls.
			Assert.Contains("NoSuchModule", errs.ToString());
			Assert.Equal(new[] { "FileStoreModule.Initialize", "FileStoreModule.InitializationComplete" }, RecordingModule.Events);
		}
	}
}
