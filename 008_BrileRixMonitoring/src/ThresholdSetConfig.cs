/*
 * Parses a threshold-set definition element into a qualified set name and the list of threshold
 * names it declares, doing the work from the constructor. The resulting InstrumentThresholds
 * carries only names, no values; GetThresholds and GetThresholdSetName expose the results.
 */
using System;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;
using BrileRix.AgentNS;
using BrileRix.Instruments;

namespace BrileRix.Monitoring
{
    public class ThresholdSetConfig
	{
		private   const   string              CLASS_LOCAL          = "ThresholdSetConfig";
		private static readonly  string        CLASS_NAME           = "com.brilerix.agent.monitoring" + "." + BrileRix.Framework.Support.ToString(CLASS_LOCAL);
		private static readonly  Logger        M_logger             = Logger.GetLogger(CLASS_NAME);
		private static readonly  TextManager   Errors               = Package.Errors;

		private QName M_thresholdSet;
		private InstrumentThresholds M_thresholds;

		public ThresholdSetConfig(AgentConfig conf, System.Xml.XmlElement root)
		{
		    Configure(conf, root);
		}

		public virtual void Configure(AgentConfig conf, System.Xml.XmlElement root)
		{
		    String aName = conf.GetRequiredAttr(root, null, "name", "threshold set name");

		    // A missing name falls back to "-unknown-" so a set name can still be built and used
		    // in later error messages.
		    if (aName == null)
		    {
		        aName = "-unknown-";
		    }
		    M_thresholdSet = conf.BuildDefinitionQName(aName);
		    System.Xml.XmlNodeList nodesList;
		    nodesList = root.GetElementsByTagName("threshold", "http://namespace.brilerix.com/amf");
		    // When no threshold descendants exist, the error is reported and M_thresholds stays
		    // unset, so GetThresholds returns null.
		    if (nodesList.Count > 0)
		    {
		        IJList nmList = new JArrayList();
		        for (int nCount = 0; nCount < nodesList.Count; nCount++)
		        {
		            System.Xml.XmlElement curNode = (System.Xml.XmlElement)nodesList.Item(nCount);
		            aName = conf.GetRequiredAttr(curNode, null, "name", "threshold name");
		            if (aName == null)
		            {
		                continue;
		            }
		            // Blank and duplicate names are reported and left out, so the list holds each
		            // non-blank name once in document order; names a, b, a give [a, b].
		            if (aName.Trim().Length == 0)
		            {
		                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "no-blank-threshold", new Object[] { M_thresholdSet });
		            }
		            else if (!IsNameOK(nmList, aName))
		            {
		                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "dup-threshold", new Object[] { aName, M_thresholdSet });
		            }
		            else
		            {
		                nmList.Add(aName);
		            }
		        }
		        M_thresholds = new InstrumentThresholds((String[])nmList.ToArray(new String[0]));
		    }
		    else
		    {
		        conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "no-threshold-defined", new Object[] { M_thresholdSet });
		    }
		}

		private bool IsNameOK(IJList nmList, String curName)
		{
		    bool ret = true;
		    for (int nCount = 0; nCount < nmList.Size(); nCount++)
		    {
		        if (curName.Equals(nmList.Get(nCount)))
		        {
		            ret = false;
		            break;
		        }
		    }
		    return ret;
		}

		public virtual InstrumentThresholds GetThresholds()
		{
		    return M_thresholds;
		}

		public virtual QName GetThresholdSetName()
		{
		    return M_thresholdSet;
		}
	}
}
