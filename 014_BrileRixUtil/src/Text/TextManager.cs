/*
 * Builds chains of localized message sources and formats messages from them. The factory methods
 * look up a resource bundle by name and locale, then wrap it in a TextManager linked to an
 * optional parent; the bundle may be absent. Lookups start at this manager and walk up through its
 * parents, taking the first bundle that has the key. The value found is used as a pattern and
 * formatted with the caller's arguments. GetFormatted and GetText fall back to the key itself when
 * no bundle has it, while GetTextStrict lets the missing-resource exception escape.
 */
using System;
using System.Text;

using BrileRix.Framework;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;

using BrileRix.Logging;

namespace BrileRix.Util.Text {
/// <summary>
/// This class manages text resources for packages.
/// It provides methods for accessing formatted messages and
/// resources from text resource bundles.
/// </summary>
public class TextManager {

  public static TextManager GetRootTextManager(string @base, string domain,
                                               Type location) {
    JLocale locale = JLocale.GetDefault();
    return GetTextManager(@base, domain, locale, null, location);
  }

  public static TextManager GetTextManager(string @base, TextManager parent,
                                           Type location) {
    JLocale locale = JLocale.GetDefault();
    return GetTextManager(@base, null, locale, parent, location);
  }

  public static TextManager GetTextManager(string @base, string domain,
                                           TextManager parent,
                                           Type location) {
    JLocale locale = JLocale.GetDefault();
    return GetTextManager(@base, domain, locale, parent, location);
  }

  public static TextManager GetTextManager(string @base, string domain,
                                           JLocale locale,
                                           TextManager parent,
                                           Type location) {
    // The bundle name is the base alone, or "base.domain" when a domain is given. For example,
    // base "app" and domain "ui" give "app.ui"; if the locale's string is "fr", the stored name
    // becomes "app.ui.fr".
    string name = domain == null ? Support.ToString(@base)
                                 : AddQualifier(@base, domain);
    string nameLocale = AddQualifier(name, locale.ToString());
    JResourceBundle bundle = null;
    try {
      bundle = JResourceBundle.GetBundle(name, locale, location);
      Logger.Log(Level.FINE, "resource bundle for {0} is present", name);
    }
    catch (JMissingResourceException) {
      Logger.Log(Level.FINE, "resource bundle for {0} is missing", name);
    }
    // The stored name carries the locale qualifier, and it is this name that GetString reports
    // when a key is missing.
    return new TextManager(nameLocale, bundle, parent);
  }

  public virtual string GetName() {
    return Name;
  }

  public virtual string GetFormatted(string fmt) {
    return GetFormatted(fmt, NO_ARGS);
  }

  public virtual string GetFormatted(string fmt, object arg) {
    return GetFormatted(fmt, new object[] {arg});
  }

  /// <summary>
  /// A null format fails at once, but an unknown key does not: the format string itself is then
  /// used as the pattern.
  /// </summary>
  public virtual string GetFormatted(string fmt, params object[] args) {
    if (fmt == null) {
      throw new NullReferenceException("format can't be null");
    }
    try {
      fmt = GetString(fmt);
    }
    catch (JMissingResourceException) {
      // do nothing
    }
    return JMessageFormat.Format(fmt, args);
  }

  public virtual string GetText(string key) {
    return GetText(key, NO_ARGS);
  }

  public virtual string GetText(string key, object arg) {
    return GetText(key, new object[] {arg});
  }

  public virtual string GetText(string key, params object[] args) {
    // The pattern starts as the key, so a failed lookup leaves the key to be formatted as literal
    // text.
    string pattern = key;
    string text = null;
    try {
      pattern = GetString(key);
    }
    catch (JMissingResourceException) {
      // do nothing
    }
    // A null pattern returns null instead of being passed to the formatter.
    if (pattern != null) {
      text = JMessageFormat.Format(pattern, args);
    }
    return text;
  }

  public virtual string GetTextStrict(string key) {
    return GetTextStrict(key, NO_ARGS);
  }

  public virtual string GetTextStrict(string key, object arg) {
    return GetTextStrict(key, new object[] {arg});
  }

  public virtual string GetTextStrict(string key, params object[] args) {
    string pattern = GetString(key);
    return JMessageFormat.Format(pattern, args);
  }

  /// <summary>
  /// A manager with a null bundle is skipped. A bundle that lacks the key throws, and the loop
  /// moves on to the parent. The first bundle that answers ends the search.
  /// </summary>
  public virtual string GetString(string key) {
    string s = null;
    for (TextManager textManager = this; 
         textManager != null; textManager = textManager.GetParent()) {
      try {
        JResourceBundle bundle = textManager.GetBundle();
        if (bundle != null) {
          s = bundle.GetString(key);
          break;
        }
      }
      catch (JMissingResourceException) {
      }
    }
    // This is reached when no manager in the chain supplied the key, or when the value found was
    // null; the exception names this manager and the key.
    if (s == null) {
      throw new JMissingResourceException("missing resource in bundle " + 
                                          Support.ToString(GetName()) +
                                          " for key " + Support.ToString(key),
                                          GetName(), key);
    }
    return s;
  }

  public virtual JResourceBundle GetBundle() {
    return Bundle;
  }
  public virtual TextManager GetParent() {
    return Parent;
  }

  private TextManager(string name, JResourceBundle bundle, TextManager parent) {
    Name = name;
    Bundle = bundle;
    Parent = parent;
  }
  /// <summary>
  /// Used both for the domain and for the locale string, although the error message always says
  /// "domain".
  /// </summary>
  private static string AddQualifier(string @base, string @object) {
    if (@object == null) {
      throw new ArgumentException("domain cannot be null");
    }
    return Support.ToString(@base) + "." + Support.ToString(@object);
  }

  private static readonly string CLASS_NAME =
    "com.brilerix.util.text" + ".TextManager";

  private static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);

  private             string           Name;
  private             JResourceBundle  Bundle;
  private             TextManager      Parent;

  /// <summary>
  /// One shared empty array serves every overload that is called without arguments.
  /// </summary>
  private static readonly object[] NO_ARGS = new object[0];
} // class TextManager
} // namespace BrileRix.Util.Text
