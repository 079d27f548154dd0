/*
 * Reads one threshold-map XML element and applies its threshold values to a prototype instrument
 * fetched from the document instance manager. SetRoot must be called before Process, because every
 * attribute read and error report uses the stored root element. Process resolves the map,
 * instrument and set names, then parses each values element into optional indices and a threshold
 * list. It checks these against the instrument and the previously defined threshold set, and
 * writes them into the instrument only if every check passed. Problems are reported through the
 * agent configuration rather than thrown, so one call can report several errors.
 */
using System;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Xmlaccess.Xml;
using BrileRix.AgentNS;
using BrileRix.Instruments;

namespace BrileRix.Monitoring
{
	public class ThresholdMapConfig
	{
		private   const   string              CLASS_LOCAL          = "ThresholdMapConfig";
		private static readonly  string        CLASS_NAME           = "com.brilerix.agent.monitoring" + "." + BrileRix.Framework.Support.ToString(CLASS_LOCAL);
		private static readonly  Logger        M_logger             = Logger.GetLogger(CLASS_NAME);
		private static readonly  TextManager   Errors               = Package.Errors;

		private AgentConfig               M_config;
		private System.Xml.XmlElement              M_root;
		/// <summary>
		/// Defined threshold sets keyed by set name; VerifyOK looks up M_setName here and expects
		/// an InstrumentThresholds listing the names every map for that set must supply.
		/// </summary>
		private IJMap                     M_definedThresholdSet;
		private DocumentInstanceManager   M_diManager;

		/// <summary>
		/// Set by Process from the root's attributes and reused in later error messages, so the
		/// helper methods rely on Process having filled them first.
		/// </summary>
		private QName                     M_mapName;
		private QName                     M_instName;
		private QName                     M_setName;

		public ThresholdMapConfig(AgentConfig conf, IJMap definedSet, DocumentInstanceManager diManager)
		{
		    M_config = conf;
		    M_definedThresholdSet = definedSet;
		    M_diManager = diManager;
		}

		public virtual void SetRoot(System.Xml.XmlElement root)
		{
		    M_root = root;
		}

		/// <summary>
		/// Reads a required attribute of the root and turns it into a qualified name: isDefName
		/// true builds a definition name, false builds a reference name resolved against the root
		/// element. A missing attribute becomes "-unknown-", so a name is still produced and
		/// processing continues, letting further errors be collected in the same pass.
		/// </summary>
		private QName GetReqAttrName(string attributeName, string errMsg, bool isDefName)
		{
		    QName ret = null;
		    String aName = M_config.GetRequiredAttr(M_root, null, attributeName, errMsg);
		    if (aName == null)
		        aName = "-unknown-";
		    if (isDefName)
		        ret = M_config.BuildDefinitionQName(aName);
		    else    // is ref name
		        ret = M_config.BuildReferenceQName(aName, M_root);
		    return ret;
		}

		public virtual Instrument Process()
		{
		    M_mapName = GetReqAttrName("name", "threshold map name", true);
		    M_instName = GetReqAttrName("instrumentName", "instrument name", false);
		    M_setName = GetReqAttrName("thresholdSet", "threshold set name", false);
		    bool fail = false;
		    // If the instrument is absent the error is reported but the values elements are still
		    // parsed and their errors reported; nothing is verified or applied, and null is
		    // returned.
		    Instrument protoInst = M_diManager.GetInstrument(M_instName);
		    if (protoInst == null)
		    {
		        M_config.ReportError(AgentConfig_Constants.ERROR, M_root, null, Errors, "no-instrument", new Object[] { M_instName, M_mapName });
		        fail = true;
		    }
		    // GetElementsByTagName matches descendants at any depth in the given namespace, not
		    // only direct children.
		    System.Xml.XmlNodeList valuesList = M_root.GetElementsByTagName("values", "http://namespace.brilerix.com/amf");
		    if (valuesList != null && valuesList.Count > 0)
		    {
		        // Indexed entries are collected per ordered index set; non-indexed values are held
		        // separately, and if several values elements have no index, the last one that
		        // verifies is kept.
		        JHashMap valuesMap = new JHashMap();
		        InstrumentThresholds nonIndexedValues = null;
		        for (int valuesCount = 0; valuesCount < valuesList.Count; valuesCount++)
		        {
		            System.Xml.XmlElement curValuesRoot = (System.Xml.XmlElement)valuesList.Item(valuesCount);
		            InstrumentIndices valueIndices = GetIndices(curValuesRoot);
		            InstrumentThresholds values = GetThresholds(curValuesRoot);
		            if (protoInst != null)
		            {
		                // A failed verification of any one values element sets fail, which blocks
		                // applying every element, including those that passed.
		                if (VerifyOK(protoInst, valueIndices, values))
		                {
		                    if (valueIndices != null) // indexed values
		                        valuesMap.Put(OrderIndices(protoInst, valueIndices), values);
		                    else // non-indexed values
		                        nonIndexedValues = values;
		                }
		                else // verification failed
		                    fail = true;
		            }
		        }
		        // Nothing is written to the instrument unless all checks passed; non-indexed
		        // values are set before the per-index values.
		        if (!fail)
		        {
		            if (nonIndexedValues != null)
		            {
		                protoInst.SetAllThreshold(M_setName, nonIndexedValues);
		            }
		            IJIterator iter = valuesMap.KeySet().Iterator();
		            while (iter.HasNext())
		            {
		                InstrumentIndices indices = (InstrumentIndices)iter.Next();
		                InstrumentThresholds values = (InstrumentThresholds)valuesMap.Get(indices);
		                protoInst.SetThreshold(indices, M_setName, values);
		            }
		        }
		    }
		    else
		    {
		        // A map with no values element is reported, and the instrument is still returned
		        // unchanged.
		        M_config.ReportError(AgentConfig_Constants.ERROR, M_root, null, Errors, "no-threshold-value", new Object[] { M_mapName });
		    }
		    // May be null when the instrument was not found; the instrument is returned even when
		    // fail was set.
		    return protoInst;
		}

		/// <summary>
		/// Returns true only if the index shape fits the instrument and the threshold names cover
		/// the defined set. An indexed instrument given no index elements passes the index check;
		/// only a non-indexed instrument given indices is rejected.
		/// </summary>
		private bool VerifyOK(Instrument inst, InstrumentIndices indices, InstrumentThresholds thresholds)
		{
		    bool ret = true;
		    if (inst != null)
		    {
		        if (!inst.IsAnIndexedInstrument() && indices != null)
		        {
		            M_config.ReportError(AgentConfig_Constants.ERROR, M_root, null, Errors, "not-an-indexed-inst", new Object[] { inst.GetName(), M_mapName });
		            ret = false;
		        }
		        else // both non-indexed or both indexed
		        {
		            if (indices != null)
		            {
		                ret = VerifyAndRearrangeValues(inst, indices);
		            }
		        }
		    }

		    // The set lookup runs for every values element, so an undefined set is reported once
		    // per element.
		    InstrumentThresholds defined = (InstrumentThresholds)M_definedThresholdSet.Get(M_setName);
		    if (defined == null)
		    {
		        M_config.ReportError(AgentConfig_Constants.ERROR, M_root, null, Errors, "no-threshold-set", new Object[] { M_setName });
		        ret = false;
		    }
		    else
		    {
		        // VerifyThresholdValues is evaluated before ret, so its missing-threshold errors
		        // are still reported when the index check already failed.
		        ret = VerifyThresholdValues(defined, thresholds) && ret;
		    }
		    return ret;
		}

		/// <summary>
		/// Checks that every index name declared by the instrument appears among the supplied names
		/// and reports each absent one; supplied names the instrument does not declare are not
		/// checked.
		/// </summary>
		private bool VerifyAndRearrangeValues(Instrument inst, InstrumentIndices curIndices)
		{
		    String[] names = inst.GetIndices().GetIndexNames();
		    String[] curIndexNames = curIndices.GetIndexNames();
		    InstrumentIndices orderedIndices = new InstrumentIndices(inst.GetIndices());
		    bool ret = true;
		    for (int nCount = 0; nCount < names.Length; nCount++)
		    {
		        bool exist = false;
		        String curName = names[nCount];
		        for (int cCount = 0; cCount < curIndexNames.Length; cCount++)
		        {
		            if (curName.Equals(curIndexNames[cCount]))
		            {
		                exist = true;
		                break;
		            }
		        }
		        if (!exist)
		        {
		            M_config.ReportError(AgentConfig_Constants.ERROR, M_root, null, Errors, "missing-index", new Object[] { curName, inst.GetName() });
		            ret = false;
		        }
		        else
		        {
		            orderedIndices.SetIndexValue(curName, curIndices.GetIndexValue(curName));
		        }
		    }
		    if (ret)
		    {
		        curIndices = orderedIndices;
		    }
		    return ret;
		}

		/// <summary>
		/// Copies the value for each declared index name in the instrument's order;
		/// VerifyAndRearrangeValues has already confirmed each name is supplied.
		/// </summary>
		private InstrumentIndices OrderIndices(Instrument inst, InstrumentIndices curIndices)
		{
		    InstrumentIndices orderedIndices = new InstrumentIndices(inst.GetIndices());
		    String[] names = inst.GetIndices().GetIndexNames();
		    for (int nCount = 0; nCount < names.Length; nCount++)
		        orderedIndices.SetIndexValue(names[nCount], curIndices.GetIndexValue(names[nCount]));
		    return orderedIndices;
		}

		/// <summary>
		/// A null list returns false without another report, because GetThresholds has already
		/// reported the missing threshold elements. Only names in the defined set are required and
		/// extra names are accepted; for example, defined {warn, crit} against current {warn}
		/// reports crit and returns false.
		/// </summary>
		private bool VerifyThresholdValues(InstrumentThresholds definedThresholds, InstrumentThresholds currentThresholds)
		{
		    if (currentThresholds == null)
		        return false;
		    String[] definedNames = definedThresholds.GetThresholds();
		    String[] currentNames = currentThresholds.GetThresholds();
		    bool ret = true;

		    for (int dCount = 0; dCount < definedNames.Length; dCount++)
		    {
		        bool exist = false;
		        String curName = definedNames[dCount];
		        for (int cCount = 0; cCount < currentNames.Length; cCount++)
		        {
		            if (curName.Equals(currentNames[cCount]))
		            {
		                exist = true;
		                break;
		            }
		        }
		        if (!exist)
		        {
		            M_config.ReportError(AgentConfig_Constants.ERROR, M_root, null, Errors, "missing-threshold", new Object[] { curName, M_setName, M_mapName });
		            ret = false;
		        }
		    }
		    return ret;
		}

		/// <summary>
		/// Returns null when the values element has no index descendants, which Process treats as
		/// non-indexed. An index without a name is skipped; a blank name is reported but still
		/// kept, and its value is stored as returned.
		/// </summary>
		private InstrumentIndices GetIndices(System.Xml.XmlElement currentRoot)
		{
		    InstrumentIndices ret = null;
		    System.Xml.XmlNodeList nodesList = currentRoot.GetElementsByTagName("index", "http://namespace.brilerix.com/amf");
		    if (nodesList != null && nodesList.Count > 0)
		    {
		        IJList namesList = new JArrayList();
		        IJList valuesList = new JArrayList();
		        for (int nCount = 0; nCount < nodesList.Count; nCount++)
		        {
		            System.Xml.XmlElement curNode = (System.Xml.XmlElement)nodesList.Item(nCount);
		            String aName = M_config.GetRequiredAttr(curNode, null, "name", "index name");
		            if (aName == null)
		            {
		                continue;
		            }
		            if (aName.Trim().Length == 0)
		            {
		                M_config.ReportError(AgentConfig_Constants.ERROR, currentRoot, null, Errors, "no-blank-index", new Object[] { M_mapName });
		            }
		            String index = M_config.GetRequiredAttr(curNode, null, "value", "index value");
		            namesList.Add(aName);
		            valuesList.Add(index);
		        }
		        ret = new InstrumentIndices((String[])namesList.ToArray(new String[0]));
		        for (int nCount = 0; nCount < valuesList.Size(); nCount++)
		        {
		            ret.SetIndexValue((String)namesList.Get(nCount), (String)valuesList.Get(nCount));
		        }
		    }
		    return ret;
		}

		/// <summary>
		/// Builds the threshold list of one values element. A duplicate name is reported but still
		/// kept if its value is new, while a duplicate value is reported and the entry dropped, so
		/// kept values are distinct; a blank name is reported and also kept. With no threshold
		/// element, the error is reported and null returned.
		/// </summary>
		private InstrumentThresholds GetThresholds(System.Xml.XmlElement currentRoot)
		{
		    InstrumentThresholds ret = null;
		    System.Xml.XmlNodeList nodesList = currentRoot.GetElementsByTagName("threshold", "http://namespace.brilerix.com/amf");
		    if (nodesList != null && nodesList.Count > 0)
		    {
		        IJList namesList = new JArrayList();
		        IJList valuesList = new JArrayList();
		        for (int nCount = 0; nCount < nodesList.Count; nCount++)
		        {
		            System.Xml.XmlElement curNode = (System.Xml.XmlElement)nodesList.Item(nCount);
		            String aName = M_config.GetRequiredAttr(curNode, null, "name", "threshold name");
		            if (aName == null)
		            {
		                continue;
		            }
		            if (aName.Trim().Length == 0)
		            {
		                M_config.ReportError(AgentConfig_Constants.ERROR, currentRoot, null, Errors, "no-blank-threshold", new Object[] { M_mapName });
		            }
		            String thld = M_config.GetRequiredAttr(curNode, null, "value", "threshold value");
		            if (!IsNameOK(namesList, aName))
		            {
		                M_config.ReportError(AgentConfig_Constants.ERROR, currentRoot, null, Errors, "dup-threshold", new Object[] { aName, M_setName });
		            }
		            // The value text becomes a JDouble here, so duplicate values are compared with
		            // JDouble.Equals rather than as text.
		            JDouble value = new JDouble(thld);
		            if (!IsValueOK(valuesList, value))
		            {
		                M_config.ReportError(AgentConfig_Constants.ERROR, currentRoot, null, Errors, "dup-threshold-value", new Object[] { value, M_setName });
		            }
		            else
		            {
		                namesList.Add(aName);
		                valuesList.Add(value);
		            }
		        }
		        ret = new InstrumentThresholds((String[])namesList.ToArray(new String[0]));
		        for (int nCount = 0; nCount < valuesList.Size(); nCount++)
		        {
		            ret.SetThresholdValue((String)namesList.Get(nCount), (JDouble)valuesList.Get(nCount));
		        }
		    }
		    else
		    {
		        M_config.ReportError(AgentConfig_Constants.ERROR, currentRoot, null, Errors, "no-threshold-value", new Object[] { currentRoot.Name, M_mapName });
		    }
		    return ret;
		}

		/// <summary>
		/// Linear scan; true when no element of the list equals curValue.
		/// </summary>
		private bool IsValueOK(IJList valueList, JDouble curValue)
		{
		    bool ret = true;
		    for (int nCount = 0; nCount < valueList.Size(); nCount++)
		    {
		        if (curValue.Equals(valueList.Get(nCount)))
		        {
		            ret = false;
		            break;
		        }
		    }
		    return ret;
		}

		/// <summary>
		/// Linear scan; true when the name is not yet in the list.
		/// </summary>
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
	}
}
