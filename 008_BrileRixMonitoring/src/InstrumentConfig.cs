/*
 * Reads one instrument element of an agent configuration file, validates it and builds the
 * Instrument it describes. ProcessInstrument drives the work: it resolves the name, then runs the
 * Get readers, which fill maps keyed by MASTER_INDEX_KEY for the whole instrument and by a
 * combined index-values string for each indexValues set. Readers report problems through the
 * AgentConfig and return error counts, and any nonzero total makes ProcessInstrument return null.
 * After validation it may reuse a matching instrument from the old tree, then applies
 * descriptions, configured values and initial states, and registers the instrument as a source on
 * the new publisher.
 */
using System;
using System.Xml;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Instruments;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Util.Text;
using List = BrileRix.Framework.Util.JArrayList;
using Map = BrileRix.Framework.Util.IJMap;
using HashMap = BrileRix.Framework.Util.JTreeMap;
using Iterator = BrileRix.Framework.Util.IJIterator;
using Set = BrileRix.Framework.Util.IJSet;
using QName = BrileRix.Xmlaccess.Xml.QName;
using XMLChar = BrileRix.Xmlaccess.Intrinsics.XMLChar;
using XMLUtils = BrileRix.Xmlaccess.Utils.XMLUtils;
using ArrayList = BrileRix.Framework.Util.JArrayList;
using BrileRix.AgentNS;
using BrileRix.AgentNS.Subscribe;
using IndexedList = BrileRix.Framework.Util.IJList;

namespace BrileRix.Monitoring
{
    /// <summary>
    /// Holds the parse state of one instrument element. The maps filled by the readers are never
    /// cleared, so each instance serves one ProcessInstrument call.
    /// </summary>
    internal class InstrumentConfig
    {
        private const string CLASS_LOCAL = "InstrumentConfig";
        /// <summary>
        /// Logger name made from a fixed package prefix and CLASS_LOCAL.
        /// </summary>
        private static readonly string CLASS_NAME = "com.brilerix.agent.monitoring" + "." + CLASS_LOCAL;
        /// <summary>
        /// Key for entries that apply to the whole instrument in every per-key map. Entries for one
        /// indexValues set are keyed by that set's combined index values string instead.
        /// </summary>
        internal const string MASTER_INDEX_KEY = "MASTER-INSTRUMENT";
        /// <summary>
        /// Initial-state code that makes the readers require a frozen value and makes
        /// ProcessInstrument freeze rather than set an initial state.
        /// </summary>
        private const int STATE_FROZEN = 5;
        /// <summary>
        /// Default stored for the whole instrument when its initState attribute is missing or
        /// empty.
        /// </summary>
        private const int STATE_DEFROZEN = 6;
        /// <summary>
        /// Passed to SetState on each indexed sub-instrument before its own freeze or initial state
        /// is applied.
        /// </summary>
        private const string STATE_UNDEFREEZE = "ur";
        private static TextManager ErrText = Package.Errors;
        private static Logger M_logger = Logger.GetLogger(CLASS_NAME);// always log under the same name

        private AgentConfig M_conf;
        private Publisher M_newPub,
            M_oldPub;

        private QName M_qname;
        private XmlElement M_top;

        private InstrumentType M_type;

        /// <summary>
        /// Index key to JInteger state. Index keys appear only when their indexValues element has a
        /// valid initState.
        /// </summary>
        private Map M_initialStates;

        /// <summary>
        /// Index key to description text; an empty string is stored when there is no description
        /// element.
        /// </summary>
        private Map M_descriptions;

        /// <summary>
        /// Index key to a JTreeMap from InstrumentValue to the configured text. An entry, possibly
        /// empty, is stored for each key that is read.
        /// </summary>
        private Map M_configuredValues;

        /// <summary>
        /// Index key to frozen value text, read only for keys whose initial state is STATE_FROZEN.
        /// </summary>
        private Map M_frozenValues;

        /// <summary>
        /// Created at the end of ProcessInstrument, and only when a new publisher was supplied.
        /// </summary>
        internal InstrumentUpdatePublisher M_instUpdatePublisher;
        internal IndexedList M_valueChangeActions = null;
        internal IndexedList M_stateChangeActions = null;
        internal IndexedList M_thresholdCrossingActions = null;
        /// <summary>
        /// Built from the index elements. It stays null when there are none, which marks the
        /// instrument as scalar unless index value sets exist.
        /// </summary>
        internal InstrumentIndices M_indexNames;
        /// <summary>
        /// One InstrumentIndices for each indexValues set whose values are complete. It is null
        /// when no set was accepted.
        /// </summary>
        internal InstrumentIndices[] M_indexValueSet;
        /// <summary>
        /// Combined index values string to its InstrumentIndices, used to find the matching
        /// sub-instrument of the created instrument.
        /// </summary>
        private Map M_indexKey_indexObjs;

        /**
            Creates a new instance of this class to store the configuration information.

            @param newConf	The instance of agent configuration for this new configuration file being parsed.
            @param top		The instrument XML element.
            @param oldPub	The Publisher object from the old configuration file.
            @param newPub	The Publisher object from the new configuration file.
        */
        internal InstrumentConfig(AgentConfig newConf, XmlElement top, Publisher oldPub, Publisher newPub)
        {
            // Must run first because every reader puts entries into the maps it creates.
            this._AP_Init();
            M_top = top;
            M_conf = newConf;
            M_oldPub = oldPub;
            M_newPub = newPub;
        }

        /**
            Creates an instance of an Instrument object. The method does this by
            looking for the appropriate instrument in the old monitoring tree
            (rooted at oldMgr). If the instrument exists in the old tree it
            is passed to the instrument type's creation method; if not, the
            creation method is called with a null previous instrument.
            
            The method also adds the configured values, initial state, and freezing, if any,
            in the configuration file.
            
            Finally, the method adds the new instrument as a source to the new
            publisher object (which was passed to the constructor).
            
            On any error, the method returns null. Errors are reported
            through the AgentConfig's error-reporting chain.

            @newConf	The AgentConfig object created in the caller of this method.
                                This is not stored by the instrument or included in
                                any other object; it is passed in for convenience.
            @qnames	A Set into which all the instrument names are added after validation.
            @curMgr	The instrument manager for the new monitoring tree. This tree
                                is constructed piecemeal alongside the configuration file; each
                                agent in the configuration file has already been processed
                                by the time this method is called.
            @oldMgr	The instrument manager for the old monitoring tree. This tree
                                already represents the configuration in the old configuration
                                file. It may be null if none of the instruments have yet been
                                created.
        */
        internal virtual Instrument ProcessInstrument(AgentConfig newConf, Set qnames, 
            DocumentInstanceManager curMgr, DocumentInstanceManager oldMgr)
        {
            // First validate and retrieve all configuration info.
            // Some configuration may be optional, so we accumulate error
            // counts but try to continue validation in order to report as many
            // errors as possible.
            int errorCount = 0;
            // GetInstrumentName always leaves M_qname non-null, using a placeholder when the
            // attribute is missing, so the next line can read its original name.
            errorCount += GetInstrumentName(newConf);
            Instrument existing;
            // A colon in the name is always an error. It is reported as a redefinition when the
            // current tree already has that instrument with the "facility" keyword. Otherwise it
            // is reported as an ill-qualified name, and M_qname becomes an unqualified name
            // holding the full original text.
            if (M_qname.GetOriginalName().IndexOf(":") != -1)
            {
                existing = curMgr.GetInstrument(M_qname);
                if (existing != null && existing.HasKeyword("facility"))
                    newConf.ReportError(AgentConfig_Constants.ERROR, M_top, null, ErrText, "config-fac-inst", new object[] { M_qname.GetLocalname() });
                else
                {
                    newConf.ReportError(AgentConfig_Constants.ERROR, M_top, null, ErrText, "ill-qualified-name", new object[] { M_qname.GetOriginalName() });
                    M_qname = new QName(null, M_qname.GetOriginalName());
                }
                errorCount++;

            }
            else
            {
                // Unqualified names are placed in the current definition namespace. The caller's
                // qnames set then catches a second instrument with the same name in that
                // namespace.
                M_qname = newConf.BuildDefinitionQName(M_qname.GetLocalname());
                if (qnames.Contains(M_qname))
                {
                    newConf.ReportError(AgentConfig_Constants.ERROR, M_top, null, ErrText, "dup-instrument",
                                        new object[] { M_qname.GetLocalname(), newConf.GetCurrentNSName() });
                    errorCount++;
                }
                else
                    qnames.Add(M_qname);
            }

            // Stops before the other readers once the name is bad, since they report errors
            // against M_qname.
            if (errorCount > 0)
            {
                return null;
            }

            // Each reader runs even if an earlier one failed, so one pass reports as many errors
            // as it can. The order matters: type before configured values, because FindValue needs
            // M_type; index names before index values, because each InstrumentIndices is built
            // from M_indexNames; and initial state before frozen value.
            errorCount += GetInstrumentURI();
            errorCount += GetInstrumentType();
            errorCount += GetInitialState();
            errorCount += GetDescription();
            JInteger masterInitState = (JInteger)M_initialStates.Get(MASTER_INDEX_KEY);
            // The frozen value is required only when the whole-instrument state is STATE_FROZEN. A
            // missing initState was stored as STATE_DEFROZEN, and an invalid one stores nothing,
            // so the null check is needed.
            if(masterInitState != null && masterInitState.IntValue() == STATE_FROZEN)
                errorCount += GetFrozenValue();
            errorCount += GetIndexNames();
            errorCount += GetIndexValues();
            errorCount += GetConfiguredValues();

            if (errorCount > 0)
            {
                return null;
            }

            // Try to find a previous version of this instrument in the old monitoring tree.
            // Second-guess this - all conditions that would cause us not to create
            // an instrument from a previous are cause for error; that is, left unset,
            // they prevent creation. We need to log these conditions anyway and anticipate
            // the new requirements for indexed instruments.
            Instrument prevInst = null;
            // Records why the old instrument is not reused; it is logged only at FINE level.
            string msg = "no previous instrument";
            // no point in doing anything if no previous
            if (oldMgr != null)
            {
                // The old instrument is reused only if it has the same type and the same scalar or
                // indexed kind, and, for indexed instruments, the same index names string. Each
                // failed check clears prevInst and sets msg.
                prevInst = oldMgr.GetInstrument(M_qname);
                if (prevInst != null)
                {
                    // no point in looking if it doesn't match (no warning, either)
                    if (prevInst.GetInstrumentType() != M_type)
                    {
                        msg = "type changed";
                        prevInst = null;
                    }
                    // no point in proceeding if they aren't both indexed (no warning)
					if(prevInst != null)
					{
						// The new instrument counts as indexed when either index names or accepted
						// index value sets exist.
						if(!prevInst.IsAnIndexedInstrument() && (M_indexValueSet != null || M_indexNames != null))
						{
							msg = "changed from scalar to indexed instrument";
							prevInst = null;
						}
						if(prevInst != null && prevInst.IsAnIndexedInstrument())
						{
							if(M_indexValueSet == null && M_indexNames == null)
							{
								msg = "changed from indexed to scalar instrument";
								prevInst = null;
							}
							else
							{
								InstrumentIndices oldInd = prevInst.GetIndices();
								InstrumentIndices newInd;
								// Every value set is built from M_indexNames, so the first one
								// carries the same index names as the rest.
								if(M_indexValueSet != null)
									newInd = M_indexValueSet[0];
								else
									newInd = new InstrumentIndices(M_indexNames);
								// no point in proceeding if they aren't the same
								if (!oldInd.GetIndexNamesAsString().Equals(newInd.GetIndexNamesAsString()))
								{
									msg = "index definition changed";
									prevInst = null;
								}
							}
						}
					}
                }
            }
            // The check avoids building the message texts when FINE logging is off.
            if (M_logger.IsLoggable(Level.FINE))
            {
                // these are separate so the third parameter is easier to read
                M_logger.Log(Level.FINE, ErrText.GetText("creating-inst", new object[]{M_qname}));
                if (prevInst == null)
                    M_logger.Log(Level.FINE, ErrText.GetText("not-creating-from-prev", new object[]{msg}));
                else
                    M_logger.Log(Level.FINE, ErrText.GetText("reating-from-prev"));
            }
            // instTitle is updated before each stage, so the catch block reports the stage that
            // failed.
            string instTitle = null;
            string instName = M_qname.ToString();
            string key = null;
            Instrument ret;
            try
            {
                instTitle = ErrText.GetText("err-creating-inst");
                string descr = (string)M_descriptions.Get(MASTER_INDEX_KEY);
                // Accepted value sets take priority, then bare index names, then the scalar form.
                // prevInst is null unless every check above passed.
                if (M_indexValueSet != null)
                    ret = M_type.CreateInstrument(GetInstName(newConf, M_qname), descr, prevInst, M_indexValueSet);
                else if (M_indexNames != null)
                    ret = M_type.CreateInstrument(GetInstName(newConf, M_qname), descr, prevInst, M_indexNames);
                else
                    ret = M_type.CreateInstrument(GetInstName(newConf, M_qname), descr, prevInst);
                // invariant: after the scalar instrument is created, all the indexed subinstruments exist as children of it
                if (M_descriptions.Size() > 1)
                {
                    Iterator it = M_descriptions.KeySet().Iterator();
                    while (it.HasNext())
                    {
                        string indexKey = (string)it.Next();
                        if (indexKey.Equals(MASTER_INDEX_KEY))
                            continue;
                        InstrumentIndices oneIndexObj = (InstrumentIndices)M_indexKey_indexObjs.Get(indexKey);
                        if (oneIndexObj != null)
                        {
                            Instrument instHavingSameIndex = ret.FindInstrument(oneIndexObj, false);
                            if (instHavingSameIndex != null)
                            {
                                descr = (string)M_descriptions.Get(indexKey);
                                instHavingSameIndex.SetDescription(descr);
                            }
                        }
                    }
                }
                // Marks the instrument with the "user" keyword, in the same keyword scheme as the
                // "facility" test on the name.
                ret.AddKeyword("user");
                instTitle = ErrText.GetText("err-setting-value");

                // Values for the whole instrument go onto the top instrument first. Then each
                // index key's values go onto its sub-instrument, and keys whose sub-instrument
                // cannot be found are skipped.
                JTreeMap oneConfValue = (JTreeMap)M_configuredValues.Get(MASTER_INDEX_KEY);
                if (oneConfValue != null)
                {
                    SetConfigValues(ret, oneConfValue, instTitle);
                }
                Iterator itConfV = M_configuredValues.KeySet().Iterator();
                while (itConfV.HasNext())
                {
                    string indexKey = (string)itConfV.Next();
                    oneConfValue = (JTreeMap)M_configuredValues.Get(indexKey);
                    Instrument oneInst = null;
                    if (indexKey.Equals(MASTER_INDEX_KEY))
                        continue;
                    InstrumentIndices oneIndexObj = (InstrumentIndices)M_indexKey_indexObjs.Get(indexKey);
                    if (oneIndexObj != null)
                    {
                        oneInst = ret.FindInstrument(oneIndexObj, false);
                    }
                    if (oneConfValue == null || oneInst == null)
                        continue;
                    SetConfigValues(oneInst, oneConfValue, instTitle);
                }
                instTitle = ErrText.GetText("err-setting-initState");

                // This goes last since freezing a counting instrument can cause some
                // large recalculations, and we might as well wait for the arraysize to
                // be set, etc
                JInteger ivs = (JInteger)M_initialStates.Get(MASTER_INDEX_KEY);
                // Present only when the master state was STATE_FROZEN and a frozenValue child was
                // found.
                string fv = (string)M_frozenValues.Get(MASTER_INDEX_KEY);

                // A frozen master state freezes the whole instrument with its frozen value. Any
                // other state is applied to the whole instrument through SetAllInitialState.
                switch (ivs.IntValue())
                {
                     case STATE_FROZEN:
                        ret.FreezeAll(fv);
                        break;
                     default:
                        ret.SetAllInitialState(ivs.IntValue());
                        break;
                }
                // Only index keys that have an explicit initState are visited, so sub-instruments
                // without one keep the state set on the whole instrument above.
                Iterator itInit = M_initialStates.KeySet().Iterator();
                while (itInit.HasNext())
                {
                    string indexKey = (string)itInit.Next();
                    ivs = (JInteger)M_initialStates.Get(indexKey);
                    Instrument oneInst = null;
                    if (indexKey.Equals(MASTER_INDEX_KEY))
                        continue;
                    InstrumentIndices oneIndexObj = (InstrumentIndices)M_indexKey_indexObjs.Get(indexKey);
                    if (oneIndexObj != null)
                    {
                        oneInst = ret.FindInstrument(oneIndexObj, false);
                        if (oneInst == null)
                            continue;
                    }
                    // For a frozen index key with no stored frozen value, the sub-instrument is
                    // left unchanged. Otherwise STATE_UNDEFREEZE is set before the key's own
                    // freeze or initial state.
                    switch (ivs.IntValue())
                    {
                        case STATE_FROZEN:
                            fv = (string)M_frozenValues.Get(indexKey);
                            if (fv != null)
                            {
                                oneInst.SetState(STATE_UNDEFREEZE);
                                oneInst.Freeze(fv);
                            }
                            break;
                        default:
                            oneInst.SetState(STATE_UNDEFREEZE);
                            oneInst.SetInitialState(ivs.IntValue());
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error message arguments are the instrument's qualified name and the key.
                object[] args = new object[] { instName, key };
                M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, ex, instTitle,
                                    args);
                return null;
            }

            // The old publisher is offered first through AddSource(M_oldPub, M_qname). Only when
            // that returns false is the name added as a plain source. Without a new publisher, no
            // update publisher is created.
            if (M_newPub != null)
            {
                if (!M_newPub.AddSource(M_oldPub, M_qname))
                    M_newPub.AddSource(M_qname);
                M_instUpdatePublisher = new InstrumentUpdatePublisher(M_conf, M_qname, ret, M_newPub);
            }
            return ret;
        }

        /// <summary>
        /// configValues maps each InstrumentValue to its text. Each value is set separately, and a
        /// failure is reported with the instrument and value names before the loop goes on to the
        /// rest.
        /// </summary>
        private void SetConfigValues(Instrument curInstrument, Map configValues, string message)
        {
            Iterator it = configValues.KeySet().Iterator();
            while (it.HasNext())
            {
                string name;
                InstrumentValue oneValue = (InstrumentValue)it.Next();
                name = oneValue.GetName();
                string oneValStr = (string)configValues.Get(oneValue);

                try
                {
                    oneValue.SetValue(curInstrument, oneValStr);
                }
                catch (Exception e)
                {
                    object[] args = new object[] { M_qname.ToString(), name };
                    M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, e, message, args);
                }
            }
        }

        /**
           Get the URI of the instrument's Qualified Name (qname).
           <p>
           This method is useful only after ProcessInstrument()
        */
        internal virtual string GetURI()
        {
            return M_qname.GetNamespace();
        }

        internal virtual QName GetQName()
        {
            return this.M_qname;
        }

        /// <summary>
        /// Reads every index element below the instrument, since GetElementsByTagName searches all
        /// descendants. A name is rejected if it is missing, blank, a duplicate of an earlier
        /// accepted name, or not a valid NCName. Each rejection adds one error and skips that
        /// element.
        /// </summary>
        private int GetIndexNames()
        {
            int errorCount = 0;
            IndexedList allNames = new List();	// strings
            IndexedList allowBlanks = new List();	// JBooleans; associated w/ indexNames
            // allNames and allowBlanks grow together only for accepted names, so position i in one
            // list matches position i in the other.
            XmlNodeList nl_indexes = M_top.GetElementsByTagName("index", AgentConfig_Constants.NAMESPACE);
            if (nl_indexes.Count > 0)
            {
                for (int idx = 0; idx < nl_indexes.Count; idx++)
                {
                    XmlElement elm_index = (XmlElement)nl_indexes.Item(idx);
                    String indexName = M_conf.GetRequiredAttr(elm_index, null, "name", "index name");
                    if (indexName == null)
                    {
                        errorCount++;
                        continue;
                    }
                    if (indexName.Trim().Length == 0)
                    {
                        M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                                           ErrText, "no-blank-index", new object[] { M_qname });
                        errorCount++;
                        continue;
                    }
                    bool found_duplicate = false;
                    for (int i_all = 0; i_all < allNames.Size() && !found_duplicate; i_all++)
                    {
                        if (indexName.Equals(allNames.Get(i_all)))
                        {
                            M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                                  ErrText, "dup-index-name", new object[] { indexName, M_qname });
                            found_duplicate = true;
                        }
                    }
                    if (found_duplicate)
                    {
                        errorCount++;
                        continue;
                    }
                    if (!XMLChar.IsValidNCName(indexName))
                    {
                        errorCount++;
                        M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                                      ErrText, "invalid-inst-index-name", new object[] { indexName, M_qname });
                        continue;
                    }
                    allNames.Add(indexName);

                    // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                    // an absent or empty allowBlank defaults to false.
                    String indexVal = elm_index.GetAttribute("allowBlank");
                    if (indexVal == null || StringSupport.EqualsIgnoreCase(indexVal, ""))
                        allowBlanks.Add(new JBoolean("false"));
                    else
                        allowBlanks.Add(new JBoolean(indexVal));
                }
                // When every index element was rejected, an extra error is reported. The error
                // count is already positive from the rejections, and M_indexNames stays null.
                if (allNames.Size() > 0)
                {
                    this.M_indexNames = new InstrumentIndices((string[])allNames.ToArray(new string[] { }));
                    for (int i = 0; i < allowBlanks.Size(); i++)
                        this.M_indexNames.SetIndexAllowBlankValue((string)allNames.Get(i),
                                                                  (JBoolean)allowBlanks.Get(i));
                    allowBlanks.Clear();
                }
                else
                {
                    M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null, ErrText,
                                       "no-valid-inst-index-name", new object[] { M_qname });
                }
            }
            return errorCount;
        }

        /// <summary>
        /// Builds one InstrumentIndices per indexValues element from its indexValue children, keyed
        /// by the combined values string. The same key is used to read that set's description,
        /// configured values, initial state and frozen value.
        /// </summary>
        private int GetIndexValues()
        {
            int errorCount = 0;
            XmlNodeList nl_indexValueSets = M_top.GetElementsByTagName("indexValues", AgentConfig_Constants.NAMESPACE);
            if (nl_indexValueSets.Count > 0)
            {
                IndexedList idxList = new List();
                for (int idx = 0; idx < nl_indexValueSets.Count; idx++)
                {
                    XmlElement elm_indexValues = (XmlElement)nl_indexValueSets.Item(idx);
                    XmlNodeList nl_indexValues = elm_indexValues.GetElementsByTagName("indexValue",
                                                                                      AgentConfig_Constants.
                                                                                          NAMESPACE);
                    if (nl_indexValues.Count > 0)
                    {
                        // Each value set starts from the index names read by GetIndexNames, which
                        // therefore has to run first.
                        InstrumentIndices ii = new InstrumentIndices(this.M_indexNames);
                        for (int k = 0; k < nl_indexValues.Count; k++)
                        {
                            XmlElement elm_indexValue = (XmlElement)nl_indexValues.Item(k);
                            string indexName = M_conf.GetRequiredAttr(elm_indexValue, null, "name", "index name");
                            if (indexName == null)
                            {
                                errorCount++;
                                continue;
                            }
                            if (indexName.Trim().Length == 0)
                            {
                                M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                                                   ErrText, "no-blank-index", new object[] { M_qname });
                            }
                            string indexValue = M_conf.GetRequiredAttr(elm_indexValue, null, "value", "index value");
                            if (indexValue == null)
                            {
                                errorCount++;
                                continue;
                            }
                            try
                            {
                                // Any exception from SetIndexValue is reported with the index name
                                // and message, counted, and does not stop the remaining values.
                                ii.SetIndexValue(indexName, indexValue);
                            }
                            catch (Exception e)
                            {
                                M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                                                   ErrText, "ex-setting-index-value",
                                                   new object[] { indexName, M_qname, e.Message });
                                errorCount++;
                            }
                        }
                        // This first call works as a completeness check: the set joins idxList
                        // only if combining its values succeeds.
                        try
                        {
                            ii.GetCombinedIndexValues();
                            idxList.Add(ii);
                        }
                        catch (Exception ex)
                        {
                            M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                                ErrText, "missing-index-value", new object[] { M_qname, ex.Message });
                            errorCount++;
                        }
                        // The combined string becomes the key for this set in every per-key map.
                        string combinedIndexValues = ii.GetCombinedIndexValues();
                        errorCount += GetDescription(elm_indexValues, combinedIndexValues);
                        errorCount += GetConfiguredValues(elm_indexValues, combinedIndexValues);
                        // The skipNullValue argument is true, so a set without initState stores no
                        // state, and its sub-instrument keeps the whole-instrument state.
                        errorCount += GetInitialState(elm_indexValues, combinedIndexValues, true);
                        JInteger ivs = (JInteger)M_initialStates.Get(combinedIndexValues);
                        if(ivs != null && ivs.IntValue() == STATE_FROZEN)
							errorCount += GetFrozenValue(elm_indexValues, combinedIndexValues);
                        // If two sets produce the same combined key, their configured values merge
                        // into one map, while the later set's description and index object replace
                        // the earlier ones.
                        M_indexKey_indexObjs.Put(combinedIndexValues, ii);
                    }
                }
                // Left null when indexValues elements exist but none contain indexValue children,
                // so the index names alone define the instrument, as with no indexValues at all.
                if (idxList.Size() > 0)
                    this.M_indexValueSet = (InstrumentIndices[])idxList.ToArray(new InstrumentIndices[] { });
            }
            return errorCount;
        }

        /// <summary>
        /// The type attribute is required and must name a type known to InstrumentTypeManager. Each
        /// failure returns one error, and M_type stays null.
        /// </summary>
        private int GetInstrumentType()
        {
            string typestr = M_conf.GetRequiredAttr(M_top, null, "type", "instrument type");
            if (typestr == null)
            {
                return 1;
            }

            M_type = InstrumentTypeManager.getType(typestr);
            if (M_type == null)
            {
                M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                    ErrText, "invalid-type", new object[]{M_qname, typestr});
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Any instrumentURI attribute is an error, whatever its value.
        /// </summary>
        private int GetInstrumentURI()
        {
            int errorCount = 0;
            XmlAttribute attr = M_top.GetAttributeNode("instrumentURI");
            if (attr != null)
            {
                M_conf.ReportError(AgentConfig_Constants.ERROR, M_top,
                                    null, "The attribute \"instrumentURI\" is no longer supported in an ap:instrument element", null);
                errorCount++;
            }

            return errorCount;
        }

        /// <summary>
        /// When the required attribute is missing, M_qname gets a placeholder name and one error is
        /// returned. A name with a colon is resolved through BuildReferenceQName; any other name
        /// becomes a QName without a namespace.
        /// </summary>
        private int GetInstrumentName(AgentConfig newConf)
        {
            int errorCount = 0;
            String qname = M_conf.GetRequiredAttr(M_top, null, "instrumentName", "instrument name");
            //--This should no longer be a namespace:localname
            if (qname == null)
            {
                M_qname = new QName(null, "%none%");
                return 1;
            }
            if (qname.IndexOf(":") >= 0)
                M_qname = newConf.BuildReferenceQName(qname, M_top);
            else
                M_qname = new QName(null, qname);
            // Only the local part is checked, so a prefixed name passes here if its local part is
            // a valid NCName.
            if (!XMLChar.IsValidNCName(M_qname.GetLocalname()))
            {
                errorCount++;
                M_conf.ReportError(AgentConfig_Constants.ERROR, M_top, null,
                                   ErrText, "invalid-inst-name", new object[] { qname });
            }

            return (errorCount);
        }

        private int GetInitialState()
        {
            return GetInitialState(this.M_top, MASTER_INDEX_KEY, false);
        }

        /// <summary>
        /// The skipNullValue argument is false for the whole instrument, so a missing or empty
        /// initState stores STATE_DEFROZEN. For an index set it is true, and nothing is stored.
        /// </summary>
        private int GetInitialState(XmlElement elm_top, string indexKey, bool skipNullValue)
        {
            string str_initstate = elm_top.GetAttribute("initState");
            if ((str_initstate == null)
                || (str_initstate.Length == 0))
            {
				if(!skipNullValue)
					this.M_initialStates.Put(indexKey, new JInteger(STATE_DEFROZEN));
                return 0;
            }
            // A negative result means the text is not a valid state. The error is reported, no
            // entry is stored for this key, and the return stays 0.
            int state = Instrument.ValidateInitialState(str_initstate);
            if (state < 0)
            {
                M_conf.ReportError(AgentConfig_Constants.ERROR, elm_top, null,
                    ErrText, "invalid-ini-state", new object[]{M_qname, str_initstate});
                return 0;
            }
            this.M_initialStates.Put(indexKey, new JInteger(state));
            return 0;
        }

        private int GetDescription()
        {
            return GetDescription(this.M_top, MASTER_INDEX_KEY);
        }

        /// <summary>
        /// An entry is always stored, either the description text or an empty string, which the
        /// size check in ProcessInstrument relies on.
        /// </summary>
        private int GetDescription(XmlElement elm_top, string indexKey)
        {
            // Only the first description child is used; one nested under indexValues belongs to
            // that index value.
            XmlNode descNode = XMLUtil.GetChild(elm_top, AgentConfig_Constants.NAMESPACE, "description");
            if (descNode != null)
            {
                M_descriptions.Put(indexKey, XMLUtils.GetNodeString(descNode));
            }
            else
            {
                M_descriptions.Put(indexKey, "");
            }
            return 0;
        }

        //--Return count of errors.
        private int GetConfiguredValues()
        {
            return GetConfiguredValues(this.M_top, MASTER_INDEX_KEY);
        }

        /// <summary>
        /// Adds to any map already stored for the key rather than replacing it, then stores the map
        /// back, even when it is empty. The map is ordered by InstrumentValue.NameComparator.
        /// </summary>
        private int GetConfiguredValues(XmlElement elm_top, string indexKey)
        {
            int errorCount = 0;
            JTreeMap curValues = (JTreeMap)M_configuredValues.Get(indexKey);
            if (curValues == null)
                curValues = new JTreeMap(InstrumentValue.NameComparator.GetInstance());	// Instrument Value, String

            // Only direct children count: configuredValue elements under indexValues belong to
            // that index value.
            XmlNodeList nl_confValues = elm_top.GetElementsByTagName("configuredValue", AgentConfig_Constants.NAMESPACE);
            for (int idx = 0; idx < nl_confValues.Count; idx++)
            {
                XmlElement elm_confValue = (XmlElement)nl_confValues.Item(idx);
                // The parent test keeps only direct children, so values under an indexValues
                // element are not taken for the whole instrument.
                if (elm_confValue.ParentNode != elm_top)
                    continue;
                string valueName = M_conf.GetRequiredAttr(elm_confValue, null, "name", "configured value name");
                if (valueName == null)
                {
                    errorCount++;
                    continue;
                }
                // When the type was invalid, values are not checked or recorded; the type error
                // has already been counted.
                if (M_type != null)
                {
                    InstrumentValue iv = M_type.FindValue(valueName);
                    if (iv == null)
                    {
                        M_conf.ReportError(AgentConfig_Constants.ERROR, elm_confValue,
                            null, ErrText, "invalid-conf-value", new object[]{M_qname, valueName});
                        errorCount++;
                        continue;
                    }

                    curValues.Put(iv, XMLUtils.GetNodeString(elm_confValue));
                }
            }

            M_configuredValues.Put(indexKey, curValues);
            return errorCount;
        }

        private int GetFrozenValue()
        {
            return GetFrozenValue(this.M_top, MASTER_INDEX_KEY);
        }

        /// <summary>
        /// The frozenValue child is required here. GetRequiredChild returns null when it is
        /// missing, and that counts as one error.
        /// </summary>
        private int GetFrozenValue(XmlElement elm_top, string indexKey)
        {
            XmlNode frozenNode = M_conf.GetRequiredChild(elm_top, AgentConfig_Constants.NAMESPACE,
                                                         "frozenValue", "frozen value");
            if (frozenNode == null)
            {
                return 1;
            }

            M_frozenValues.Put(indexKey, XMLUtils.GetNodeString(frozenNode));
            return 0;
        }

        /// <summary>
        /// Prefixes the local name with the configuration's unique prefix for the name's namespace,
        /// or returns the bare local name when there is none. For example, prefix "sys" and local
        /// name "cpu" give "sys:cpu".
        /// </summary>
        private string GetInstName(AgentConfig conf, QName qname)
        {
            string localName = qname.GetLocalname();
            string prefix = conf.GetUniquePrefix(qname.GetNamespace());
            if (prefix == null)
            {
                return localName;
            }

            return prefix + ":" + localName;
        }

        /// <summary>
        /// Creates the per-key maps empty and clears both index fields, leaving the instrument
        /// scalar until the index readers find index elements.
        /// </summary>
        private void _AP_Init()
        {
            M_initialStates = new HashMap();
            M_descriptions = new HashMap();
            M_configuredValues = new HashMap();
            M_frozenValues = new HashMap();
            M_indexNames = null;
            M_indexValueSet = null;
            M_indexKey_indexObjs = new HashMap();
        }

    }
}
