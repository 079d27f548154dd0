using System;
using System.Text;
using System.Xml;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using APSupport = global::BrileRix.Framework.Support;
using APIJIterator = global::BrileRix.Framework.Util.IJIterator;
using APIJList = global::BrileRix.Framework.Util.IJList;
using APIJMap = global::BrileRix.Framework.Util.IJMap;
using APIJCollection = global::BrileRix.Framework.Util.IJCollection;
using APJHashMap = global::BrileRix.Framework.Util.JHashMap;
using APJLinkedList = global::BrileRix.Framework.Util.JLinkedList;
using AP = global::BrileRix.System_Mappings;
using JavaString = global::BrileRix.System_Mappings.String;
using JavaStringBuilder = global::BrileRix.System_Mappings.StringBuilder;
using XMLUtils = global::BrileRix.Xmlaccess.Utils.XMLUtils;

namespace BrileRix.Awpx.Framework.Config {
	/// <summary>
	/// Application configuration.
	/// </summary>
	public class ApplicationConfig : ConfigBaseWithClass {

		/// <summary>
		/// Constant for an application element name.
		/// </summary>
		public const string XML_TAG_APPLICATION = "application";

		/// <summary>
		/// Constant for a module element name.
		/// </summary>
		public const string XML_TAG_MODULE = "module";

		/// <summary>
		/// Constant for an exception page handler attribute.
		/// </summary>
		public const string XML_ATTR_EXCEPTION_PAGE_HANDLER = "exceptionPageHandler";

		/// <summary>
		/// Constant for a trace attribute.
		/// </summary>
		public const string XML_ATTR_TRACE = "trace";

		/// <summary>
		/// Constant for a dump environment attribute.
		/// </summary>
		public const string XML_ATTR_ENVIRONMENT_DUMP = "environmentDump";

		/// <summary>
		/// Constant for a static root attribute.
		/// </summary>
		public const string XML_ATTR_STATIC_ROOT = "staticRoot";


		// Instance Variables.

		/// <summary>
		/// Should this application do tracing of pages executed.
		/// </summary>
		private bool DoTrace;

		/// <summary>
		/// Dump environment before and after a page execution?.
		/// </summary>
		private bool DoEnvironmentDump;

		/// <summary>
		/// Root context or URL to use for static resources.
		/// </summary>
		private string StaticRoot;

		/// <summary>
		/// Module classes registered for this application, in load order.
		/// </summary>
		private APIJList ModuleClasses;

		/// <summary>
		/// Module configurations by id.
		/// </summary>
		private APIJMap ModuleConfigs;


		/// <summary>
		/// The exception page to use.
		/// </summary>
		private Type ExceptionPageHandlerClass;


		/// <summary>
		/// The application driver context for this configuration instance.
		/// </summary>
		private AwpxRequestDriverContext DriverContext;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="context">The driver context for this configuration instance.</param>
		/// <param name="di">Source of this configuration.</param>
		/// <param name="el">XML element from which to construct this
		/// configuration.</param>
		public ApplicationConfig(AwpxRequestDriverContext context, BrileRix.Xmlaccess.DocumentInstance di, XmlElement el) : base(XML_TAG_APPLICATION, di, el, typeof(AwpxApplication)) {
			// Must run before the attribute parsing below, because it resets StaticRoot and
			// creates the module list that the loop fills.
			_AP_Init();
			DriverContext = context;

			// 
			// Get exception page handler. It is not necessary, so set it
			// to null if not found.
			// 
			String epClassName = el.GetAttribute(XML_ATTR_EXCEPTION_PAGE_HANDLER);

			// An absent attribute leaves the handler null; GetExceptionPageHandler then returns
			// null and ToString omits the attribute.
			if (epClassName != null && epClassName.Length > 0) {
				
				// 
				// Get the page class from the class name.
				// 
				try {
					ExceptionPageHandlerClass = BrileRix.Framework.Lang.ReflectionSupport.ClassForName(epClassName);
					
				} catch (Exception e) {
					// A named but unloadable handler class is fatal rather than silently ignored.
					throw AwpxFrameworkUtils.TranslateException(e);
					
				}
				
			}
			
			// 
			// Set trace to be the trace attribute or false if not found.
			// 
			DoTrace = GetBooleanAttribute(el, XML_ATTR_TRACE);

			// 
			// Dump the environment at final response time.
			// 
			DoEnvironmentDump = GetBooleanAttribute(el, XML_ATTR_ENVIRONMENT_DUMP);

			// GetAttribute returns an empty string when absent, so StaticRoot is never null after
			// this line.
			StaticRoot = el.GetAttribute(XML_ATTR_STATIC_ROOT);

			// 
			// Get module classes for this application.
			// 
			XmlElement[] moduleEls = GetChildren(el, XML_TAG_MODULE);

			// Modules keep document order in the list, which GetModuleClasses reports as the load
			// order.
			for (int i = 0; i < moduleEls.Length; i++) {

				// The class name is the module element's text content; an unloadable name aborts
				// the whole application configuration.
				try {
					(ModuleClasses as APIJCollection).Add(BrileRix.Framework.Lang.ReflectionSupport.ClassForName(GetStringValue(moduleEls[i])));

				} catch (Exception e) {
					throw AwpxFrameworkUtils.TranslateException(e);
					
				}

			}
			
			// 
			// Last, we always add the handler library module.
			// 
			(ModuleClasses as APIJCollection).Add(typeof(AwpxHandlerLibrary));

		}


		/// <summary>
		/// Get the request driver context for this configuration instance.
		/// </summary>
		/// <returns>The driver context for this configuration instance.</returns>
		public virtual AwpxRequestDriverContext GetRequestDriverContext() {
			return DriverContext;

		}


		/// <summary>
		/// Return the exception page class this application uses, or
		/// <code>null</code> if no exception page class is used.
		/// </summary>
		/// <returns>Exception page class.</returns>
		public virtual Type GetExceptionPageHandler() {
			return ExceptionPageHandlerClass;

		}

		
		/// <summary>
		/// Get the trace state of this application.
		/// </summary>
		/// <returns><code>true</code> if this application wants
		/// to do page execution tracing, <code>false</code> otherwise.</returns>
		public virtual bool GetTrace() {
			return DoTrace;

		}


		/// <summary>
		/// Should the environment dump at final response time.
		/// </summary>
		/// <returns>Return <code>true</code> if environment should be dumped
		/// at final response time, <code>false</code> otherwise.</returns>
		public virtual bool GetEnvironmentDump() {
			return DoEnvironmentDump;

		}

		
		/// <summary>
		/// Get the root context or URL for static resources.
		/// </summary>
		/// <returns>Root context or URL for static resources.</returns>
		public virtual string GetStaticRoot() {
			return StaticRoot;

		}


		/// <summary>
		/// Get the module classes this application has registered.
		/// </summary>
		/// <returns>Module classes this application has registered.</returns>
		public virtual Type[] GetModuleClasses() {
			// Always holds at least one entry, the handler library added by the constructor.
			return (Type[]) (ModuleClasses as APIJCollection).ToArray(new Type[] { });
			
		}


		/// <summary>
		/// Add a module configuration under its id.
		/// </summary>
		/// <param name="mc">Module configuration to add.</param>
		public virtual void AddModuleConfig(ModuleConfig mc) {
			// Keyed by id, so a second config with the same id replaces the first one.
			ModuleConfigs.Put(mc.GetId(), mc);
			
		}


		/// <summary>
		/// Return a module configuration matching a name
		/// <code>moduleName</code>.
		/// </summary>
		/// <param name="moduleName">Module name to return configuration
		/// for.</param>
		/// <returns>A module configurations matching <code>name</code>.
		/// <code>null</code> if no such module configuration was found.</returns>
		private ModuleConfig GetModuleConfig(string moduleName) {
			// Returns null both for an unknown module name and for a null name that has no entry.
			return (ModuleConfig) ModuleConfigs.Get(moduleName);

		}


		/// <summary>
		/// Get all module configurations.
		/// </summary>
		/// <returns>All module configurations this application has
		/// registered.</returns>
		public virtual ModuleConfig[] GetModuleConfigs() {
			// Order follows the hash map, not the order in which configs were added.
			return (ModuleConfig[]) ModuleConfigs.Values().ToArray(new ModuleConfig[] { });

		}


		/// <summary>
		/// Return String representation of this configuration using
		/// indentation string <code>indent</code>.
		/// </summary>
		/// <param name="indent">Identation string to prefix lines with.</param>
		/// <returns>String representation of this configuration.</returns>
		public override string ToString(string indent) {
			string cIndent = APSupport.ToString(indent) + APSupport.ToString(INDENT);
			
			StringBuilder sb = new StringBuilder(128);
			sb.Append(indent);
			sb.Append('<').Append(XML_TAG_APPLICATION).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_ID, GetId())).Append(' ');
			// Throws if the implementation class is null; the constructor defaults it to
			// AwpxApplication, but SetImplClass(null) would break this.
			sb.Append(AppendAttr(XML_ATTR_CLASS, GetImplClass().FullName)).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_TRACE, GetTrace())).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_ENVIRONMENT_DUMP, GetEnvironmentDump()));
			
			if (GetExceptionPageHandler() != null) {
				sb.Append(' ');
				sb.Append(AppendAttr(XML_ATTR_EXCEPTION_PAGE_HANDLER, GetExceptionPageHandler().FullName));
				
			}
			
			// Modules are not nested inside the element; ToFullString prints them after the
			// closing tag.
			sb.Append('>').Append(NEWLINE);
			
			sb.Append(indent).Append("</").Append(XML_TAG_APPLICATION).Append('>');

			return sb.ToString();

		}
		

		/// <summary>
		/// Return a full String representation of this application
		/// configuration, i.e. including module configs.
		/// </summary>
		/// <returns>Full string representation..</returns>
		public virtual string ToFullString() {
			return ToFullString("");

		}
		

		/// <summary>
		/// Return a full String representation of this application
		/// configuration, i.e. including module configs.
		/// </summary>
		/// <param name="indent">Identation string to prefix lines with.</param>
		/// <returns>Full string representation.</returns>
		public virtual string ToFullString(string indent) {
			StringBuilder sb = new StringBuilder(512);

			sb.Append(ToString(indent)).Append(NEWLINE);
			
			ModuleConfig[] moduleConfigs = GetModuleConfigs();

			for (int i = 0; i < moduleConfigs.Length; i++) {
				// Module configs are printed at the same indent as the application, not one level
				// deeper.
				sb.Append(moduleConfigs[i].ToString(indent)).Append(NEWLINE);
				
			}
			
			return sb.ToString();
			
		}
		

		/// <summary>
		/// Get a page configuration matching the page class <code>pageClass</code>.
		/// This will loop through all module configurations in order to find a page
		/// configuration matching the page class.
		/// </summary>
		/// <param name="pageClass">Page class to find page configuration for.</param>
		/// <returns>A page configuration matching the page
		/// class <code>pageClass</code> or <code>null</code> if no such page 
		/// configuration was found.</returns>
		public virtual PageConfig GetPageConfig(Type pageClass) {
			// 
			// Loop all module configs until we find a page configuration matching
			// the page class.
			// 
			for (APIJIterator i = ModuleConfigs.Values().Iterator(); i.HasNext(); ) {
				// The first module in hash map order that knows the class wins, so with duplicates
				// across modules the result is not tied to load order.
				PageConfig pc = ((ModuleConfig) i.Next()).GetPageConfig(pageClass);

				if (pc != null) {
					return pc;

				}
					
			}

			return null;

		}


		/// <summary>
		/// Get a page configuration matching the module name <code>moduleName</code>
		/// and page name <code>pageName</code>.
		/// </summary>
		/// <param name="moduleName">Module name of page configuration.</param>
		/// <param name="pageName">Name of page configuration.</param>
		/// <returns>A page configuration matching the module name
		/// <code>moduleName</code> and page name <code>pageName</code> or 
		/// <code>null</code> if no such page configuration was found.
		/// </returns>
		public virtual PageConfig GetPageConfig(string moduleName, string pageName) {
			ModuleConfig mc = GetModuleConfig(moduleName);

			if (mc != null) {
				// A known module that lacks the page still yields null, same as an unknown module.
				return mc.GetPageConfig(pageName);

			} else {
				return null;

			}

		}


		// 
		// Instance variable initializer.
		// 
		private void _AP_Init() {
			DoTrace = false;
			DoEnvironmentDump = false;
			// Starts as an empty string; the constructor overwrites it with the attribute value,
			// which is also "" when absent.
			StaticRoot = "";
			ModuleClasses = new APJLinkedList();
			ModuleConfigs = new APJHashMap();
			ExceptionPageHandlerClass = null;
			DriverContext = null;
			
		}


	}
	

}
