using System;

using BrileRix.Util;
using BrileRix.Framework;
using BrileRix.Logging;

using BrileRix.DOM;

using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Utils;

using System.Xml;
using System.Xml.Xsl;

namespace BrileRix.AgentNS.Redirect
{
 /**
  * Object used to configure and instantiate redirection objects.
  *
  * <p>This facility first need to read and instantiate an abstract
  * object for each request target. Later, during processing,
  * the facility will be asked to actually call the target and make
  * the redirection happen.</p>
  *
  * @version $Date: 2003-11-03 13:23:36 -0800 (Mon, 03 Nov 2003) $, $Revision: 47010 $
  */
 public class RedirectFacility : Facility,ExtensionConfig
 {
  private const String FACILITY_NAME = "com.brilerix.redirect";
  private const String FACILITY_DESC = "Web Service Redirection";
  private const String FACILITY_VER = "0.1";

  /// <summary>
  /// The xpath searches at any depth under the configuration node and relies on the "ap" prefix
  /// being bound when the iterator is evaluated.
  /// </summary>
  private static readonly String REDIRECT_XPATH =
   ".//" + ("ap" + (":redirect"));
  private static readonly String SEND_XPATH =
   ".//" + ("ap" + (":send"));

  private static TextManager Errors =
      Package.Errors;
  /**
   * Default constructor.
   */
  public RedirectFacility() : base(FACILITY_NAME,
                                   FACILITY_DESC,
                                   FACILITY_VER)
   {
   }

  /**
   * Obtains a configurator for the redirect action configuration.
   *
   * @return this facility since it performs configuration.
   */
  public override ExtensionConfig GetConfigurator()
   {
    // The facility is its own configurator, so the config steps below are called on this same
    // instance.
    return this;
   }

  /**
   * Not used.  No special handling required.
   */
  public virtual void StartConfigSteps(AgentConfig newConf)
   {
   }

  /**
   * Not used.  No special handling required.
   */
  public virtual void EndConfigSteps(AgentConfig newConf)
   {
   }

  /**
   * Return the configured version of the redirection facility.
   *
   * @return a string representation of the version.
   */
  public override String GetVersion()
   {
    // This differs from FACILITY_VER passed to the base class; both values are returned
    // separately.
    return "1.0";
   }

  /**
   * Read <code>redirect</code> elements in the configuration file
   * to configure redirection actions. This method is part of the config
   * facility's interface; it expects to be called by the
   * config machinery and understands that it need only handle
   * redirect configuration.
   *
   * @param newConf the new configuration being read
   * @param configDoc the configuration document being read.
   * @param step the step in the configuration process.
   */
  public virtual void ConfigReadStep(AgentConfig newConf,
                                     XmlNode configDoc,
                                     ConfigStep step)
   {
    // handle redirect entries
    NodeIterator redirects = newConf.GetNodeIterator(configDoc,
                                                     REDIRECT_XPATH);
    // A null iterator means no matches, and this element kind is then skipped without error.
    if (redirects != null)
     {
      XmlNode node;
      while ((node = redirects.NextNode()) != null)
       {
        RedirectAction action;
        // Each element becomes a separate action; duplicates are registered as many times as they
        // appear.
        action = new RedirectAction(newConf, node);
        newConf.RegisterAction(action);
       }
     }

    // handle send entries

    redirects = newConf.GetNodeIterator(configDoc, SEND_XPATH);
    // Send elements are read after redirect elements, so their actions are registered after the
    // redirects.
    if (redirects != null)
     {
      XmlNode node;
      while ((node = redirects.NextNode()) != null)
       {
        SendAction action;
        action = new SendAction(newConf, node);
        newConf.RegisterAction(action);
       }
     }
   }

  /**
   * We don't support per-package processing so there is nothing to do.
   *
   * @param newConf ignored.
   * @param step ignored.
   */
  public virtual void ConfigProcessStep(AgentConfig newConf,
                                        ConfigStep step)
   {
   }

  /**
   * Not used.  No special handling required.
   */
  public virtual void EndConfigSteps()
   {
   }

  /**
   * Not used.  No special handling required.
   */
  public virtual void ConfigurationComplete(AgentConfig newConf)
   {
   }

  /**
   * Not used.  No special handling required.
   */
  public virtual void ConfigurationAbort(AgentConfig newConf)
   {
   }

  /**
   * Not used.  No special handling required.
   */
  public override void Initialize(Backplane bp)
   {
   }

  /**
   * Not used.  No special handling required.
   */
  public override void InitializationComplete()
   {
   }
 }
}
