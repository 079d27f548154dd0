namespace BrileRix.Wsutility.Wsdl {
  using System;
  using BrileRix.Framework.Net;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Servlet;
  using Microsoft.Web.Services;
  using Microsoft.Web.Services.Dime;
  using BrileRix.Util.Text;
  using BrileRix.Framework.IO;
  using BrileRix.Util;
  using BrileRix.Xmlaccess;
  using BrileRix.Framework.Util;
  using BrileRix.Logging;

  /// <summary>
  /// Holds the HTTP request settings used when reading WSDL. The shared default instance is read
  /// once from configuration, and callers that need different values take a copy through the copy
  /// constructor.
  /// </summary>
  public class WSDLReaderConfig
  {
    private const String PROP_HWR_KEEP_ALIVE = "HttpWebRequest.KeepAlive";
    private const String PROP_HWR_TIMEOUT = "HttpWebRequest.Timeout";

    private const bool      DEFAULT_HWR_KEEP_ALIVE = false;
    private const int     DEFAULT_HWR_TIMEOUT = 60000; //1 minute

    /// <summary>
    /// Built in the static constructor, so configuration is read once per application domain. Every
    /// caller of GetDefaultConfig shares this one instance, so setters on it affect them all.
    /// </summary>
    private static readonly WSDLReaderConfig M_defaultConfig;

    protected internal bool M_keepAlive;
    protected internal int M_timeout;

    /// <summary>
    /// Constructor, set all fields with default values.
    /// </summary>
    private WSDLReaderConfig() {
      ReadDefaultSettings();
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    public WSDLReaderConfig(WSDLReaderConfig other) {
      // Copies field by field, so later setters on either object do not affect the other. A null
      // argument throws inside Copy.
      Copy(other);
    }

    static WSDLReaderConfig() {
      M_defaultConfig = new WSDLReaderConfig();
    }

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    public static WSDLReaderConfig GetDefaultConfig() {
      return M_defaultConfig;
    }

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    virtual internal void Copy(WSDLReaderConfig other) {
      M_keepAlive = other.M_keepAlive;
      M_timeout = other.M_timeout;
    }

    /// <summary>
    /// Gets the value to use for setting the HttpWebRequest's keepAlive property.
    /// </summary>
    public virtual bool IsHttpWebRequest_KeepAlive() {
      return M_keepAlive;
    }

    /// <summary>
    /// Sets the value to use for setting the HttpWebRequest's keepAlive property.
    /// </summary>
    public virtual void SetHttpWebRequest_KeepAlive(bool keepAlive) {
      M_keepAlive = keepAlive;
    }

    /// <summary>
    /// Gets the value to use for setting the HttpWebRequest's timeout property.
    /// </summary>
    public virtual int GetHttpWebRequest_Timeout() {
      return M_timeout;
    }

    /// <summary>Sets the value to use for setting the HttpWebRequest's timeout property.</summary>
    public virtual void SetHttpWebRequest_Timeout(int timeout) {
      M_timeout = timeout;
    }

    private void ReadDefaultSettings() {
      M_keepAlive = GetBooleanProperty(PROP_HWR_KEEP_ALIVE, DEFAULT_HWR_KEEP_ALIVE);      
      // Accepts -1 through int.MaxValue. For example, "30000" gives 30 seconds, "-1" waits
      // forever, and "-2" or "abc" throw ArgumentException instead of falling back to 60000.
      M_timeout = GetIntegerProperty(
        PROP_HWR_TIMEOUT,
        -1,
        int.MaxValue,
        DEFAULT_HWR_TIMEOUT,
        "legal values include a non-negative timeout period in milliseconds, or -1 (meaning wait forever)"
      );            
    }

    private static bool GetBooleanProperty(String name, bool defaultValue)
    {
      // A missing property comes back as null, and the default applies only in that case. Any
      // value that is present is passed to StringUtil.ToBoolean.
      String value = Extension.GetProperty("com.brilerix.WSDLReader", name, null, typeof(WSDLReaderConfig));
      if (value == null) {
        return defaultValue;
      }
      return StringUtil.ToBoolean(value);
    }

    private static int GetIntegerProperty(String name, int minVal, int maxVal, int defaultValue, String description)
    {
      String val = Extension.GetProperty("com.brilerix.WSDLReader", name, null, typeof(WSDLReaderConfig));
      return ParseIntegerProperty(name, val, minVal, maxVal, defaultValue, description);
    }

    private static int ParseIntegerProperty(String name, String val, int minVal, int maxVal, int defaultValue, String description)
    {
      // Only an absent property falls back to the default. A value that is present but bad never
      // does; it always throws.
      if (val == null) {
        return defaultValue;
      }
      try {
        int v = JInteger.ParseInt(val);
        if ((v < minVal) || (v > maxVal)) {
          throw new ArgumentException("Invalid " + name
             + " of " + val + "; " + description);
        }
        return v;
      } catch (FormatException) {
        ArgumentException e2 = new ArgumentException("Invalid " + name
           + " of " + val + "; " + description
        );
        throw e2;
      }
    }

  }
}
