/*
 * Runs the application-level lifecycle and owns the pool of module instances. The application id
 * comes from its ApplicationConfig. PerformInit first initializes any modules already pooled. It
 * then creates one module per configured class, hands it the request driver context, initializes
 * it, and registers it with both the config and the pool before calling the Init hook.
 * PerformDestroy destroys the pooled modules before calling Destroy. The Dump methods describe the
 * application and its modules as plain text or HTML.
 */
using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Config;

namespace BrileRix.Awpx.Framework.Controller {

/// <note>
/// Not localized; uses fixed locale.
/// </note>
public class ApplicationBase : Configurable {

	/// <summary>
	/// Set only in InitFromConfig from the config's id, so it stays null until then.
	/// </summary>
	private String Id;
	private String StaticRoot;
	/// <summary>
	/// Source of module lookup, ids and dump output, filled during PerformInit.
	/// </summary>
	private ModulePool ModulePool;

	public ApplicationBase() : base() {
		ModulePool = new ModulePool();
	}

	public virtual ApplicationConfig GetApplicationConfig() {
		return (ApplicationConfig) GetConfig();
	}

	public virtual AwpxRequestDriverContext GetRequestDriverContext() {
		return GetApplicationConfig().GetRequestDriverContext();
	}

	/// <summary>
	/// Keeps the base's config storage first, so GetApplicationConfig works afterwards.
	/// </summary>
	internal override void InitFromConfig(ConfigBase config) {
		base.InitFromConfig(config);
		ApplicationConfig appConfig = (ApplicationConfig) config;
		Id = appConfig.GetId();
	}

	// ---------- handling of lifecycle

	internal virtual void PerformInit() {
		LogEntry("performInit()", null);

		ModuleBase[] modules = ModulePool.GetModules();
		for (int i = 0; i < modules.Length; ++i) {
			modules[i].PerformInit();
		}

		Type[] classNames = GetApplicationConfig().GetModuleClasses();
		for (int i = 0; i < classNames.Length; ++i) {
			// Passing a null config makes Instance skip logger setup and log the entry without an
			// id.
			ModuleBase m = (ModuleBase) Instance(classNames[i], null);
			// Set before PerformInit so the module already has the context while it initializes.
			m.SetRequestDriverContext(GetRequestDriverContext());
			
			m.PerformInit();
			// The module's config is registered only after its own PerformInit has run, and the
			// module is then pooled under its id.
			GetApplicationConfig().AddModuleConfig(m.GetModuleConfig());
			ModulePool.Put(m);
		}
		// The user callback runs after every configured module has been initialized and pooled.
		Init(); // user-defined callback
		LogExit("performInit()");
	}

	internal virtual void PerformDestroy() {
		LogEntry("performDestroy()", "Id=" + GetId());
		ModuleBase[] modules = ModulePool.GetModules();
		for (int i = 0; i < modules.Length; ++i) {
			modules[i].PerformDestroy();
		}
		// The application's Destroy hook runs only after every pooled module has been destroyed.
		Destroy();
		LogExit("performDestroy()");
	}
	// ---------- end of lifecycle

	public virtual String GetStaticRoot() {
		return StaticRoot;
	}

	public virtual void SetStaticRoot(String value) {
		this.StaticRoot = value;
	}

	public virtual String GetId() {
		return Id;
	}

	public virtual String[] GetModuleIds() {
		return ModulePool.GetIds();
	}

	public virtual ModuleBase GetModule(String moduleId) {
		return ModulePool.Get(moduleId);
	}

	public virtual String GetModuleIdsAsString() {
		return ModulePool.GetIdsAsString();
	}

	internal virtual String HtmlDump(AwpxRequestContext context) {
		return Dump(context, true);
	}

	internal virtual String StringDump(AwpxRequestContext context) {
		return Dump(context, false);
	}

	/// <summary>
	/// With no request context the HTML dump has no per-module links.
	/// </summary>
	internal virtual String HtmlDump() {
		return Dump(null, true);
	}

	internal virtual String StringDump() {
		return Dump(null, false);
	}

	private String Dump(AwpxRequestContext context, bool htmlFormat) {
		StringBuilder buf = new StringBuilder();
		AwpxFrameworkUtils.OpenSection(buf, "Application", htmlFormat);

		AwpxFrameworkUtils.Append(buf, "application ID", Id, htmlFormat);

		AwpxFrameworkUtils.CloseSection(buf, htmlFormat);

		ModuleBase[] modules = ModulePool.GetModules();
		AwpxFrameworkUtils.OpenSection(buf, "Modules", htmlFormat);
		for (int i = 0; i < modules.Length; i++) {
			// Each module is written with htmlFormat false, so its entry is plain text, which the
			// HTML branch wraps in xmp tags.
			AwpxFrameworkUtils.Append(buf, modules[i].GetId(), modules[i], false);
			// Closes the xmp block to add a link and reopens it afterwards. With application path
			// "/app" and module "shop" the link is
			// "/app/shop/awpxModuleInfo.xhtml?awpxModuleInfo=1".
			if (htmlFormat && context != null) {
				buf.Append("</xmp>\n")
					.Append("&nbsp;&nbsp;&nbsp;&nbsp;(<a href=\"")
					.Append(context.GetApplicationPath())
					.Append("/")
					.Append(modules[i].GetId())
					.Append("/")
					.Append("awpxModuleInfo")
					.Append(".xhtml?")
					.Append("awpxModuleInfo")
					.Append("=1")
					.Append("\">more info</a>)")
					.Append("\n<xmp>");
			}
		}
		AwpxFrameworkUtils.CloseSection(buf, htmlFormat);

		return buf.ToString();
	}
	// The user of Application may choose to override this.
	public override String ToString() {
		// Gives the plain-text dump without request context.
		return StringDump();
	}
}
}
