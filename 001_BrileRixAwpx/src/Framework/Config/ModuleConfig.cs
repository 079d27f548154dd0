/*
 * Keeps one module's page and formatter configurations and writes them out as nested XML-style
 * text. The constructor records the implementation type and throws if that type is not assignable
 * to AwpxModule. Pages keep the order they were added in and are found by a linear scan, while
 * formatters are keyed by id. Adding a page links it back to this module, and the page needs that
 * link to build its view path. ToString writes the module start tag, then every page, then every
 * formatter one indent deeper, then the end tag.
 */
using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Framework.Config {

/// <note>
/// Not localized; uses fixed locale.
/// </note>
public class ModuleConfig : ConfigBaseWithClass {

	public const string XML_TAG_MODULE = "module";

	/// <summary>
	/// Insertion-ordered list of pages, scanned from the front by both GetPageConfig overloads, so
	/// the first match wins.
	/// </summary>
	private IJList /* PageConfig */ PageConfigs = new JLinkedList();
	/// <summary>
	/// Formatters keyed by their id, so adding a second formatter with the same id replaces the
	/// first.
	/// </summary>
	private IJMap /* FormatterConfig */ FormatterConfigs = new JHashMap();

	public ModuleConfig(Type modImplClass) {
		SetImplClass(modImplClass);
		if (!typeof(BrileRix.Awpx.Page.AwpxModule).IsAssignableFrom(modImplClass)) {
			throw new ArgumentException("Module implementation class must inherit from AwpxModule");
		}
	}

	public virtual void AddPageConfig(PageConfig pc) {
		// The page's GetView reads this module's id through this link, so looking a page up by
		// name only works once the page has been added here.
		pc.SetModuleConfig(this);
		PageConfigs.Add(pc);
	}

	public virtual PageConfig[] GetPageConfigs() {
		return (PageConfig[]) PageConfigs.ToArray(new PageConfig[0]);
	}

	/// <summary>
	/// Matches by exact type equality against each page's implementation class and returns null
	/// when none matches.
	/// </summary>
	public virtual PageConfig GetPageConfig(Type className) {
		IJIterator iter = PageConfigs.Iterator();
		while (iter.HasNext()) {
			PageConfig pageConfig = (PageConfig) iter.Next();
			if (className.Equals(pageConfig.GetImplClass())) {
				return pageConfig;
			}
		}
		return null;
	}

	/// <summary>
	/// Compares against the normalized view from GetView, not the raw value, so in module "shop"
	/// the caller must pass "/shop/cart" rather than "cart". A null pageName throws on the Equals
	/// call.
	/// </summary>
	public virtual PageConfig GetPageConfig(String pageName) {
		IJIterator iter = PageConfigs.Iterator();
		while (iter.HasNext()) {
			PageConfig pageConfig = (PageConfig) iter.Next();
			if (pageName.Equals(pageConfig.GetView())) {
				return pageConfig;
			}
		}
		return null;
	}

	public virtual void AddFormatterConfig(FormatterConfig fc) {
		FormatterConfigs.Put(fc.GetId(), fc);
	}

	public virtual FormatterConfig[] GetFormatterConfigs() {
		return (FormatterConfig[]) FormatterConfigs.Values().ToArray(new FormatterConfig[0]);
	}

	public virtual FormatterConfig GetFormatterConfig(String name) {
		return (FormatterConfig) FormatterConfigs.Get(name);
	}

	public override String ToString(String indent) {
		String newIndent = indent + INDENT;
		StringBuilder sb = new StringBuilder(128);
		       sb.Append(indent);
		       sb.Append('<'); // do not translate
		       sb.Append(XML_TAG_MODULE); // do not translate
		       sb.Append(' ');
		       sb.Append(AppendAttr(XML_ATTR_ID, GetId()));
		       sb.Append(' ');
		       sb.Append(AppendAttr(XML_ATTR_CLASS, GetImplClass().FullName));
		       sb.Append('>');
		       sb.Append(NEWLINE);
		// Write out the page configurations.
		IJIterator iter = PageConfigs.Iterator();
		while (iter.HasNext()) {
			PageConfig pageConfig = (PageConfig) iter.Next();
			sb.Append(pageConfig.ToString(newIndent));
			sb.Append(NEWLINE);
		}
		// Write out the formatter configurations.
		iter = FormatterConfigs.Values().Iterator();
		while (iter.HasNext()) {
			FormatterConfig formatterConfig = (FormatterConfig) iter.Next();
			sb.Append(formatterConfig.ToString(newIndent));
			sb.Append(NEWLINE);
		}
		// Write out the end tag.
		       sb.Append(indent);
		       sb.Append("</"); // do not translate
		       sb.Append(XML_TAG_MODULE); // do not translate
		       sb.Append('>');
		return sb.ToString();
	}

}
}
