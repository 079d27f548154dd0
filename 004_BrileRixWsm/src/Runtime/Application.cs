using BrileRix.DataStore.Data;
using BrileRix.Ecmascript;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Wsm.Model;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using DOM = BrileRix.Xmlaccess.Xml.DOM;
using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
using StringBuilderMappings = BrileRix.System_Mappings.StringBuilder;
using System;
using System.Text;

using System.Xml;


namespace BrileRix.Wsm.Runtime {
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	public class Application {
		private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.runtime.Application");

		/// <summary>
		/// The index value of a CorrelationSet used to indicate that the ApplicationInstance is not correlated. </summary>
		public static int NONCORRELATEDINDEX = -99;

		protected internal ApplicationRuntimeDef Aprdf;

		// Keys associate with this ApplicationInstance
		protected internal JArrayList Ckeys;//List<CorrelationKeyDescriptor>
		// Nested group instances.
		protected internal JArrayList Child;//List<Application>
		protected internal long    MStartTime;
		protected internal bool    BTerminationPending;
		// Parent application instance
		protected internal Application Parent;

		public ScriptObject ScriptContext;
		public JHashMap ScriptOpHash;
		public long OldestMessageArrivalTime = long.MaxValue;// arrival time of the oldest message in the Application Instance
		public long NewestMessageArrivalTime = 0; // arrival time of the newest message in the Application Instance

		private JHashMap     ContextPropertyHash;//Map<String, CProperty>
		private JArrayList   MesgProperties;//MessageContextProperties
		private int          NMesgsFetched = 0;
		private JArrayList MExceptions;//List<ExceptionInstances>
		private DataHolder MDataHolder;
		private ExceptionEngine Ee = null;
		private ReadWriteLock MLock;

		private Application() {
			_AP_Init();
			MLock = new ReadWriteLock("ApplicationInstance");
		}

		public Application(ExceptionEngine _ee, ApplicationRuntimeDef _aprdf, long startTime) : this() {
			Ee = _ee;
			Aprdf = _aprdf;
			MStartTime = startTime;

			if (Ee == null) {
				MExceptions = new JArrayList();
			}
		}

		/// <summary>
		/// Acquires write access to this Application, child Applications and 
		/// ContextProperties.
		/// </summary>
		public virtual void AcquireContextForWrite() {
			// Locking always starts at the root, so locking from any node covers the whole tree
			// rather than just the subtree below this node.
			Application root = GetRoot();
			root.AcquireTreeForWrite();
		}

		/// <summary>
		/// Releases write access from this Application, child Applications and 
		/// ContextProperties.
		/// </summary>
		public virtual void ReleaseContextForWrite() {
			Application root = GetRoot();
			root.ReleaseTreeForWrite();
		}

	
		// Pre-order Traversal of tree of Applications to acquire write lock
		private void AcquireTreeForWrite() {
			// Locks are taken parent first, then children in list order, so every caller that
			// locks the tree takes them in the same order. Adding a child while a traversal is in
			// progress would change which locks are held.
			MLock.AcquireForWrite();

			// if I have child Instances ask them to acquire the lock
			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application child = (Application) Child.Get(i);
					child.AcquireTreeForWrite();
				}
			}
		}

		// Post-order Traversal of tree of Applications to release write lock
		private void ReleaseTreeForWrite() {
			// if I have child Instances ask them to release the lock
			if (Child != null) {
				// Children are released in reverse order and before this node, which exactly
				// undoes the acquisition order used by AcquireTreeForWrite.
				for (int i = Child.Size() - 1; i >= 0; i--) {
					Application child = (Application) Child.Get(i);
					child.ReleaseTreeForWrite();
				}
			}

			MLock.ReleaseWrite();
		}

		/// <summary>
		/// Returns a reference to a ApplicationRuntimeDef object that represents the definition of this application. </summary>
		/// <returns> a reference to a ApplicationRuntimeDef object that represents the definition of this application. </returns>
		public virtual ApplicationRuntimeDef GetAppDef() {
			return Aprdf;
		}

		/// <summary>
		/// Returns a reference to the root Application for this Application.  If this is the
		/// root Application then this method will return a reference to itself.
		/// </summary>
		/// <returns> a reference to the root Application </returns>
		public virtual Application GetRoot() {
			if (Parent == null) {
				return this;
			}
			return Parent.GetRoot();
		}

		/// <summary>
		/// Add a Application to the list of child Applications
		/// </summary>
		/// <param name="app"> the Application to be added </param>
		public virtual void AddChild(Application app) {
			try {
				// The lock is taken on this tree before the child is attached. The child's own
				// tree is then locked separately, so both trees are held while they are joined.
				AcquireContextForWrite();
				if (Child == null) {
					Child = new JArrayList();
				}

				// This locks the child's tree, but the finally block releases only this tree.
				// After SetParent the child belongs to this root, and because its lock was taken
				// before it joined, releasing this root's tree also releases it.
				app.AcquireContextForWrite();
				Child.Add(app);

				// Exceptions are pooled at the root only when no ExceptionEngine is set, because
				// MExceptions is allocated only in that case.
				if (Ee == null) {
					//transfer exceptions to root group instance
					GetRoot().GetExceptions().AddAll(app.GetExceptions());
					app.ClearExceptions();
				}
				// The parent is set last, so GetRoot on the child still resolves to the child's
				// own tree while its locks and exceptions are being handled.
				app.SetParent(this);
			} finally {
				ReleaseContextForWrite();
			}
		}

		/// <summary>
		/// Sets the termination pending flag for this Application and all child Applications.
		/// </summary>
		/// <param name="value"> true or false </param>
		public virtual void SetTerminationPending(bool value) {
			GetRoot().SetTerminationPendingInternal(value);
		}

		private void SetTerminationPendingInternal(bool value) {
			BTerminationPending = value;

			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application child = (Application) Child.Get(i);
					child.SetTerminationPendingInternal(value);
				}
			}
		}

		/// <summary>
		/// Returns the parent Application or null if this Application has no parent.
		/// </summary>
		/// <returns> the parent Application or null </returns>
		public virtual Application GetParent() {
			return Parent;
		}

		/// <summary>
		/// Sets the parent of this Application to the specified Application.
		/// </summary>
		public virtual void SetParent(Application app) {
			Parent = app;
		}

		/// <summary>
		/// Returns true if any ContextProperty for this application or any of it's 
		/// itch application are not resolved and are not alwaysResolvable.
		/// 
		/// confirmationCondition is the only test right now.
		/// 
		/// </summary>
		public virtual bool AnyUnresolvedConditions() {
			// Confirmation conditions and the trigger conditions of every context are checked
			// together, and the first property that decides the result stops the scan.
			bool bDebug = Lgr.IsLoggable(Level.FINER);

			JArrayList condList = new JArrayList();
			// add any confirmationConditions
			condList.AddAll(Aprdf.GetConfirmationConditions());

			// add any transitionConditions
			IJIterator iter = Aprdf.GetContexts().Iterator();
			while (iter.HasNext()) {
				WSOpContextDef curContext = (WSOpContextDef) iter.Next();

				condList.AddAll(curContext.GetTriggerConditions());
			}

			bool bResult = false;
			for (int i = 0, sz = condList.Size(); i < sz; i++) {
				DetectionRuleDef detectionRule = (DetectionRuleDef) condList.Get(i);
				string detectionRuleName = detectionRule.GetQualifiedName();
				ContextProperty cp = GetContextProperty(detectionRuleName);
				// A rule with no matching property counts as unresolved.
				if (cp == null) {
					bResult = true;
					if (bDebug) {
						Lgr.Finer(Support.ToString(detectionRuleName) + " is undefined");
					}
					break;
				}

				if (cp.HasValue()) {
					if (bDebug) {
						Lgr.Finer(Support.ToString(detectionRuleName) + " is resolved");
					}

				} else if (detectionRule.IsAlwaysResolvable()) {
					// An unresolved always-resolvable rule does not count as outstanding.
					if (bDebug) {
						Lgr.Finer(Support.ToString(detectionRuleName) + " is always resolvable");
					}
				} else {
					bResult = true;
					if (bDebug) {
						Lgr.Finer(Support.ToString(detectionRuleName) + " is unresolved");
					}
					break;
				}
			}

			// An empty condition list returns false.
			return bResult;
		}

		/// <summary>
		/// Dispose any time based context properties present in this ApplicationInstance. 
		/// </summary>
		public virtual void Dispose() {
			GetRoot().DisposeInternal();
		}

		/// <summary>
		/// Disposal runs from the root down. Each node drops its correlation registrations and
		/// cancels its timers before its children do the same.
		/// </summary>
		private void DisposeInternal() {
			bool bDebug = Lgr.IsLoggable(Level.FINE);
			// remove ApplicationInstance from our list of correlations
			if (Ckeys != null) {
				for (int i = 0, sz = Ckeys.Size(); i < sz; i++) {
					CorrelationKeyDescriptor descriptor = (CorrelationKeyDescriptor) Ckeys.Get(i);
					CorrelationSet cset;
					// The non-correlated marker must not be passed to GetCorrelationSet, so it
					// becomes a null set for removal.
					if (descriptor.CsetIndex == NONCORRELATEDINDEX) {
						cset = null;
					} else {
						cset = Aprdf.GetCorrelationSet(descriptor.CsetIndex);
					}

					if (bDebug) {
						Lgr.Fine("DESTROY Application Instance correlationKey=" + Support.ToString(descriptor.CsetKey));
					}

					// get rid of the ApplicationInstance
					Aprdf.RemoveAppInstance(cset, descriptor.CsetKey);
				}
			}

			// destroy and timers active now
			if (ContextPropertyHash != null) {
				lock (ContextPropertyHash) {
					IJSet entries = ContextPropertyHash.EntrySet();
					IJIterator iter = entries.Iterator();
					while (iter.HasNext()) {
						IJMap_Entry entry = (IJMap_Entry) iter.Next();
						ContextProperty cp = (ContextProperty) entry.GetValue();
						if (cp is TimerProperty) {
							((TimerProperty) cp).CancelTimer();
						}
					}
				}
			}

			// destroy and nested app instances
			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application app = (Application) Child.Get(i);
					app.DisposeInternal();
				}
			}
		}

		/// <summary>
		/// Returns true if this application instance or any of it's descendants have been terminated. </summary>
		/// <returns> true if this application instance or any of it's descendants have been terminated. </returns>
		public virtual bool IsTerminationPending() {
			return GetRoot().IsTerminationPendingInternal();
		}

		private bool IsTerminationPendingInternal() {
			bool bResult = false;
			// This returns true as soon as any node in the tree has the flag set.
			// SetTerminationPending sets the same value on every node.
			if (BTerminationPending) {
				return true;
			}

			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application child = (Application) Child.Get(i);
					bResult = child.IsTerminationPendingInternal();
					if (bResult) {
						break;
					}
				}
			}

			return bResult;
		}

		///
		/// <summary>
		/// This method associates a correlation key value (i.e. by value) with this Application. </summary>
		/// <param name="cset"> a CorrelationSet that is being used to identify this Application </param>
		/// <param name="correlationKey"> the instance value of the correlation key (i.e. fieldList) </param>
		public virtual void AddCorrelation(CorrelationSet cset, string correlationKey) {
			if (Ckeys == null) {
				Ckeys = new JArrayList();
			}

			int csetIndex;
			if (cset == null) {
				csetIndex = NONCORRELATEDINDEX;
			} else {
				// GetIndexOf returns a negative value for a set that does not belong to this
				// definition, so such a set is rejected instead of being stored with an invalid
				// index.
				csetIndex = Aprdf.GetIndexOf(cset);
				if (csetIndex < 0) {
					throw new System.ArgumentException("CorrelationSet not found");
				}
			}

			CorrelationKeyDescriptor descriptor = new CorrelationKeyDescriptor(csetIndex, correlationKey);
			Ckeys.Add(descriptor);
		}

		/// <summary>
		/// Returns the last value set by SetStartTime for this ApplicationInstance.
		/// </summary>
		public virtual long GetStartTime() {
			return MStartTime;
		}

		public virtual void SetStartTime(long value) {
			MStartTime = value;
		}

		/// <summary>
		/// Search this ApplicationInstance for the specified ContextProperty.  If no ContextProperty is found then 
		/// null is returned.
		/// </summary>
		/// <param name="cpName"> the name of the ContextProperty to be returned </param>
		public virtual ContextProperty GetContextProperty(string cpName) {
			return GetRoot().GetContextPropertyInternal(cpName);
		}

		/// <summary>
		/// The root's own hash is searched first, then the children depth first, so when two nodes
		/// hold the same qualified name the one closer to the root wins.
		/// </summary>
		private ContextProperty GetContextPropertyInternal(string cpName) {
			ContextProperty result = null;

			// try local hash
			if (ContextPropertyHash != null) {
				lock (ContextPropertyHash) {
					result = (ContextProperty) ContextPropertyHash.Get(cpName);
				}
			}

			if (result == null) {
				// try local children
				if (Child != null) {
					for (int i = 0, sz = Child.Size(); i < sz; i++) {
						Application child = (Application) Child.Get(i);
						result = child.GetContextPropertyInternal(cpName);
						if (result != null) {
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Add the specfied ContextProperty to this ApplicationInstance. 
		/// </summary>
		public virtual void AddContextProperty(ContextProperty cp) {
			GetRoot().AddContextPropertyInternal(cp);
		}

		/// <summary>
		/// Properties are always stored in the root's hash, because AddContextProperty redirects
		/// here. Adding a property with an existing qualified name replaces the earlier one.
		/// </summary>
		private void AddContextPropertyInternal(ContextProperty cp) {
			if (ContextPropertyHash == null) {
				ContextPropertyHash = new JHashMap();
			}

			lock (ContextPropertyHash) {
				ContextPropertyHash.Put(cp.GetQualifiedName(), cp);
			}
		}

		/// <summary>
		/// Add the specified MessageContextProperty to this ApplicationInstance. </summary>
		private void AddMessageProperty(MsgCxtProperty mcp) {
			// Duplicates are kept in the message list, while the property hash keeps only the
			// latest entry for each qualified name.
			if (MesgProperties == null) {
				MesgProperties = new JArrayList();
			}
			MesgProperties.Add(mcp);

			AddContextProperty(mcp);
		}

		/// <summary>
		/// Returns a list MessageContextProperty objects which are all of the Messages currently in this 
		/// ApplicationInstance.
		/// </summary>
		/// <returns> a list MessageContextProperty objects </returns>
		public virtual IJList GetMsgs() {
			lock (MesgProperties) {
				return (IJList) MesgProperties.Clone();
			}
		}

		/// <summary>
		/// Returns number of Messages currently in this ApplicationInstance.
		/// </summary>
		/// <returns> the number of Messages </returns>
		public virtual int GetNumMsgs() {
			lock (MesgProperties) {
				return MesgProperties.Size();
			}
		}

		/// <summary>
		/// Returns the Message in this Application given it's web service name, operation name and phase. </summary>
		/// <param name="svcName"> the name of the web service </param>
		/// <param name="opName"> the name of the operation </param>
		/// <param name="phase"> the message's phase </param>
		/// <returns> the Message </returns>
		public virtual MsgCxtProperty FindMesg(string svcName, string opName, int phase) {
			MsgCxtProperty result = null;
			lock (MesgProperties) {
				// The search runs from the end of the list, so the most recently added matching
				// message is returned; FindFirstMesg returns the earliest one. Both return null
				// when nothing matches.
				for (int i = MesgProperties.Size() - 1; i >= 0; i--) {
					MsgCxtProperty mcp = (MsgCxtProperty) MesgProperties.Get(i);
					if (mcp.GetServiceName().Equals(svcName) && mcp.GetOperationName().Equals(opName) && mcp.GetPhaseCode() == phase) {
						result = mcp;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// True when the last message of the operation is a request, so no response or fault has
		/// followed it yet. </summary>
		public virtual bool IsAwaitingResponse(WebServiceOperationContextRuntimeDef wsocDef) {
			lock (MesgProperties) {
				for (int i = MesgProperties.Size() - 1; i >= 0; i--) {
					MsgCxtProperty mcp = (MsgCxtProperty) MesgProperties.Get(i);
					if (mcp.GetServiceName().Equals(wsocDef.GetWebServiceId()) && mcp.GetOperationName().Equals(wsocDef.GetOperationName())) {
						return mcp.GetPhaseCode() == IMsgProperty_Constants.REQUEST_PHASE;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first Message in this Application given it's web service name, operation name and phase. </summary>
		/// <param name="svc"> the name of the web service </param>
		/// <param name="op"> the name of the operation </param>
		/// <param name="phase"> the message's phase </param>
		/// <returns> the Message or when not found </returns>
		public virtual MsgCxtProperty FindFirstMesg(string svc, string op, int phase) {
			MsgCxtProperty result = null;
			lock (MesgProperties) {
				for (int i = 0; i < MesgProperties.Size(); i++) {
					MsgCxtProperty mcp = (MsgCxtProperty) MesgProperties.Get(i);
					if (mcp.GetServiceName().Equals(svc) && mcp.GetOperationName().Equals(op) && mcp.GetPhaseCode() == phase) {
						result = mcp;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Clear out references to all of the Message Documents contained in this 
		/// ApplicationInstance only when they have been persisted.
		/// </summary>
		public virtual void ClearMsgDocuments() {
			IJIterator iter;
			MsgCxtProperty mcp;
			lock (MesgProperties) {
				iter = MesgProperties.Iterator();
				while (iter.HasNext()) {
					mcp = (MsgCxtProperty) iter.Next();
					// Only messages with a log address lose their value, so messages that have not
					// been persisted keep their documents.
					if (mcp.HasLogAddress()) {
						mcp.SetValue(null);
					}
				}
			}
		}

		public virtual void Dump(string indent) {
			// Separator lines are written only for the top-level call with an empty indent; nested
			// calls pass a longer indent.
			bool bDebug = indent.Length == 0;
			if (bDebug) {
				Lgr.Fine(Support.ToString(indent) + "-------------------------");
			}

			string correlationStr = "Correlations: ";
			if (Ckeys != null) {
				for (int i = 0, sz = Ckeys.Size(); i < sz; i++) {
					CorrelationKeyDescriptor descriptor = (CorrelationKeyDescriptor) Ckeys.Get(i);
					if (descriptor.CsetIndex == NONCORRELATEDINDEX) {
						correlationStr += "NON-CORRELATED";
					} else {
						CorrelationSet cset = Aprdf.GetCorrelationSet(descriptor.CsetIndex);
						correlationStr += Support.ToString(cset.GetName()) + " ";
					}
				}
			}

			Lgr.Fine(Support.ToString(indent) + "Application Instance '" + Support.ToString(Aprdf.GetFullName()) + "' " + Support.ToString(correlationStr) + "StartTime=" + MStartTime);

			if (ContextPropertyHash != null) {
				lock (ContextPropertyHash) {
					IJSet entries = ContextPropertyHash.KeySet();
					IJIterator iter = entries.Iterator();
					Lgr.Fine(Support.ToString(indent) + "  Context Property Instances");
					while (iter.HasNext()) {
						string cpName = (string) iter.Next();
						ContextProperty cp = (ContextProperty) ContextPropertyHash.Get(cpName);
						cp.Dump(Support.ToString(indent) + "    ");
					}
				}
			}

			// print row for all child ApplicationInstances
			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application app = (Application) Child.Get(i);
					app.Dump(Support.ToString(indent) + "  ");
				}
			}

			if (bDebug) {
				Lgr.Fine(Support.ToString(indent) + "-------------------------");
			}
		}

		///     
		/// <summary>
		/// This method will take all MessageContextProperties present in the ApplicationInstance and
		/// it's child ApplicationInstances turn them into XML.  It will take this Context Document and
		/// return a list of Document objects - one for each MessageContextProperty.  Additionally it
		/// will create a Message Document that contains all of the none MessageContextProperties (and
		/// the Message's service, operation and phase).
		/// </summary>
		private IJCollection BuildContainers(XmlDocument doc) {
			JArrayList containers = new JArrayList();
			lock (MesgProperties) {
				IJIterator iter = MesgProperties.Iterator();
				while (iter.HasNext()) {
					MsgCxtProperty mcp = (MsgCxtProperty) iter.Next();
					XmlElement mesgElem = CreateContainer(doc, mcp);
					AddPropertyToContextDoc(doc, mcp, mesgElem);

					// now create property that holds the arrival time
					WebServiceOperationContextRuntimeDef wsocDef = (WebServiceOperationContextRuntimeDef) GetAppDef().GetWebServiceOperationData(mcp.GetServiceName(), mcp.GetOperationName());
					// The internal property is looked up by code 2 and the message's phase, and it
					// receives the arrival time for each message in turn. All of this needs the
					// operation definition and the property to exist, otherwise a null reference
					// is thrown.
					InternalContextPropertyDef internalPropDef = wsocDef.FindInternalProperty(2, mcp.GetPhaseCode());
					InternalContextProperty ctxProp = (InternalContextProperty) GetContextProperty(internalPropDef.GetQualifiedName());
					ctxProp.SetValue(new JLong(mcp.GetArrivalTime()));
					AddPropertyToContextDoc(doc, ctxProp, mesgElem);

					containers.Add(mesgElem);
				}
			}

			// The global container is always added last, after one container per message.
			containers.Add(BuildGlobalContainer(doc));
			return containers;
		}

		///
		/// <summary>
		/// Create a container element of the Application's data.  If a MessageContextProperty
		/// is supplied then it will be used to stuff the element's attributes with the Message
		/// data for service, operation and phase. </summary>
		/// <param name="doc"> the Document that this element will be child of.  Used for factory delegation </param>
		/// <param name="msgProp"> the MessageContextProperty that is the basis for the element or null
		/// if this is the element that holds ApplicationInstance scoped properties. </param>
		/// <returns> the root container element </returns>
		protected internal static XmlElement CreateContainer(XmlDocument doc, MsgCxtProperty msgProp) {
			XmlElement result = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "exm" + ":container");
			DOM.AddNamespaceAttr(result, "exm", "urn:com.brilerix.exm");
			if (msgProp != null) {
				Xml_Mappings.XmlElement.setAttribute(result, "service", msgProp.GetServiceName());
				Xml_Mappings.XmlElement.setAttribute(result, "operation", msgProp.GetOperationName());
				Xml_Mappings.XmlElement.setAttribute(result, "mesg", msgProp.GetPhase());
			}
			return result;
		}

		private XmlElement BuildGlobalContainer(XmlDocument doc) {
			XmlElement globalElem = CreateContainer(doc, null);

			// Without a property hash, the global container is returned empty.
			if (ContextPropertyHash == null) {
				return globalElem;
			}

			lock (ContextPropertyHash) {
				IJSet entries = ContextPropertyHash.EntrySet();
				IJIterator iter = entries.Iterator();
				while (iter.HasNext()) {
					IJMap_Entry entry = (IJMap_Entry) iter.Next();
					ContextProperty cp = (ContextProperty) entry.GetValue();
					// XPath properties are written only when custom. Other properties are written
					// only when they are neither messages nor built in, because message properties
					// already have their own containers.
					if (cp is XPathContextProperty) {
						XPathContextPropertyDef cpDef = (XPathContextPropertyDef) cp.GetContextPropertyDef();
						if (cpDef.IsCustom()) {
							AddPropertyToContextDoc(doc, cp, globalElem);
						}
					} else if (!(cp is MsgCxtProperty) && !cp.GetContextPropertyDef().IsBuiltIn()) {
						AddPropertyToContextDoc(doc, cp, globalElem);
					}
				}
			}

			return globalElem;
		}

		///
		/// <summary>
		/// Returns the group context document - a document that contains all of the data stored in this
		/// group.  This includes the group document as well as all of the child orchestration documents. </summary>
		/// <param name="doc"> the Document that will be the owning document for the new document </param>
		public virtual void PopulateContextDocument(XmlDocument doc, XmlElement parent) {

			IJCollection containers = BuildContainers(doc);
			IJIterator iter = containers.Iterator();
			while (iter.HasNext()) {
				XmlElement container = (XmlElement) iter.Next();
				Xml_Mappings.XmlNode.appendChild(parent, container);
			}
		}

		///
		/// <summary>
		/// Given a ContextProperty this method will create a Property Element, add that to the supplied
		/// container Element and stuff the ContextProperty into the Element `s children. </summary>
		/// <param name="doc"> the Document that will be owner of the Element </param>
		/// <param name="cp"> the ContextProperty from which to draw data </param>
		/// <param name="container"> the element in which the property element will be placed </param>
		private void AddPropertyToContextDoc(XmlDocument doc, ContextProperty cp, XmlElement container) {
			XmlElement propElem = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "exm" + ":property");
			Xml_Mappings.XmlElement.setAttribute(propElem, "name", cp.GetName());
			Xml_Mappings.XmlElement.setAttribute(propElem, "type", JInteger.ToString(cp.getType()));
			object valueObj = cp.GetValue();
			// A null value is written as a valueMissing attribute instead of an empty text node,
			// so a missing value can be told apart from an empty string.
			if (valueObj == null) {
				Xml_Mappings.XmlElement.setAttribute(propElem, "valueMissing", "true");
			} else if (valueObj is DocumentInstance) {
				DocumentInstance docInst = (DocumentInstance) valueObj;
				// Nodes from other documents are imported before they are appended, because a DOM
				// node can only be appended to the document that owns it.
				XmlNode valueElem = XMLUtils.ImportNode( docInst.GetDOM().DocumentElement, doc);
				Xml_Mappings.XmlNode.appendChild(propElem, valueElem);
			} else if (valueObj is XmlNode) {
				XmlNode valueElem = XMLUtils.ImportNode((XmlNode) valueObj, doc);
				Xml_Mappings.XmlNode.appendChild(propElem, valueElem);
			} else {
				XmlNode textNode = doc.CreateTextNode(cp.GetValueAsString());
				Xml_Mappings.XmlNode.appendChild(propElem, textNode);
			}

			Xml_Mappings.XmlNode.appendChild(container, propElem);
		}

		/// <summary>
		/// Dumps the current values of the ContextProperties associated with this Application and all child
		/// applciations.
		/// </summary>
		public virtual void DumpProperties(string indent) {
			if (ContextPropertyHash == null) {
				return;
			}

			lock (ContextPropertyHash) {
				IJSet entries = ContextPropertyHash.KeySet();
				IJIterator iter = entries.Iterator();
				while (iter.HasNext()) {
					string key = (string) iter.Next();
					ContextProperty cp = (ContextProperty) ContextPropertyHash.Get(key);
					Lgr.Fine(Support.ToString(indent) + Support.ToString(key) + "='" + Support.ToString(cp.HasValue() ? cp.GetValue() : "*NOVALUE*") + "'");
				}
			}

			// print row for all child ApplicationInstances
			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application app = (Application) Child.Get(i);
					app.DumpProperties(Support.ToString(indent) + "  ");
				}
			}
		}

		// called by ComputedContextProperty processing for a dependency rule
		// When processing for Stateful Transforms and Map2 this method is only
		// responsible for determining if the current Group contains all correlation sets required
		//
		public virtual bool IsCorrelationSetPresent(CorrelationSet cs) {
			// A set that does not belong to this definition gives a negative index, which matches
			// no stored descriptor.
			int csIndex = Aprdf.GetIndexOf(cs);
			if (Ckeys != null) {
				for (int i = 0, sz = Ckeys.Size(); i < sz; i++) {
					CorrelationKeyDescriptor descriptor = (CorrelationKeyDescriptor) Ckeys.Get(i);
					if (csIndex == descriptor.CsetIndex) {
						return true;
					}
				}
			}

			// go thru the children Applications
			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application app = (Application) Child.Get(i);
					if (app.IsCorrelationSetPresent(cs)) {
						return true;
					}
				}
			}

			// CorrelationSet not found
			return false;
		}

		// called by ComputedContextProperty processing for a dependency rule
		// When processing for Stateful Transforms and Map2 this method is only
		// responsible for determining if the current Group contains all correlation sets required
		//
		public virtual bool AreAllCorrelationSetsPresent(ComputedContextPropertyDef ccpDef) {
			bool bResult = true;

			bool bDebug = Lgr.IsLoggable(Level.FINER);

			// make sure the current group contains all correlations needed by the reguired ContextProperty
			for (int i = 0, sz = ccpDef.GetNumRequiredCorrelationSets(); i < sz; i++) {
				CorrelationSet cs = ccpDef.GetRequiredCorrelationSet(i);
				if (!IsCorrelationSetPresent(cs)) {
					if (bDebug) {
						Lgr.Finer("Current GroupInstance missing correlation set " + Support.ToString(cs.GetName()));
					}
					bResult = false;
					break;
				}
			}

			if (bResult) {
				if (bDebug) {
					Lgr.Finer("current GroupInstance contains all correlation sets for " + Support.ToString(ccpDef.GetFullName()));
				}
			}

			return bResult;
		}

		/// <summary>
		/// This method returns the correlation key for the CorrelationSet at the specified index in the
		/// CorrelationSets that are first defined by the Application.
		/// </summary>
		public virtual string GetCorrelationKey(int index) {
			if (Ckeys != null) {
				for (int i = 0, sz = Ckeys.Size(); i < sz; i++) {
					CorrelationKeyDescriptor descriptor = (CorrelationKeyDescriptor) Ckeys.Get(i);
					if (index == descriptor.CsetIndex) {
						return descriptor.CsetKey;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns all of the correlation keys associated with the entire application tree. </summary>
		/// <returns> a String containing the correlation keys delimited by "/" </returns>
		public virtual string GetKeysAsString() {
			// A null result, meaning no keys anywhere in the tree, is returned as an empty string.
			// Example: keys "A" and "B" give "A/B".
			IJList collKeys = GetCorrelationKeys();
			if (collKeys == null) {
				return "";
			}

			StringBuilder sb = new StringBuilder();
			IJIterator iter = collKeys.Iterator();
			while (iter.HasNext()) {
				CorrelationKeyDescriptor descriptor = (CorrelationKeyDescriptor) iter.Next();
				if (sb.Length > 0) {
					StringBuilderMappings.append(sb, '/');
				}
				StringBuilderMappings.append(sb, descriptor.CsetKey);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns a reference to all of the ApplicationCorrelations for this application together with it's
		/// child members. </summary>
		/// <returns> a List containing ApplicationCorrelations </returns>
		public virtual IJList GetCorrelationKeys() {
			// This returns null rather than an empty list when neither this node nor any
			// descendant has keys. The order is this node's keys first, then each child's in turn.
			JArrayList result = null;
			if (Ckeys != null) {
				result = new JArrayList();
				for (int i = 0, sz = Ckeys.Size(); i < sz; i++) {
					result.Add(Ckeys.Get(i));
				}
			}

			if (Child != null) {
				for (int i = 0, sz = Child.Size(); i < sz; i++) {
					Application app = (Application) Child.Get(i);
					IJList childKeys = app.GetCorrelationKeys();
					if (childKeys != null) {
						if (result == null) {
							result = new JArrayList();
						}
						result.AddAll(childKeys);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the fully qualified name of the root application instance. </summary>
		public virtual string GetName() {
			string val = null;

			// The definition name takes priority, and the DataHolder is only used when no
			// definition is set. If neither exists, the result is null.
			if (GetAppDef() != null) {
				val = GetAppDef().GetFullName();
			} else if (GetDataHolder() != null) {
				val = GetDataHolder().GetString("name");
			}

			return val;
		}

		/// <summary>
		/// Returns the defintion-id of the root application instance. </summary>
		public virtual int GetIdNumber() {
			int val = -1;

			if (GetAppDef() != null) {
				val = GetAppDef().GetIdNumber();
			} else if (GetDataHolder() != null) {
				val = GetDataHolder().GetInt("definition-id");
			}

			return val;
		}

		/// <summary>
		/// Determines if the specified application instance's timeout period has elapsed. </summary>
		/// <param name="curTime"> the current (arbitrary) time in msecs. </param>
		/// <returns> a boolean flag - true if the timeout elapsed </returns>
		public virtual bool IsTimeToDie(long curTime) {
			long age = curTime - MStartTime;
			long timeoutMsec = Aprdf.GetAppTimeoutMsec();

			// The doubled window applies only while some messages have been fetched and others
			// have not; with nothing fetched, or everything fetched, the plain timeout is used.
			// Example: a timeout of 60000 ms with 3 of 5 messages fetched gives 120000 ms.
			if (GetNumMesgsFetched() > 0) // restore timeout factor (2X) if at least one message has been fetched
			{
				int nMesgs = GetNumMsgs();
				if (nMesgs > GetNumMesgsFetched()) // and not all messages have been fetched

				{
					timeoutMsec *= 2; // double timeout so that all messages are present for new instance
				}
			}

			// A non-positive GetAppTimeout disables expiry entirely, whatever the age. The age
			// comparison is strict, so an age exactly equal to the timeout is not yet expired.
			return Aprdf.GetAppTimeout() > 0 && age > timeoutMsec;
		}

		/// <summary>
		/// This method creates new MessageContextProperty objects for a request and 
		/// possible response for a web service operation and adds those objects to
		/// this Application.
		/// 
		/// This is called by the runtime publish application to add a duplicate req and resp. phase
		///  to a continuation instance.
		/// </summary>
		public virtual void FeedMessages(WebServiceOperationContextRuntimeDef wsocDef, MsgBundle reqBundle, MsgBundle respBundle) {
			bool bDebug = Lgr.IsLoggable(Level.FINER);

			try {
				AcquireContextForWrite();
				// first deal with the request
				string propName = MsgCxtPropertyDef.GenMsgPropertyName(wsocDef, "request");
				RequestContextProperty reqProp = (RequestContextProperty) GetContextProperty(propName);
				// The request is recorded when it is missing, when it has no value, when no
				// response accompanies it, or when the request held has been answered already. A
				// request still awaiting the response that arrives with it is left as it is, and
				// only the response is added.
				if (reqProp == null || !reqProp.HasValue() || respBundle == null || !IsAwaitingResponse(wsocDef)) {
					// a property that exists but holds no data yet is reused,
					// otherwise a new property is created
					if (reqProp == null || reqProp.HasValue()) {
						ContextPropertyDef propDef = (ContextPropertyDef) wsocDef.FindProperty(propName);

						RequestContextProperty newProp = new RequestContextProperty(this, propDef);
						if (bDebug && Lgr.IsLoggable(Level.FINEST)) {
							Lgr.Finest("creating new property " + Support.ToString(propName));
						}

						// The replaced property's dependents are invalidated so that computed
						// values do not keep using the older message.
						if (reqProp != null) {
							reqProp.InvalidateDependents();
						}
						reqProp = newProp;
					}

					if (bDebug) {
						Lgr.Finer("-=-=-=-=-= " + Support.ToString(propName) + "-=-=-=-=-=-=");
					}
					// add the request ContextProperty
					AddMessageProperty(reqProp);
					// The property is added before its value is set.
					reqProp.SetValue(reqBundle);

					if (bDebug) {
						Lgr.Fine("========== " + Support.ToString(propName) + "============");
					}

					if (bDebug) {
						Lgr.Finer("###### Request Complete ####### " + Support.ToString(GetAppDef().GetFullName()));
						Dump("");
						Lgr.Finer("###### Properties ############# ");
						DumpProperties("");
						Lgr.Finer("############################### ");
					}
				}

				if (respBundle != null) {
					propName = MsgCxtPropertyDef.GenMsgPropertyName(wsocDef, respBundle.IsFault() ? "fault" : "response");
					MsgCxtProperty respProp = (MsgCxtProperty) GetContextProperty(propName);
					// A response property that already holds a value is never overwritten. A new
					// property is created instead, and the old one's dependents are invalidated.
					if (respProp == null || respProp.HasValue()) {
						// new response message has arrived
						if (bDebug && Lgr.IsLoggable(Level.FINEST)) {
							Lgr.Finest("creating new property " + Support.ToString(propName));
						}

						ContextPropertyDef propDef = (ContextPropertyDef) wsocDef.FindProperty(propName);
						MsgCxtProperty newProp;
						if (!respBundle.IsFault()) {
							newProp = new ResponseContextProperty(this, propDef);
						} else {
							newProp = new FaultContextProperty(this, propDef);
						}

						if (respProp != null) {
							respProp.InvalidateDependents();
						}
						respProp = newProp;
					}
					// add the response ContextProperty
					AddMessageProperty(respProp);
					respProp.SetValue(respBundle);
					if (bDebug) {
						Lgr.Finer("###### Response Complete ###### " + Support.ToString(GetAppDef().GetDescription()));
						Dump("");
						Lgr.Finer("###### Properties ############# ");
						DumpProperties("");
						Lgr.Finer("############################### ");
					}

					// Disposal happens only after a response has been stored, and it disposes the
					// whole tree from the root.
					if (IsTerminationPending()) {
						if (bDebug) {
							Lgr.Fine("!!! Application terminating ");
						}
						Dispose();
					}
				}
			} finally {
				ReleaseContextForWrite();
			}
		}

		/// <summary>
		/// Add the specified exception instance to the proper exception list. </summary>
		public virtual void AddExceptionInstance(ExceptionInstance ei) {
			if (Ee != null) {
				Ee.AddExceptionInstance(ei);
				return;
			}

			// Without an ExceptionEngine, exceptions are kept only on the root.
			if (this != GetRoot()) {
				GetRoot().AddExceptionInstance(ei);
				return;
			}

			MExceptions.Add(ei);
		}

		/// <summary>
		/// Return the exceptions list for this application instance. </summary>
		public virtual JArrayList GetExceptions() {
			return MExceptions;
		}

		/// <summary>
		/// Clear the exceptions list for this application instance. </summary>
		public virtual void ClearExceptions() {
			MExceptions.Clear();
		}

		/// <summary>
		/// Sets the DataHolder for this application instance.
		/// </summary>
		public virtual void SetDataHolder(DataHolder groupDH) {
			MDataHolder = groupDH;
		}

		/// <summary>
		/// Returns the DataHolder for this application instance.
		/// </summary>
		public virtual DataHolder GetDataHolder() {
			return MDataHolder;
		}

		/// <summary>
		/// Replace the ApplicationDef with a new one.
		/// </summary>
		public virtual void SetGroupDef(ApplicationRuntimeDef grpDef) {
			Aprdf = grpDef;
		}

		/// <summary>
		/// Iterate across the list of MessageContextProperty objects. </summary>
		/// <param name="skipPreviouslyFetched"> flag that indicates whether previously fetched MessageContextProperty
		/// objects should be skipped </param>
		/// <returns> the iterator </returns>
		public virtual IJIterator MsgPropIterator(bool skipPreviouslyFetched) {
			// Skipping starts at the fetched count. This assumes messages are only ever appended,
			// so the first NMesgsFetched entries are the ones already fetched.
			int index = skipPreviouslyFetched ? NMesgsFetched : 0;
			return MesgProperties.ListIterator(index);
		}

		/// <summary>
		/// Return the number of Messages that are already fetched for this application instance. </summary>
		public virtual int GetNumMesgsFetched() {
			return NMesgsFetched;
		}

		/// <summary>
		/// Set number of Messages that are already fetched for this application instance.
		/// </summary>
		public virtual void SetNumMesgsFetched(int nMesgsFetched) {
			NMesgsFetched = nMesgsFetched;
		}

		/// <summary>
		/// A convenience method that allows the caller to pass in a long and returns true
		/// if this instance's data is persistent and if the Id passed in matches this 
		/// group's instance.
		/// </summary>
		public virtual bool IsInstance(long instanceID) {
			return MDataHolder != null && MDataHolder.IsPersistent() && MDataHolder.GetLong("id") == instanceID;
		}

		//Adds dummy responses when runtime too long.

		/// <summary>
		/// This method will force applications that have requests but no responses to add a dummy response 
		/// so as to enable transitions to new states when runtime too long requests don't receive responses.
		/// It will be called as needed from the runtime gateway function.
		/// </summary>
		public virtual void DummyUpMissingMsgs() {
			AcquireContextForWrite();
			try {
				JHashMap requestDummyHash = new JHashMap();
				IJIterator iter = MsgPropIterator(false);
				while (iter.HasNext()) {
					MsgCxtProperty mcp = (MsgCxtProperty) iter.Next();
					WSOpContextDef wsocDef = Aprdf.GetWebServiceOperationData(mcp.GetServiceName(), mcp.GetOperationName());
					// One-way operations and unknown operations never expect a response, so they
					// are skipped.
					if (wsocDef == null || wsocDef.IsOneWay()) {
						continue;
					}

					if (mcp.GetPhaseCode() == 0) {
						// store request in hash
						requestDummyHash.Put(Support.ToString(mcp.GetOperationName()) + Support.ToString(mcp.GetServiceName()), mcp);
					} else if (mcp.GetPhaseCode() == 1 || mcp.GetPhaseCode() == 2) {
						// find corresponding request and remove from hash
						object obj = requestDummyHash.Remove(Support.ToString(mcp.GetOperationName()) + Support.ToString(mcp.GetServiceName()));
						// A response or fault whose request is not pending is logged as a warning,
						// and no response is added for it.
						if (obj == null) {
							Lgr.Warning("group contains a response message with no request " + Support.ToString(mcp.GetServiceName()) + '.' + Support.ToString(mcp.GetOperationName()));
						}
					}
				}

				// remaining items in dummy hash are requests with no corresponding response
				// create dummy response for all remaining items
				iter = requestDummyHash.EntrySet().Iterator();
				while (iter.HasNext()) {
					IJMap_Entry entry = (IJMap_Entry) iter.Next();
					MsgCxtProperty mcp = (MsgCxtProperty) entry.GetValue();
					AddDummyResponse(mcp, (WebServiceOperationContextRuntimeDef) Aprdf.GetWebServiceOperationData(mcp.GetServiceName(), mcp.GetOperationName()));
				}
			} finally {
				ReleaseContextForWrite();
			}
		}

		//Adds a dummy MesgProp to the response
		private void AddDummyResponse(MsgCxtProperty mcp, WebServiceOperationContextRuntimeDef wsocDef) {
			bool bDebug = Lgr.IsLoggable(Level.FINER);

			// The request is fed again together with an empty response bundle. Because a response
			// bundle is present, an existing request that already holds a value is left alone.
			MsgBundle msgBundle = new MsgBundle(mcp.GetDocumentInstance(), mcp.GetArrivalTime(), mcp.GetLogAddress());
			MsgBundle resBundle = new MsgBundle(null, 0L, null);
			FeedMessages(wsocDef, msgBundle, resBundle);

			if (bDebug) {
				Lgr.Finer("adding a dummy reponse for: " + Support.ToString(mcp.GetQualifiedName()) + " in group: " + Support.ToString(GetAppDef().GetFullName()) + " with key: " + Support.ToString(GetCorrelationKey(0)));
			}
		}
		
		private void _AP_Init() {
			Aprdf = null;
			MesgProperties = new JArrayList();
			NMesgsFetched = 0;
			Ee = null;
		}
	}
}
