/*
 * Supplies the figures for the resources overview page: the build string, the number of web
 * services discovered, how many of them are managed, how many operations those managed services
 * hold, and whether discovery problems exist. The counts walk the web services of KuiModel, and
 * the discovery check walks the deployments of the KomContainer. MakeLink builds the link that
 * opens this page with the "resources" command.
 */
using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Awpx;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Ui.Error;

namespace BrileRix.Products.Deved.Ui.Framing
{
    /// <summary>
    ///  A <a href="{@docRoot}/BrileRix/Awpx/Page/AwpxPageHandler.html">AwpxPageHandler</a> that corresponds to the
    ///  BrileRix EnterpriseX Resources area corresponding to an overview of the Brilerix Deployemnt
    /// </summary>
    [Serializable]
    public class BrileRixResourcesPageHandler : DevedPageHandler, AwpxFramingPageHandler
    {
        public new const String CMD = "resources";

        public static String MakeLink()
        {
            return FramingNavigator.AddCommand(CMD);
        }

        public virtual AwpxFramingNavigator OnCommand()
        {
            AwpxFramingNavigator framingNavigator = new AwpxFramingNavigator(this);
            // A new navigator is built and given the resources title, but the method returns null
            // rather than that navigator.
            framingNavigator.SetRootTitle(GetTextOrKey("button.label.resources"));

            return null;
        }

        public virtual String GetBuildString()
        {
            StringBuilder s = new StringBuilder();
            // The build string always ends with a trailing space.
            s.Append(BrileRixBuild.GetBuildString()).Append(" ");
            return s.ToString();
        }

        public virtual int GetNbWebServicesDiscovered()
        {
            // This counts every known web service, managed or not, so it is at least as large as
            // GetNbWebServicesManaged.
            return KuiModel.GetNbWebServices();
        }

        public virtual int GetNbWebServicesManaged()
        {
            int count = 0;
            IJCollection kwsCol = KuiModel.GetWebServices();
            IJIterator it = kwsCol.Iterator();
            while (it.HasNext())
            {
                BrileRix.Products.Deved.Ui.Model.KuiWebService kuiws = (BrileRix.Products.Deved.Ui.Model.KuiWebService)it.Next();
                // A service that throws KuiWebServiceNotFoundException while being checked is
                // skipped rather than counted, so one stale entry cannot break the page.
                try
                {
                    if (kuiws.IsManaged())
                        count++;
                }
                catch (BrileRix.Products.Deved.Ui.Model.KuiWebServiceNotFoundException) {}
            }
            return count;
        }

        public virtual int GetNbOperationsMonitored()
        {
            int count = 0;
            IJCollection kwsCol = KuiModel.GetWebServices();
            IJIterator it = kwsCol.Iterator();
            while (it.HasNext())
            {
                BrileRix.Products.Deved.Ui.Model.KuiWebService kuiws = (BrileRix.Products.Deved.Ui.Model.KuiWebService)it.Next();
                try
                {
                    if (kuiws.IsManaged())
                    {
                        // Only managed services add their operations: two managed services with 3
                        // and 4 operations plus one unmanaged service give 7.
                        count += kuiws.GetOperations().Size();
                    }
                }
                catch (BrileRix.Products.Deved.Ui.Model.KuiWebServiceNotFoundException) { }
            }
            return count;
        }

        public virtual Boolean HasDiscoveryMessages()
        {
            // Check for badly deployed components
            KomContainer cont = KomContainerFactory.GetContainer();

            // Check lost deployments
            if (cont.GetUndiscoverableDeployments().Size() > 0)
            {
                // Undiscoverable deployments at container level are checked first; the search
                // stops at the first problem found.
                return true;
            }

            // Check lost discoveries
            IJIterator depIt = cont.GetDeployments().Iterator();
            while (depIt.HasNext())
            {
                KomDeployment dep = (KomDeployment)depIt.Next();
                if (dep.GetUndiscoverableWebServices().Size() > 0)
                {
                    // A deployment that holds any undiscoverable web service is enough to report
                    // messages; false is returned only after every deployment has been checked.
                    return true;
                }
            }
            return false;
        }
    }
}
