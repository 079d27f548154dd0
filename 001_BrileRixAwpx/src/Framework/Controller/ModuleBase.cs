using System;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.Util.Text;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Awpx.Framework.Common;

namespace BrileRix.Awpx.Framework.Controller {

/// <summary>
/// A module of the application: its id, its pages and formatters (its ModuleConfig), its texts
/// (bundle "properties.&lt;id&gt;") and its help strings (bundle "properties.&lt;id&gt;.help").
/// A subclass declares its pages in Init with DefinePage or AddPageConfig.
/// </summary>
public class ModuleBase : Configurable {

	public const string PAGE_SUFFIX_PAGE_HANDLER = "PageHandler";
	public const string PAGE_SUFFIX_HANDLER = "Handler";
	public const string HELP_KEY_DEFAULT_PAGE = "helpArea_defaultPage";
	public const string HELP_KEY_DEFAULT_MAP_ID = "helpArea_defaultMapId";
	public const string HELP_KEY_BASE_URL = "helpArea_baseUrl";

	private AwpxRequestDriverContext RequestDriverContext;
	private IJMap TextManagers = new JHashMap();
	private IJMap HelpManagers = new JHashMap();

	public ModuleBase() : base() {
	}

	/// <summary>
	/// A module made without a configuration gets its own, named after its class until SetId.
	/// </summary>
	internal override void InitFromConfig(ConfigBase config) {
		if (config == null) {
			config = new ModuleConfig(GetType());
			config.SetId(GetType().Name);
		}
		base.InitFromConfig(config);
	}

	public virtual ModuleConfig GetModuleConfig() {
		return (ModuleConfig) GetConfig();
	}

	internal virtual void PerformInit() {
		LogEntry("performInit()", null);
		Init(); // user-defined callback
		LogExit("performInit()");
	}

	internal virtual void PerformDestroy() {
		LogEntry("performDestroy()", "Id=" + GetId());
		Destroy();
		LogExit("performDestroy()");
	}

	public virtual String GetId() {
		return GetModuleConfig().GetId();
	}

	public virtual void SetId(String id) {
		GetModuleConfig().SetId(id);
	}

	public virtual AwpxRequestDriverContext GetRequestDriverContext() {
		return RequestDriverContext;
	}

	public virtual void SetRequestDriverContext(AwpxRequestDriverContext context) {
		RequestDriverContext = context;
	}

	public virtual void AddPageConfig(PageConfig pageConfig) {
		GetModuleConfig().AddPageConfig(pageConfig);
	}

	public virtual void AddFormatterConfig(FormatterConfig formatterConfig) {
		GetModuleConfig().AddFormatterConfig(formatterConfig);
	}

	public virtual void DefinePage(String dir, Type pageHandlerClass) {
		DefinePage(dir, pageHandlerClass, false);
	}

	/// <summary>
	/// The view is dir/&lt;class name less "PageHandler" or "Handler"&gt;.xhtml, e.g. "ws" and
	/// WsExcelPageHandler give "ws/WsExcel.xhtml". Only a root page is reached by URL.
	/// </summary>
	public virtual void DefinePage(String dir, Type pageHandlerClass, bool root) {
		String name = pageHandlerClass.Name;
		if (name.EndsWith(PAGE_SUFFIX_PAGE_HANDLER) && name.Length > PAGE_SUFFIX_PAGE_HANDLER.Length) {
			name = name.Substring(0, name.Length - PAGE_SUFFIX_PAGE_HANDLER.Length);
		} else if (name.EndsWith(PAGE_SUFFIX_HANDLER) && name.Length > PAGE_SUFFIX_HANDLER.Length) {
			name = name.Substring(0, name.Length - PAGE_SUFFIX_HANDLER.Length);
		}
		String view = (dir == null || dir.Length == 0) ? name : dir + "/" + name;
		AddPageConfig(new AwpxPageConfig(pageHandlerClass, view + ".xhtml", root));
	}

	/// <summary>
	/// One TextManager per locale, for the bundle "properties.&lt;module id&gt;"; the keys it
	/// lacks are looked up in the framework's texts.
	/// </summary>
	public virtual TextManager GetTextManager(AwpxRequestContext rc) {
		return GetManager(TextManagers, "properties", GetId(), rc, rc.GetTextManager());
	}

	private TextManager GetHelpManager(AwpxRequestContext rc) {
		return GetManager(HelpManagers, "properties." + GetId(), "help", rc, null);
	}

	private TextManager GetManager(IJMap cache, String @base, String domain, AwpxRequestContext rc, TextManager parent) {
		JLocale locale = rc.GetLocale();
		lock (cache) {
			TextManager tm = (TextManager) cache.Get(locale.ToString());
			if (tm == null) {
				tm = TextManager.GetTextManager(@base, domain, locale, parent, GetType());
				cache.Put(locale.ToString(), tm);
			}
			return tm;
		}
	}

	/// <summary>
	/// Help is available when the module's help names a default page.
	/// </summary>
	public virtual bool IsHelpAvailable(AwpxRequestContext rc) {
		return GetDefaultHelpPage(rc) != null;
	}

	/// <summary>
	/// Returns the help entry for the key (a page view, a page handler id or a help key), or null.
	/// </summary>
	public virtual String GetHelpString(String key, AwpxRequestContext rc) {
		if (key == null) {
			return null;
		}
		try {
			return GetHelpManager(rc).GetString(key);
		} catch (JMissingResourceException) {
			return null;
		}
	}

	public virtual String GetDefaultHelpPage(AwpxRequestContext rc) {
		return GetHelpString(HELP_KEY_DEFAULT_PAGE, rc);
	}

	public virtual String GetDefaultRoboHelpMapId(AwpxRequestContext rc) {
		return GetHelpString(HELP_KEY_DEFAULT_MAP_ID, rc);
	}

	public virtual String GetHelpBaseUrl(AwpxRequestContext rc) {
		return GetHelpString(HELP_KEY_BASE_URL, rc);
	}

	internal virtual String HtmlDump(AwpxRequestContext context) {
		System.Text.StringBuilder buf = new System.Text.StringBuilder();
		AwpxFrameworkUtils.OpenSection(buf, "Module", true);
		AwpxFrameworkUtils.Append(buf, "module ID", GetId(), true);
		AwpxFrameworkUtils.Append(buf, "configuration", GetModuleConfig().ToString(""), true);
		AwpxFrameworkUtils.CloseSection(buf, true);
		return buf.ToString();
	}

	public override String ToString() {
		return GetModuleConfig().ToString("");
	}
}
}
