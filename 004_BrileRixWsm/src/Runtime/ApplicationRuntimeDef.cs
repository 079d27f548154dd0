/*
 * Keeps the runtime state of one application definition: its live instances, its operation
 * contexts looked up by key, and the context property definitions it builds at startup. Instances
 * sit in two maps. CsetHash maps each CorrelationSet to an inner map from correlation key to
 * Application, and NonCorrelatedHash maps a plain key straight to an Application. Both maps are
 * created only when the first instance is added and are dropped by Reset. The lookup methods read
 * these maps to fill an XML context document with each instance's messages, and
 * GarbageCollectInstances disposes the instances whose time has run out.
 */
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Timerutil;
using BrileRix.Wsm.Model;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Wsm.Runtime
{
	
	/// <summary>The runtime version of the ApplicationDef.<br>
	/// Holds a <tt>JHashMap</tt> hash of instances keyed by correlation set.<br>
	/// Maintains the specific application's context property <tt>EveryContext</tt>
	/// and <tt>GroupContext</tt> related objects during the runtime.<br>
	/// Provides an <tt>ExceptionEngine</tt> based on the available optional exception detection features
	/// of the application.
	/// </summary>	
	[Serializable()]
	public  class ApplicationRuntimeDef 
		:ApplicationDef
	{
		public ApplicationRuntimeDef(ExceptionEngine _ee): base()

		{
			// Sets CorrKeySerial to 0, so the first generated non-correlated key uses serial 1.
			InitializeInstanceFields();
			Ee = _ee;
			// OperationHash is filled by AddContext with keys of the form
			// operationName.webServiceId.
			OperationHash = new JHashMap();
		}
		
		public virtual  ExceptionEngine GetExceptionEngine()
		{
			return Ee;
		}
		
		/// <summary>
		/// Builds the property definitions in a fixed order and holds the lock on this throughout.
		/// Confirmations generated from triggers come first, then triggers turned into properties,
		/// then timers. Dependencies are declared only after all of these are added, so the
		/// dependency pass also sees the generated confirmation and timer properties.
		/// </summary>
		public virtual  void  InitializeContextPropertyDefs( ExceptionEngine ee)
		{
			lock(this)
			{
				Lgr.Fine("InitializeContextProperties for Application " + Support.ToString(GetFullName()));
				if (ee.ConfirmationsEnabled()) 
				{
					// Adds the generated rules to ConfirmConditions before the loop below, so they
					// are registered as property definitions together with the declared
					// confirmations.
					AddConfirmationsFromTriggers(Contexts, GetEveryContext());
					for (int i = 0, n = ConfirmConditions.Size(); i < n; i++) 
					{
						DetectionRuleDef drDef = (DetectionRuleDef) ConfirmConditions.Get(i);
						AddContextPropertyDef(drDef);
					}
				}
				if (ee.TriggersEnabled()) 
				{
					for (IJIterator it = Contexts.Iterator(); it.HasNext(); ) 
					{
						WSOpContextDef wsocCtxDef = (WSOpContextDef) it.Next();
						wsocCtxDef.AddTriggersAsProperties();
					}
				}
				for (int i = 0, n = Timers.Size(); i < n; i++) 
				{
					TimerPropertyDef tpDef = (TimerPropertyDef) Timers.Get(i);
					AddContextPropertyDef(tpDef);
				}

				// Every property declares its dependencies against this definition before any
				// correlation dependencies are resolved in the next loop.
				for (IJIterator it = PropertiesIterator(); it.HasNext(); ) 
				{
					ContextPropertyDef cpDef = (ContextPropertyDef) it.Next();
					cpDef.DeclareDependencies(this);
				}

				for (int i = 0, n = ContextProperties.Size(); i < n; i++) 
				{
					ContextPropertyDef cpDef = (ContextPropertyDef) ContextProperties.Get(i);
					cpDef.CorrelationDependencies();
				}
			}
		}
		
		/// <summary>
		/// Collects the trigger conditions of every operation context, then those of the
		/// EveryContext when there is one. Each trigger becomes a confirmation rule.
		/// </summary>
		private void  AddConfirmationsFromTriggers(IJList opCxts, EveryContext evCxt)
		{
			for (IJIterator it = opCxts.Iterator(); it.HasNext(); ) {
				ContextDef opCtxDef = (ContextDef) it.Next();
				IJList trDefs = opCtxDef.GetTriggerConditions();
				for (IJIterator trIter = trDefs.Iterator(); trIter.HasNext(); ) 
				{
					AddConfFromTrigger((TriggerRuleDef)trIter.Next());
				}
			}

			if (evCxt != null) 
			{
				IJList trDefs = evCxt.GetTriggerConditions();
				for (IJIterator trIter = trDefs.Iterator(); trIter.HasNext(); ) 
				{
					AddConfFromTrigger((TriggerRuleDef)trIter.Next());
				}
			}
		}

		private void  AddConfFromTrigger(TriggerRuleDef trDef)
		{
			// The confirmation keeps the trigger's full name and expression. It is flagged
			// built-in and generated, and it carries the trigger's exception template and timer.
			DetectionRuleDef confDef = new DetectionRuleDef(trDef.GetFullName(), trDef.GetExpression());
			confDef.SetBuiltIn(true); 
			confDef.SetExceptionTemplate(trDef.GetExcTemplName());
			confDef.SetGenerated(true);
			confDef.SetTimer(trDef.GetTimer());
			ConfirmConditions.Add(confDef);
		}

		/// <summary>
		/// With no keys given, fills the document from every correlated instance only.
		/// Non-correlated instances are reached only through FindAppIns when keys are supplied. If
		/// neither map has been created yet, nothing is added.
		/// </summary>
		public virtual  void  PopulateContextDocument(JArrayList ckeys, XmlDocument doc, XmlElement parent, MessageFetcher fetcher)
		{
			if (CsetHash == null && NonCorrelatedHash == null)
				return;
			if (ckeys == null || ckeys.Size() == 0)
			{
				if (CsetHash == null)
					return;
				IJSet hashKeys = CsetHash.EntrySet();
				IJIterator keyIter = hashKeys.Iterator();
				while (keyIter.HasNext()) {
					IJMap_Entry keyEntry = (IJMap_Entry) keyIter.Next();
					JHashMap apps = (JHashMap) keyEntry.GetValue();
					IJSet hashSet = apps.EntrySet();
					IJIterator hshIter = hashSet.Iterator();
					while (hshIter.HasNext()) {
						IJMap_Entry hshEntry = (IJMap_Entry) hshIter.Next();
						Application app = (Application) hshEntry.GetValue();
						AddContextsToDoc(app, doc, parent, fetcher);
					}
				}
			} 
			else 
			{
                JArrayList apps = FindAppIns(ckeys);
                for (int i = 0, n = apps.Size(); i < n; i++) 
				{
                    Application app = (Application) apps.Get(i);
					AddContextsToDoc(app, doc, parent, fetcher);
				}
			}
		}

		/// <summary>
		/// Resolves each descriptor to at most one instance and adds each instance only once, so
		/// two keys that lead to the same instance give one entry. A null list returns every
		/// non-correlated instance instead. Keys that match nothing are skipped.
		/// </summary>
		public virtual  JArrayList FindAppIns(JArrayList ckeys)
		{
			JArrayList apps = new JArrayList();
			if (ckeys != null) 
			{
				for (int i = 0, n = ckeys.Size(); i < n; i++) 
				{
					CorrelationKeyDescriptor ckey = (CorrelationKeyDescriptor) ckeys.Get(i);
					Application app = FindAppIns(ckey.CsetIndex, ckey.CsetKey);
					if (app != null) 
					{
						if (!apps.Contains(app)) 
						{
							apps.Add(app);
						}
					}
				}
			} 
			else 
			{
				if (NonCorrelatedHash != null) 
				{
					IJSet hashKeys = NonCorrelatedHash.EntrySet();
					IJIterator keyIter = hashKeys.Iterator();
					while (keyIter.HasNext()) 
					{
						IJMap_Entry keyEntry = (IJMap_Entry) keyIter.Next();
						apps.Add(keyEntry.GetValue());
					}
				}
			}
			return apps;
		}

		/// <summary>
		/// Searches non-correlated instances first and then every correlated map, returning the
		/// first whose IsInstance accepts the id. Returns null when none does. This is a linear
		/// scan over all instances.
		/// </summary>
		public virtual  Application FindAppIns(long instanceID)
		{
			if (NonCorrelatedHash != null) 
			{
				IJSet hashKeys = NonCorrelatedHash.EntrySet();
				IJIterator keyIter = hashKeys.Iterator();
				while (keyIter.HasNext()) 
				{
					IJMap_Entry keyEntry = (IJMap_Entry) keyIter.Next();
					Application app = (Application) keyEntry.GetValue();
					if (app.IsInstance(instanceID))
						return app;
				}
			}
			if (CsetHash != null) 
			{
				IJSet hashKeys = CsetHash.EntrySet();
				IJIterator keyIter = hashKeys.Iterator();
				while (keyIter.HasNext()) 
				{
					IJMap_Entry keyEntry = (IJMap_Entry) keyIter.Next();
					JHashMap apps = (JHashMap) keyEntry.GetValue();
					IJSet hashSet = apps.EntrySet();
					IJIterator hshIter = hashSet.Iterator();
					while (hshIter.HasNext()) 
					{
						IJMap_Entry hshEntry = (IJMap_Entry) hshIter.Next();
						Application app = (Application) hshEntry.GetValue();
						if (app.IsInstance(instanceID))
							return app;
					}
				}
			}
			return (null);
		}
		public virtual  Application FindAppIns(int csetIndex, string csetKey)
		{
			// The reserved index selects the flat non-correlated map. Any other value is used as a
			// position in CorrelationSets, and the result is the root of the matching instance.
			if (csetIndex == Application.NONCORRELATEDINDEX) 
			{
				return NonCorrelatedHash == null ? null : (Application) NonCorrelatedHash.Get(csetKey);
			} 
			else 
			{
				CorrelationSet cset = (CorrelationSet) CorrelationSets.Get(csetIndex);
				return GetAppInstance(cset, csetKey);
			}
		}

		/// <summary>
		/// Holds the instance's context write lock while its messages are copied, and releases it
		/// in finally even if adding a message throws.
		/// </summary>
		private  void  AddContextsToDoc(Application app, XmlDocument doc, XmlElement parent, MessageFetcher fetcher)
		{
			app.AcquireContextForWrite();
			try 
			{
				int numMsgsFetched = app.GetNumMesgsFetched();
				for (IJIterator it = app.MsgPropIterator(true); it.HasNext(); ) 
				{
					MsgCxtProperty prop = (MsgCxtProperty) it.Next();
					AddMessageToDoc(app, doc, parent, prop, fetcher);
					numMsgsFetched++;
				}
				// too many messages fetched, we can purge this instance
				if (!HasCorrelations() && numMsgsFetched == 2) 
				{
					app.Dispose();
				} 
				else 
				{
					app.SetNumMesgsFetched(numMsgsFetched);
				}
			} 
			finally 
			{
				app.ReleaseContextForWrite();
			}
		}
		
		/// <summary>
		/// Builds a container element for one message property and fills it from the in-memory
		/// value, or else from the fetcher at the logged address. If no message is found, it logs
		/// and returns without appending anything to parent.
		/// </summary>
		private  void  AddMessageToDoc(Application app, XmlDocument doc, XmlElement parent, MsgCxtProperty prop, MessageFetcher fetcher)
		{
			bool finerLoggable = Lgr.IsLoggable(Level.FINER);
			
			if (finerLoggable) 
			{
				Lgr.Log(Level.FINER, "adding messsage to context doc: " + Support.ToString(prop.GetServiceName()) + '.' + Support.ToString(prop.GetOperationName()) + '.' + Support.ToString(prop.GetPhase()));
			}
			
			XmlElement msgElement = Application.CreateContainer(doc, prop);
			DocumentInstance msg = (DocumentInstance) prop.GetValue();
			if (msg == null) 
			{
				if (prop.HasLogAddress()) 
				{
					if (finerLoggable) 
					{
						Lgr.Log(Level.FINER, "fetching message from address: " + Support.ToString(prop.GetLogAddress()));
					}
					msg = fetcher.FetchWsMsg(prop.GetServiceName(), prop.GetLogAddress());
				}
				
				if (msg == null) 
				{
					Lgr.Severe("Message is missing: " + Support.ToString(app.GetAppDef().GetFullName()) + ", " + Support.ToString(prop.GetMessageName()));
					return ;
				}
			}
			
			// The message root belongs to another document. An XmlDocument only accepts nodes it
			// owns, so the node is imported into doc before it is appended.
			XmlNode msgNode = XMLUtils.ImportNode(msg.GetDOM().DocumentElement, doc);
			msgElement.AppendChild(msgNode);
			if (finerLoggable) 
			{
				Lgr.Log(Level.FINER, "adding message internal properties to context doc");
			}
			
			// Looks up the operation's runtime context so that internal properties for this
			// message phase can be read from the instance.
			WebServiceOperationContextRuntimeDef wsocDef = (WebServiceOperationContextRuntimeDef) app.GetAppDef().GetWebServiceOperationData(prop.GetServiceName(), prop.GetOperationName());
			
			InternalContextPropertyDef arrivalDef = wsocDef.FindInternalProperty(2, prop.GetPhaseCode());
			InternalContextProperty arrivalProp = (InternalContextProperty) app.GetContextProperty(arrivalDef.GetQualifiedName());
			if (arrivalProp == null) 
			{
				Lgr.Severe("Message has arrived, but has no arrival time?");
			} 
			else 
			{
				// A missing arrival property is only logged. The element is still appended, just
				// without the arrivalTime attribute.
				msgElement.SetAttribute("arrivalTime", arrivalProp.GetValue().ToString());
			}
			
			InternalContextPropertyDef senderDef = wsocDef.FindInternalProperty(3, prop.GetPhaseCode());
			InternalContextProperty senderProp = (InternalContextProperty) app.GetContextProperty(senderDef.GetQualifiedName());
			// The sender attribute is written only when the property exists and has a value.
			if ((senderProp != null) && senderProp.HasValue()) 
			{
				msgElement.SetAttribute("sender", senderProp.GetValue().ToString());
			}
			parent.AppendChild(msgElement);
		}

		/// <summary>
		/// Collects every correlated and non-correlated instance whose time has run out at curTime,
		/// then disposes them in a second pass.
		/// </summary>
		protected internal virtual void  GarbageCollectInstances(long curTime)
		{
			bool finerLoggable = Lgr.IsLoggable(Level.FINER);
			// The list is created only when some instance has expired, so a pass with nothing to
			// dispose allocates nothing.
			JArrayList disposers = null;
			if (CsetHash != null) 
			{
				IJSet hashKeys = CsetHash.EntrySet();
				for (IJIterator keyIter = hashKeys.Iterator(); keyIter.HasNext(); ) 
				{
					IJMap_Entry keyEntry = (IJMap_Entry) keyIter.Next();
					JHashMap apps = (JHashMap) keyEntry.GetValue();
					IJSet hashSet = apps.EntrySet();
					for (IJIterator hshIter = hashSet.Iterator(); hshIter.HasNext(); ) 
					{
						IJMap_Entry hshEntry = (IJMap_Entry) hshIter.Next();
						Application app = (Application) hshEntry.GetValue();
						if (app.IsTimeToDie(curTime)) 
						{
							if (finerLoggable) 
							{
								Lgr.Finer("disposing a timed out application instance");
							}
							if (disposers == null) 
							{
								disposers = new JArrayList();
							}
							disposers.Add(app);
						}
					}
				}
			}
			if (NonCorrelatedHash != null) 
			{
				for (IJIterator hshIter = NonCorrelatedHash.EntrySet().Iterator(); hshIter.HasNext(); ) 
				{
					Application app = (Application) ((IJMap_Entry) hshIter.Next()).GetValue();
					if (app.IsTimeToDie(curTime)) 
					{
						if (disposers == null) 
						{
							disposers = new JArrayList();
						}
						disposers.Add(app);
					}
				}
			}

			// Disposal runs only after the loops over the entry sets have finished, so the
			// maps are not walked while instances are being disposed.
			if (disposers != null) 
			{
				for (IJIterator it = disposers.Iterator(); it.HasNext(); ) 
				{
					Application app = (Application) it.Next();
					app.Dispose();
				}
			}
		}
		
		/// <summary>
		/// CsetHash holds the two-level CorrelationSet to key to Application map. NonCorrelatedHash
		/// maps key to Application. CorrKeySerial numbers the generated keys and is shared by all
		/// calls under the lock on this.
		/// </summary>
		private  static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.runtime.ApplicationRuntimeDef");
		protected internal  JHashMap OperationHash;
		protected internal  ExceptionEngine Ee;
		protected internal  JHashMap CsetHash;
		protected internal  JHashMap NonCorrelatedHash;
		internal int CorrKeySerial;
		
		/// <summary>
		/// The key must use the same operationName.webServiceId form built in AddContext. For
		/// example, operation Buy on service id S1 gives Buy.S1.
		/// </summary>
		public virtual  WebServiceOperationContextRuntimeDef LookupContext(string key)
		{
			return (WebServiceOperationContextRuntimeDef) OperationHash.Get(key);
		}

		public override void  AddContext(WSOpContextDef wsocDef)
		{
			base.AddContext(wsocDef);
			// The context is always passed to the base class. It is indexed for LookupContext only
			// when it has a web service operation definition.
			if (wsocDef != null) 
			{
				WebServiceOperationDef wsDef = wsocDef.GetWebServiceOperationDef();
				if (wsDef != null)
				{
					string key = Support.ToString(wsocDef.GetOperationName()) + "." + Support.ToString(wsocDef.GetWebServiceId());
					OperationHash.Put(key, wsocDef);
				}
			}
		}

		public virtual  void  RemoveContext(WSOpContextDef wsocDef)
		{
			if (wsocDef == null)
			{
				OperationHash.Remove(wsocDef);
				return;
			}
			string key = Support.ToString(wsocDef.GetOperationName()) + "." + Support.ToString(wsocDef.GetWebServiceId());
			OperationHash.Remove(key);
		}

		/// <summary>
		/// After the base dump, logs each context property definition indented two more spaces than
		/// the heading.
		/// </summary>
		public override  void  Dump(string indent)
		{
			base.Dump(indent);
			Lgr.Fine(Support.ToString(indent) + "Context Property Definitions");
			string newIndent = Support.ToString(indent) + "  ";
			for (int i = 0, n = ContextProperties.Size(); i < n; i++) 
			{
				ContextPropertyDef cpDef = (ContextPropertyDef) ContextProperties.Get(i);
				cpDef.Dump(newIndent);
			}
		}

		/// <summary>
		/// Returns the root of every instance stored under the set, one per map entry. An empty
		/// list comes back when the set or the maps are absent. This method does not take the lock
		/// on this.
		/// </summary>
		public virtual  JArrayList GetAppInstances(CorrelationSet correlationSet)
		{
			JArrayList apps = new JArrayList();
			if (CsetHash != null) 
			{
				JHashMap hh = (JHashMap) CsetHash.Get(correlationSet);
				if (hh != null) 
				{
					IJSet hashSet = hh.EntrySet();
					for (IJIterator hshIter = hashSet.Iterator(); hshIter.HasNext(); ) 
					{
						IJMap_Entry hshEntry = (IJMap_Entry) hshIter.Next();
						Application app = (Application) hshEntry.GetValue();
						apps.Add(app.GetRoot());
					}
				}
			}
			return apps;
		}

		/// <summary>
		/// Runs under the lock on this. Returns the root of the stored instance rather than the
		/// stored object itself, or null when the set, the key or the maps are missing.
		/// </summary>
		public virtual  Application GetAppInstance(CorrelationSet correlationSet, string correlationKey)
		{
			lock(this)
			{
				Application app = null;
				if (CsetHash != null) 
				{
					JHashMap cset = (JHashMap) CsetHash.Get(correlationSet);
					if (cset != null) 
					{
						app = (Application) cset.Get(correlationKey);
						if (app != null) 
						{
							app = app.GetRoot();
						}
					}
				}
				return app;
			}
		}

		/// <summary>
		/// Drops both instance maps. They are recreated by the next AddAppInstance. CorrKeySerial
		/// is not reset, so generated keys keep counting upward.
		/// </summary>
		public virtual  void  Reset()
		{
			CsetHash = null;
			NonCorrelatedHash = null;
		}
		
		/// <summary>
		/// Creates the outer and inner maps on demand. A second instance stored under the same set
		/// and key replaces the first in the map. The instance also records the correlation itself
		/// through AddCorrelation. A null app adds nothing.
		/// </summary>
		public virtual  void  AddAppInstance(Application app, CorrelationSet correlationSet, string correlationKey)
		{
			lock(this)
			{
				if (app != null) 
				{
					if (CsetHash == null) 
					{
						CsetHash = new JHashMap();
					}
					JHashMap cset = (JHashMap) CsetHash.Get(correlationSet);
					if (cset == null) 
					{
						cset = new JHashMap();
						CsetHash.Put(correlationSet, cset);
					}
					cset.Put(correlationKey, app);
					app.AddCorrelation(correlationSet, correlationKey);
				}
			}
		}

		public virtual  void  RemoveAppInstance(CorrelationSet correlationSet, string correlationKey)
		{
			lock(this)
			{
				// A null set means the key belongs to the flat non-correlated map.
				if (correlationSet == null) 
				{
					if (NonCorrelatedHash != null) 
					{
						NonCorrelatedHash.Remove(correlationKey);
					}
				} 
				else 
				{
					if (CsetHash != null) 
					{
						JHashMap cset = (JHashMap) CsetHash.Get(correlationSet);
						if (cset != null) 
						{
							cset.Remove(correlationKey);
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores an instance in the non-correlated map. With no descriptor, a key is made as
		/// generatedKey followed by the incremented serial, so the first one uses serial 1. The
		/// instance records a null set with that key.
		/// </summary>
		public virtual  void  AddAppInstance(Application app, CorrelationKeyDescriptor key)
		{
			lock(this)
			{
				string csetKey = null;
				if (key == null) 
				{
					CorrKeySerial++;
					csetKey = "generatedKey" + Support.ToString(JInteger.ToString(CorrKeySerial));
				} 
				else 
				{
					csetKey = key.CsetKey;
				}
				if (NonCorrelatedHash == null) 
				{
					NonCorrelatedHash = new JHashMap();
				}
				NonCorrelatedHash.Put(csetKey, app);
				app.AddCorrelation(null, csetKey);
			}
		}

		private void InitializeInstanceFields()
		{
			CorrKeySerial = 0;
		}
	}
}
