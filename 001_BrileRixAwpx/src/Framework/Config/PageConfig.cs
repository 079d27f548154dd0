using System;
using System.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework;

namespace BrileRix.Awpx.Framework.Config {

/// <note>
/// Not localized; uses fixed locale.
/// </note>
public class PageConfig : ConfigBaseWithClass {

	public const string XML_TAG_PAGE = "page";
	public const string XML_ATTR_ROOT = "root";
	public const string XML_ATTR_VIEW = "view";

	private IJList /* LocaleAliasConfig */ LocaleAliases = new JLinkedList();
	private ModuleConfig ModuleConfig;
	private String View;
	private bool Root;

	/// <summary>
	/// The page id is always the class's full name. A null alias array leaves the alias list empty.
	/// </summary>
	public PageConfig(Type pageClass, String view, bool root, LocaleAliasConfig[] localeAliasConfigs) {
		SetId(pageClass.FullName);
		SetImplClass(pageClass);
		this.View = view;
		this.Root = root;
		if (localeAliasConfigs != null) {
			for (int i = 0; i < localeAliasConfigs.Length; i++) {
				LocaleAliases.Add(localeAliasConfigs[i]);
			}
		}
	}

	public virtual bool IsRoot() {
		return Root;
	}

	public virtual void SetModuleConfig(ModuleConfig moduleConfig) {
		this.ModuleConfig = moduleConfig;
	}

	public virtual ModuleConfig GetModuleConfig() {
		return ModuleConfig;
	}

	/// <summary>
	/// Normalizes View to start with "/moduleId", working on one read of it and storing the result
	/// once, so later calls, and requests running at the same time, return the same view.
	/// With module "shop", "cart" becomes "/shop/cart", "/cart" becomes "/shop/cart", and
	/// "shopcart" becomes "/shopcart" because the prefix test is a plain string match. Needs the
	/// module config to be set.
	/// </summary>
	public virtual String GetView() {
		String view = View;
		if (view != null) {
			String moduleId = GetModuleConfig().GetId();
			if (view.StartsWith("/")) {
				if (! view.StartsWith("/" + (moduleId))) {
					view = "/" + (moduleId) + (view); // do not translate
				}
			} else {
				if (!view.StartsWith(moduleId)) {
					view = "/" + (moduleId) + "/" + (view); // do not translate
				} else {
					view = "/" + (view); // do not translate
				}
			}
			View = view;
		}
		return view;
	}

	public override String ToString(String indent) {
		String subIndent = indent + INDENT;
		StringBuilder sb = new StringBuilder(128);
		       sb.Append(indent);
		       sb.Append('<'); // do not translate
		       sb.Append(XML_TAG_PAGE); // do not translate
		       sb.Append(' ');
		       sb.Append(AppendAttr(XML_ATTR_ID, GetId()));
		       sb.Append(' ');
		// A page without a class still writes the class attribute, passing null to AppendAttr.
		if (GetImplClass() == null) {
			       sb.Append(AppendAttr(XML_ATTR_CLASS, null));
		} else {
			       sb.Append(AppendAttr(XML_ATTR_CLASS, GetImplClass().FullName));
		}
		       sb.Append(' ');
		       sb.Append(AppendAttr(XML_ATTR_ROOT, Root));
		       sb.Append('>');
		       sb.Append(NEWLINE);

		IJIterator iter = LocaleAliases.Iterator();
		while (iter.HasNext()) {
			LocaleAliasConfig pc = (LocaleAliasConfig) iter.Next();
			sb.Append(pc.ToString(subIndent));
			sb.Append(NEWLINE);
		}
		       sb.Append(indent);
		       sb.Append("</"); // do not translate
		       sb.Append(XML_TAG_PAGE); // do not translate
		       sb.Append('>');
		return sb.ToString();
	}

	/// <summary>
	/// Returns the name of the first alias in list order that fits, or null. An empty language
	/// never matches. An empty country or variant on either side acts as a wildcard, so list order
	/// decides between more and less specific entries. Arguments must be non-null.
	/// </summary>
	public virtual String GetLocaleAlias(String language, String country, String variant) {
		String alias = null;
		// Check if a page alias exists for our locale.
		if (language.Length > 0) {
			IJIterator iter = LocaleAliases.Iterator();
			while (iter.HasNext()) {
				LocaleAliasConfig aliasConfig = (LocaleAliasConfig) iter.Next();
				if (!language.Equals(aliasConfig.GetLanguage())) {
					continue;
				}
				String localeCountry = aliasConfig.GetCountry();
				// Matching stops at the first wildcard country, so the variant is then ignored.
				if (country.Length == 0 || localeCountry.Length == 0) {
					alias = aliasConfig.GetName();
					break;
				} else if (!country.Equals(localeCountry)) {
					continue;
				}
				String localeVariant = aliasConfig.GetVariant();
				if (variant.Length == 0 || localeVariant.Length == 0) {
					alias = aliasConfig.GetName();
					break;
				} else if (variant.Equals(localeVariant)) {
					alias = aliasConfig.GetName();
					break;
				}
			}
		}
		return alias;
	}

}
}
