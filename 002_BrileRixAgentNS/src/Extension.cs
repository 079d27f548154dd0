namespace BrileRix.AgentNS
{

using System;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Modman;

/// <summary>
/// Base class for Backplane extensions.
/// </summary>
 public abstract class Extension: ModmanModule {

  private const string PACKAGE_NAME = "com.brilerix.agent";
  private const string CLASS_LOCAL = "Extension";
  /// <summary>
  /// Gives "com.brilerix.agent.Extension" as the logger name shared by every extension subclass.
  /// </summary>
  private static readonly string CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;
  private static Logger Logger = Logger.GetLogger(CLASS_NAME);

  private string Name;
  private string Description;
  private string Version;

  /// <summary>
  /// Initializes an extension before Backplane module initialization occurs.
  /// Note: If an exception is thrown, it will be logged, and the Backplane
  /// shutdown.
  /// </summary>
  /// <param name="bp">
  /// The Backplane to which to extend.
  /// </param>
  public abstract void Initialize(Backplane bp);

  /// <summary>
  /// Notifies an extension that initialization has been completed for all
  /// extensions, and the Backplane is in the process of finishing start-up.
  /// Note: If an exception is thrown, it will be logged, and the Backplane
  /// shutdown.
  /// </summary>
  public abstract void InitializationComplete();
  
  /// <summary>
  /// Gets the extension's configurator.
  /// </summary>
  /// <exception cref="NotSupportedException">
  /// thrown if there is no configurator
  /// </exception>
  /// <returns>
  /// the configurator
  /// </returns>
  public abstract ExtensionConfig GetConfigurator();

  /// <summary>
  /// Create a new extension.
  /// </summary>
  /// <param name="name">
  /// the not-<code>null</code> name
  /// </param>
  /// <param name="desc">
  /// the not-<code>null</code> description
  /// </param>
  /// <param name="version">
  /// the not-<code>null</code> version
  /// </param>
  /// <exception cref="ArgumentException">
  /// if <code>name</code>, <code>desc</code>, or <code>version</code> is
  /// <code>null</code>
  /// </exception>
  protected internal Extension(string name, string desc, string version) {
    // All three are checked before any field is set, so a rejected call leaves nothing
    // half-assigned; empty strings are accepted.
    if ((name == null) || (desc == null) || (version == null)) {
      throw new ArgumentException("name, desc, and version must not be null");
    }
    Name = name;
    Description = desc;
    Version = version;
    // Logged once per instance at creation, after the fields are set, so the line always carries
    // the values the getters later return.
    Logger.Info(name + " / version: " + version + " / description: " + desc);
  }
  
  /// <returns>
  /// the extension name
  /// </returns>
  /// <see cref="BrileRix.Modman.Module" />
  public virtual string GetName() {
    return Name;
  }

  /// <returns>
  /// the extension description
  /// </returns>
  /// <see cref="BrileRix.Modman.Module" />
  public virtual string GetDescription() {
    return Description;
  }

  /// <returns>
  /// the extension version
  /// </returns>
  /// <see cref="BrileRix.Modman.Module" />
  public virtual string GetVersion() {
    return Version;
  }
  
  /// <summary>
  /// Shuts down this extension. The default implementation does nothing.
  /// </summary>
  public virtual void Destroy(Backplane bp) {
  }

  /// <summary>
  /// SHOULD NOT BE INVOKED DIRECTLY BY APPLICATIONS.
  /// </summary>
  /// <see cref="BrileRix.Modman.Module" />
  public void Initialize(ModmanBackplane mbp) {
    // The agent is a specialized module host; any other host is ignored silently, so an extension
    // loaded by a plain host never sees its own Initialize and keeps the host-independent
    // lifecycle inert.
    if (mbp is Backplane) {
      Initialize((Backplane) mbp);
    }
  }

  /// <summary>
  /// SHOULD NOT BE INVOKED DIRECTLY BY APPLICATIONS.
  /// </summary>
  /// <see cref="BrileRix.Modman.Module" />
  public void InitializationComplete(ModmanBackplane mbp) {
    // Same gate as Initialize: a host that is not the agent gets no completion notice, so the
    // abstract overload only ever runs under the agent.
    if (mbp is Backplane) {
      InitializationComplete();
    }
  }
  
  /// <summary>
  /// SHOULD NOT BE INVOKED DIRECTLY BY APPLICATIONS.
  /// </summary>
  /// <see cref="BrileRix.Modman.Module" />
  public void Destroy(ModmanBackplane mbp) {
    // Routes to the virtual overload so subclasses override Destroy(Backplane); hosts other than
    // the agent never reach it.
    if (mbp is Backplane) {
      Destroy((Backplane) mbp);
    }
  }
  
} // Extension

} // BrileRix.AgentNS
