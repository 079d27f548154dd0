using System.Xml;

using BrileRix.AgentNS;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Security.Util;
using BrileRix.Util;
using BrileRix.Util.Text;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.AgentSec.MsgSec
{
  /// <summary>
  /// Base for message-security configurators; subclasses supply the provider and the config step
  /// hooks, and StartConfigSteps must run before the per-step hooks so KeystoreFinder is set.
  /// </summary>
  public abstract class MsgSecConfiguratorBase : ExtensionConfig
  {
    /// <summary>
    /// Couple of strings to load throw when a problem occurs at some point of Processing
    /// </summary>
    public const string MSGSEC_CLASS_TO_LOOK_FOR = "com.ibm.xml.dsig.SignatureContext";
    public const string MSGSEC_PKG_NOT_INSTALLED_MSG = "In order to use BrileRix's XML Signature and Encryption capability you will need to install the \"IBM XML Security Suite\" into your BrileRix Agent's environment.  Please refer to your BrileRix Agent installation guide for details.";

    protected internal Dereferencer KeystoreFinder;
    /// <summary>
    /// Shared by all configurators; both flags are only read or written under the type lock.
    /// </summary>
    private static bool MsgSecPkgInstalled=false;
    private static bool MsgSecPkgChecked=false;

    /// <summary>
    /// Return the MsgSecProvider
    /// </summary>
    public abstract MsgSecProvider GetMsgSecProvider();

    /// <summary>
    /// Return the name of the Message Security Configurator
    /// </summary>
    public abstract string GetName();

    /// <summary>
    /// Return the version of the Message Security Configurator
    /// </summary>
    public abstract string GetVersion();

    /// <summary>
    /// Perform end of config steps actions.  If this configurator throws an error
    /// it is impossible to estimate or detect which processes these errors will
    /// affect.  Most of the time these errors will affect the running configuration.
    /// </summary>
    public abstract void EndConfigSteps(AgentConfig newConf);

    /// <summary>
    /// Perform config read step actions.
    /// </summary>
    public abstract void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step);

    /// <summary>
    /// Perform config process step actions.
    /// </summary>
    public abstract void ConfigProcessStep(AgentConfig newConf, ConfigStep step);

    /// <summary>
    /// Perform notification of configuration complete action.
    /// </summary>
    public abstract void ConfigurationComplete(AgentConfig newConf);
    /// <summary>
    /// Perform notification of configuration abort action.
    /// </summary>
    public abstract void ConfigurationAbort(AgentConfig newConf);

    /// <summary>
    /// Checks once per configuration pass whether the signing package can be loaded, and reports a
    /// config error at most once per pass.
    /// </summary>
    public static bool IsMsgSecPkgInstalled(AgentConfig newConf,XmlNode node)
    {
      lock (typeof(MsgSecConfiguratorBase))
      {
	// On .NET the check is skipped and the package always counts as installed, so the cached flags
	// are left untouched.
	if (ObjectUtil.IsDotNet())
	{
	  return true;
	}
	if (!MsgSecPkgChecked)
	{
	  // Set before the lookup so a failed load is not retried or reported again until
	  // ResetMsgSecCheck clears it.
	  MsgSecPkgChecked = true;
	  try
	  {

	    ReflectionSupport.ClassForName(MSGSEC_CLASS_TO_LOOK_FOR);
	    MsgSecPkgInstalled = true;
	  }
	  catch (System.Reflection.ReflectionTypeLoadException )
	  {
	    // Only ReflectionTypeLoadException is caught; any other load failure propagates and leaves
	    // MsgSecPkgInstalled false with the check marked done.
	    MsgSecPkgInstalled = false;
	    ((Digester)newConf).ReportError(BrileRix.AgentNS.AgentConfig_Constants.ERROR,node,null,MSGSEC_PKG_NOT_INSTALLED_MSG,null);
	  }
	}

	return MsgSecPkgInstalled;
      }
    }

    /// <summary>
    /// Forces the next IsMsgSecPkgInstalled call to look the class up again, so a new configuration
    /// can report a missing package afresh.
    /// </summary>
    private static void ResetMsgSecCheck()
    {
      lock (typeof(MsgSecConfiguratorBase))
      {
	MsgSecPkgChecked = false;

      }
    }

    // -------------------------------------------------------------------
    // Static helpers
    // -------------------------------------------------------------------

    protected internal static string Nth(int n)
    {
      string v = null;
      if (n == 1)
      {
	v = "1st";
      }
      else if (n == 2)
      {
	v = "2nd";
      }
      else if (n == 3)
      {
	v = "3rd";
      }
      else
      {
	v = "" + n + "" + "th";
      }

      return v;
    }
    public virtual void StartConfigSteps(AgentConfig newConf)
    {
      // Reset comes first so the package check and its error report apply to this new
      // configuration rather than an earlier one.
      ResetMsgSecCheck();
      KeystoreFinder = (Dereferencer)(object)newConf.GetModuleConfig("com.brilerix.keystore");
    }
  }
}
