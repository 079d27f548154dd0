/*
 * Records instrument values into a named snapshot buffer as XML, and can reset or delete those
 * instruments after each recording. The constructor reads the XML configuration and checks it
 * against the instrument manager. It also gives each valid instrument a mutex that belongs to this
 * action. PostConfiguration then builds the sorted, de-duplicated list of locks that Notify must
 * hold. Notify holds those locks while it serializes each instrument and resets or deletes it,
 * releases them, and only then appends the XML to the buffer. Reference actions skip configuration
 * and take their synopsis from the action they resolve to.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Semaphore;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;


namespace BrileRix.Monitoring {
	public class RecordValueAction : BrileRix.AgentNS.Action {
		private static readonly String CLASS_NAME = "com.brilerix.agent.monitoring" + ".RecordValueAction";
		private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
		private static BrileRix.Util.Text.TextManager Errors = Package.Errors;
		private String Synopsis = "recordValue";
		private IJList M_instruments = new JArrayList();
		private QName M_bufferName;
		/// <summary>
		/// Named after the action and handed to every instrument that passes validation. It is also
		/// the only required lock when no resetting or deleting instrument contributes locks.
		/// </summary>
		private Semaphore M_recordGroupLock = null;
		/// <summary>
		/// Stays null until PostConfiguration or AddToResetLocks fills it. Notify acquires and
		/// releases exactly this list.
		/// </summary>
		private IJList M_requiredLocks = null;

		/// <summary>
		/// Private class to hold configuration properties for each instrument that will be recorded.
		/// </summary>
		internal class InstrumentProperty {
			internal QName Qname;
			internal bool Reset;
			internal bool Delete;
			internal IJList Measurements;

			public InstrumentProperty(QName instQName, bool instReset, bool instDelete, IJList recordMeasurements) {
				Qname = instQName;
				Reset = instReset;
				Delete = instDelete;
				Measurements = recordMeasurements;
			}
		}

		public RecordValueAction(AgentConfig conf, XmlElement root, DocumentInstanceManager diManager, IJMap buffers) : base(conf, root) {
			// A reference action gets no lock and no configuration, so its fields keep their
			// defaults.
			if (!IsAnyReference()) {
				// Created before Configure because Configure passes it to each instrument through
				// SetLock.
				M_recordGroupLock = new MutexImp(GetName());
				
				Configure(conf, root, diManager, buffers);
			}
		}

		/// <summary>
		/// Get the description of the action.
		/// </summary>
		/// <returns>
		/// The description of the action.
		/// </returns>
		public override String GetSynopsis() {
			if (IsAnyReference()) {
				return Resolve().GetSynopsis();
			}
			else {	
				return Synopsis;
			}
		}

		public override Result Notify(Context ctx) {
			bool fine = M_logger.IsLoggable(Level.FINE);

			AgentConfig conf = ctx.GetConfig();
			MonitoringConfigurer configurer = (MonitoringConfigurer) conf.GetFacilityConfig("com.brilerix.monitoring");
			DocumentInstanceManager diManager = configurer.GetDocumentInstanceManager();

			JHashMap snapshotBuffers = configurer.GetSnapshotBuffers();
			SnapshotBufferHandler snapshotBuffer = null;
			// When no buffers exist or none has this name, snapshotBuffer stays null and the
			// action only logs before continuing the phase.
			if (!snapshotBuffers.IsEmpty()) {
				snapshotBuffer = (SnapshotBufferHandler) snapshotBuffers.Get(M_bufferName);
			}

			if(diManager != null && snapshotBuffer != null) {
				XMLCreator recordCreator = new XMLCreator(false);

				// Set only when acquisition succeeds, so the finally block never releases locks
				// this call does not hold.
				bool hold_locked = false;
				try {
					hold_locked = MutexManager.Acquire_multiple(M_requiredLocks);
					IJIterator instIt = M_instruments.Iterator();
					while(instIt.HasNext()) {
						InstrumentProperty inst = (InstrumentProperty) instIt.Next();
						if(inst.Qname == null) {
							continue;
						}

						Instrument currentInst = diManager.GetInstrument(inst.Qname);
						// The test below reduces to: skip when the instrument is indexed and
						// either has no member instances or shows no value change after reset.
						// Every non-indexed instrument is recorded.
						if(currentInst != null) {
							/// Determine if we can record values for the instrument and if 
							/// processing it won't cause problems. Here we don't process an
							/// instrument for two reasons: 
							///     * If the instrument is an indexed instrument with no static
							///       instanes.
							///     * For the time being indexed instruments with no value change
							///       upon reset are not supported. This is because we only
							///       process the root instance on indexed instrument. We need
							///       to somehow to reference the affected index values in order
							///       to reset the measurements for those indices.
							if (!(currentInst.IsAnIndexedInstrument() && 
								(!currentInst.IsAnIndexedInstrument() || 
								 !currentInst.HasMemberInstances() ||
								 !currentInst.IsThereValueChangeAfterReset()))) {

								// Each recorded instrument becomes one sibling instrumentValue
								// element that declares its own namespace prefix. Its name
								// attribute holds the instrument's QName text.
								int instElemTag = recordCreator.BeginElement("ap" + ":instrumentValue");
								recordCreator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
								recordCreator.AddAttr("name", inst.Qname.ToString());
								if(M_logger.IsLoggable(Level.FINER) && snapshotBuffer == null) {
									M_logger.Log(Level.FINER, Errors.GetText("proc-inst", new Object [] {inst.Qname, new JBoolean(inst.Reset)}));
								}

								// Only the configured measurement names are passed, and the
								// instrument's namespace is used for the values written under the
								// element.
								InstrumentElement.CreateElementForSnapshotBuffer(currentInst, inst.Qname.GetNamespace(), recordCreator, inst.Measurements);

								recordCreator.EndElement(instElemTag);

								// Reset runs after serialization, so the buffer receives the
								// values as they were before the reset. Delete takes precedence:
								// with both flags set, ResetAll(true) is called and Reset is not.
								if(inst.Reset || inst.Delete) {
									if(inst.Delete) {
										currentInst.ResetAll(inst.Delete);
									} else {
										currentInst.Reset();
									}
								}
							}
							else {
								if(M_logger.IsLoggable(Level.FINER)) {
									M_logger.Log(Level.FINER, Errors.GetText("skip-indexed-inst", new Object[] {inst.Qname}));
								}
							}
						}
						else {
							String msg = Errors.GetText("skip-inst", new Object[] {inst.Qname});
							if(M_logger.IsLoggable(Level.FINER)) {
								M_logger.Log(Level.FINER, msg);
							}
							// A missing instrument marks the context with an error, but the loop
							// goes on and the action still returns CONTINUE_PHASE.
							ctx.SetErrorStatus(this, "Server.InvalidAction", null, msg, null);
						}
					}
				}
				catch(Exception e) {
					// Any exception returns a processing fault before the buffer is written, and
					// the finally block still releases the held locks.
					return ctx.SetProcessingFault(this, "Server.UnexpectedException", e, Errors.GetText("unexpected-exception"), new Object[] {"recordValue"});
				}
				finally
				{
					if(hold_locked)
						MutexManager.Release_multiple(M_requiredLocks);
				}
					
				// The write happens after the locks are released, so buffer I/O never runs while
				// the instruments are locked.
				snapshotBuffer.RecordToBuffer(recordCreator.ToString());

				if(M_logger.IsLoggable(Level.FINER)) {
					if(snapshotBuffer == null) {
						M_logger.Log(Level.FINER, Errors.GetText("record-rec", new Object[] {M_bufferName, recordCreator.ToString()}));
					}
				}
			}
			else {
				if(M_logger.IsLoggable(Level.FINER)) {
					if(snapshotBuffer == null) {
						M_logger.Log(Level.FINER, Errors.GetText("skip-record-no-buffer", new Object[] {M_bufferName}));
					}
					if(diManager == null) {
						M_logger.Log(Level.FINER, Errors.GetText("skip-record-no-inst"));
					}
				}
			}

			return BrileRix.AgentNS.Action.Result.CONTINUE_PHASE;
		}

		/// <summary>
		/// Builds the synopsis from the names that pass parsing. For example, instruments a and b
		/// with buffer buf give "recordValue of (a b) to buf".
		/// </summary>
		private void Configure(AgentConfig conf, XmlElement root, DocumentInstanceManager diManager, IJMap buffers) {
			StringBuilder sb = new StringBuilder("recordValue of (");
			String ref_ = conf.GetRequiredAttr(root, null, "snapshotBufferName", "snapshot buffer name");
			M_bufferName = conf.BuildReferenceQName(ref_, root);

			XmlNodeList insts = root.GetElementsByTagName("instrument", "http://namespace.brilerix.com/amf");

			for(int i = 0 ; i < insts.Count ; i++) {
				XmlElement instElement = (XmlElement) insts.Item(i);
				ref_ = conf.GetRequiredAttr(instElement, null, "ref", "instrument name");
				// An instrument element missing its ref or reset attribute is left out of
				// M_instruments entirely.
				if(ref_ == null) {
					continue;
				}

				String isReset = conf.GetRequiredAttr(instElement, null, "reset", "instrument reset flag");
				if(isReset == null) {
					continue;
				}

				// GetAttribute yields an empty string when the attribute is absent, so a missing
				// delete attribute means false.
				String isDelete = instElement.GetAttribute("delete");
				if(isDelete == null || isDelete.Equals("")) {
					isDelete = "false";
				}

				// Measurement names are collected in document order, and a measurement element
				// without a name is skipped.
				XmlNodeList measurements = instElement.GetElementsByTagName("measurement", "http://namespace.brilerix.com/amf");
				IJList recordMeasurements = new JArrayList();
				for(int ii = 0 ; ii < measurements.Count ; ii++) {
					XmlElement meas = (XmlElement) measurements.Item(ii);
					String measName = conf.GetRequiredAttr(meas, null, "name", "measurement name");
					if(measName == null) {
						continue;
					}

					recordMeasurements.Add(measName);
				}
		
				QName instQName = conf.BuildReferenceQName(ref_, root);

				InstrumentProperty inst = new InstrumentProperty(instQName, JBoolean.ValueOf(isReset).BooleanValue(), JBoolean.ValueOf(isDelete).BooleanValue(), recordMeasurements);
				M_instruments.Add(inst);
				if(i > 0) {
					sb.Append(" ");
				}

				sb.Append(instQName);
			}

			sb.Append(") to ");
			sb.Append(M_bufferName);

			Synopsis = sb.ToString();

			// A missing buffer is reported as a configuration error, but configuration continues
			// so that the instrument checks still run.
			if(buffers.Get(M_bufferName) == null) {
				conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "no-buffer", new Object[] {M_bufferName});
			}

			/// Test if measurements being reset/deleted are configurable
			if(M_instruments.Size() > 0) {
				for(int i = 0 ; i < M_instruments.Size() ; i++) {
					InstrumentProperty inst = ((InstrumentProperty) M_instruments.Get(i));
					Instrument instrument = null;

					instrument = diManager.GetInstrument(inst.Qname);
					if(instrument == null) {
						conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "no-inst", new Object[] {inst.Qname});
					}
					else if (inst.Delete && !instrument.IsDynamic()) {
						conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "option-for-dynamic", new Object[] {instrument.GetName()});
					}
					else {
						// Only instruments that exist and pass the delete check receive the group
						// lock.
						instrument.SetLock(M_recordGroupLock);
					
						// Each configured name must be a key of the instrument type's value map.
						// For example, with type values {count, max} and configured {count, avg},
						// exactly one error is reported, for avg.
						if(inst.Measurements.Size() > 0) {
							IJMap values = instrument.GetInstrumentType().GetValues();
							IJList measNames = new JArrayList(values.KeySet());
							IJIterator it = inst.Measurements.Iterator();
							while(it.HasNext()) {
								bool testForFound = false;
								String measName = (String) it.Next();
								IJIterator instIt = measNames.Iterator();
								while(instIt.HasNext()) {
									ref_ = (String) instIt.Next();
									if(ref_.Equals(measName)) {
										testForFound = true;
										break;
									}
								}
								if(!testForFound) {
									conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "no-measurement", new Object[] {measName, inst.Qname, instrument.GetInstrumentType().GetName()});
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// At this time all instruments must be references and we have already checked this earlier.
		/// </summary>
		public virtual void PostConfiguration(DocumentInstanceManager diManager) {
			IJIterator instIt = M_instruments.Iterator();
			while(instIt.HasNext()) {
				InstrumentProperty inst = (InstrumentProperty) instIt.Next();
				if(inst.Qname == null) {
					continue;
				}

				// Instruments that are only recorded add no locks. Only those that are reset or
				// deleted contribute their locks.
				if(!(inst.Reset || inst.Delete)) {
					continue;
				}
				
				Instrument currentInst = diManager.GetInstrument(inst.Qname);
				if(currentInst != null) {
					IJList instLocks = currentInst.GetLock();
					if(instLocks != null && instLocks.Size() > 0) {
						for(int i = 0 ; i < instLocks.Size() ; i++) {
							Semaphore curMutex = (Semaphore) instLocks.Get(i);
							AddToResetLocks(curMutex);
						}
					}
				}
			}

			// Sorting with the MutexManager comparator makes the acquisition order of a collected
			// list independent of the order in which instruments were configured.
			if(M_requiredLocks != null) {
				JCollections.Sort(M_requiredLocks, MutexManager.MutexComparator.Sorter);
			}
			else {
				// With no reset or delete locks, the action still serializes against its own
				// instruments through the group lock alone.
				M_requiredLocks = new JArrayList();
				M_requiredLocks.Add(M_recordGroupLock);
			}
		}

		/// <summary>
		/// Creates the list lazily and adds a mutex only when no entry with the same GetId is
		/// already present, so shared locks are acquired once.
		/// </summary>
		private void AddToResetLocks(Semaphore curMutex) {
			bool dup_found = false;

			if(M_requiredLocks == null) {
				M_requiredLocks = new JArrayList();
			}

			for(int j = 0 ; j < M_requiredLocks .Size() ; j++) {
				Semaphore addedMutex = (Semaphore) M_requiredLocks.Get(j);
				if (addedMutex.GetId() == curMutex.GetId()) {
					dup_found = true;
					break;
				}
			}
			if(!dup_found) {
				M_requiredLocks.Add(curMutex);
			}
		}

		public virtual QName GetBufferName() {
			return M_bufferName;
		}

		/// <summary>
		/// Writes the buffer name, each instrument with its reset flag, and its configured
		/// measurements to standard output. The delete flag is not printed.
		/// </summary>
		public virtual void DumpAction() {
			JSystem.Out.Println("\tAction Name = " + GetName() + " snapshot buffer name = " +  M_bufferName);

			IJIterator instIt = M_instruments.Iterator();
			while(instIt.HasNext()) {
				InstrumentProperty currentInst = (InstrumentProperty) instIt.Next();

				JSystem.Out.Println("\t  instrument = " + currentInst.Qname + " resetFlag = " + currentInst.Reset);
				IJIterator measIt = currentInst.Measurements.Iterator();
				while(measIt.HasNext()) {
					String measurement = (String) measIt.Next();
					JSystem.Out.Println("\t\tmeasurement = " + measurement);
				}
			}
		}
	}
}
