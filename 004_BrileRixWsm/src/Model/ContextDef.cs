/*
 * Holds the message-context definition of one web-service operation, or of the catch-all
 * EveryContext, within an application model. It keeps the context properties in three lists by
 * message phase (request, response, fault) and keeps the trigger conditions in a fourth.
 * ParseContext reads a context-definition XML element, creates the concrete context, registers it
 * with the ApplicationDef, and then calls Init to parse its exm:property and exm:condition
 * children. PopulateDocument writes the same structure back out as XML. The nested CxtNameGrok
 * splits dotted names such as "svc.op.request.total" into a phase and an unqualified name, and the
 * nested MultiListIterator walks the three phase lists as one sequence in request, response, fault
 * order.
 */
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.Xmlaccess;
using BrileRix.DOM;

using BrileRix.Framework.Lang;

using BrileRix.Framework;

using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Wsm.Model
{
	using Xml = BrileRix.Xmlaccess.Xml;

	public abstract class ContextDef : AppValidatable
	{

		private static Logger SLogger = Logger.GetLogger(
			"com.brilerix.wsm.model.ContextDef");

		/// <summary>
		/// Sentinel meaning "no phase". PropsIterator(int) then walks all three lists, and
		/// CxtNameGrok reports it for names that contain no phase word.
		/// </summary>
		private const int NO_PHASE_CODE = -1;

		private ApplicationDef MAppDef;

		/// <summary>
		/// Trigger rules of this context. Callers cast every entry to TriggerRuleDef, although
		/// AddTriggerCondition accepts any DetectionRuleDef.
		/// </summary>
		private IJList MTriggerConditions;
		/// <summary>
		/// Properties split by phase. AddProperty picks the list from the property's phase code,
		/// while SelectList(int) and PutProperty pick it from CTX_PROP_* flags. The Set*Properties
		/// methods replace these list objects outright.
		/// </summary>
		private IJList MRequestProperties;
		private IJList MResponseProperties;
		private IJList MFaultProperties;

		/// <summary>
		/// GetWebServiceId and GetOperationName form the qualified-name prefix that CxtNameGrok
		/// checks and the generated trigger names. IsOneWay limits XML output to the request phase.
		/// </summary>
		public abstract string GetWebServiceName();
		public abstract string GetWebServiceId();
		public abstract string GetOperationName();
		public abstract bool IsOneWay();

		/// <summary>
		/// Called after the context exists. Each named exm:property with an exm:xpath-expression
		/// child becomes an XPathContextPropertyDef filed through AddProperty, and each
		/// exm:condition becomes a trigger. Unnamed or untyped properties are only logged and
		/// skipped, and a null parse result is dropped.
		/// </summary>
		protected internal virtual void Init(DocumentInstance di, XmlElement ctxElement,
										   ApplicationDef appDef)
		{
			// Find all property defs and create them for this context
			XPathExpression expr = XPathExpressionFactory.Create(
				"exm:property", ExceptionManager.SNsm);

			NodeIterator ni = di.Evaluate(
				expr, ctxElement).AsNodeSet();

			XmlElement propElement = (XmlElement)ni.NextNode();

			while (propElement != null) {

				string propName = Xml.DOM.GetAttr(propElement, null, "name");
				if (propName == null) {

					SLogger.Finer("   Property Unnamed");
				}
				else {

					//  Find the property type
					XPathExpression xpathExpr = XPathExpressionFactory.Create(
						"*[self::exm:xpath-expression]", ExceptionManager.SNsm);

					// Only the first exm:xpath-expression child of the property element is used.
					XmlElement xpathExprElem = (XmlElement) di.Evaluate(
						xpathExpr, propElement).AsNodeSet().NextNode();

					if (xpathExprElem == null) {

						SLogger.Finer("   Type for Property "+
							Support.ToString(propName)+": is unknown");
					}
					else {

						XPathContextPropertyDef prop =
							XPathContextPropertyDef.ParseXPathExpr(
							di, xpathExprElem, (WSOpContextDef) this, propName);

						if (prop != null) {

							AddProperty(prop);
						}
					}
				}

				propElement = (XmlElement)ni.NextNode();
			}

			// Find all trigger conditions and create them for this context
			expr = XPathExpressionFactory.Create(
				"exm:condition", ExceptionManager.SNsm);

			ni = di.Evaluate(
				expr, ctxElement).AsNodeSet();

			// count is the zero-based position of the condition among this context's condition
			// elements, and it is handed to ParseCondition.
			int count = 0;
			XmlElement ruleElement = (XmlElement)ni.NextNode();

			while (ruleElement != null) {

				TriggerRuleDef trDef = (TriggerRuleDef)
					DetectionRuleDef.ParseCondition(
					ruleElement, di, count, this);

				AddTriggerCondition(trDef);

				// The trigger is also attached to the exception template it names, when appDef
				// knows that template. An unknown name leaves the trigger attached only to this
				// context.
				ExceptionTemplate exHandler = appDef.FindExceptionHandler(
					trDef.GetExcTemplName());

				if (exHandler != null) {

					exHandler.AddTriggerCondition(trDef);
				}

				count++;
				ruleElement = (XmlElement)ni.NextNode();
			}
		}



		/// <summary>  Populate the document with the xml which corresponds to this object
		/// 
		/// </summary>
		/// <param name="doc">the document to populate
		/// 
		/// </param>
		public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
		{
			// The web-service attribute carries GetWebServiceId, so a document written here and
			// read back by ParseContext looks the operation up by that id.
			XmlElement ctxDef = XmlMappings.XmlDocument.createElementNS(doc,
				"urn:com.brilerix.exm", "context-definition");


			XmlMappings.XmlElement.setAttribute(ctxDef,
										  "web-service", this.GetWebServiceId());

			XmlMappings.XmlElement.setAttribute(ctxDef,
										  "operation", this.GetOperationName());

			// The document fragment is only the context-definition element
			XmlMappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
			// A newline text node precedes each written element so that elements start on their
			// own lines. The element joins the parent before its own children are added.
			XmlMappings.XmlNode.appendChild(parent, ctxDef);

			// Add it on up to the XML doc now, baby
			AddPropsToDoc(doc, ctxDef, IsOneWay());
			// Properties are written before triggers. Both calls pass IsOneWay, so a one-way
			// operation emits request-phase items only.
			AddTrigsToDoc(doc, ctxDef, IsOneWay());

			return ctxDef;
		}

		/// <summary> Populate the document with the xml which corresponds to the properties</summary>
		protected internal virtual void AddPropsToDoc(XmlDocument doc,
													XmlElement parent, bool isOneWay)
		{
			// Built-in properties are never written, and in one-way mode any property whose phase
			// code is not request is skipped too. Each written property becomes an exm:property
			// element named by its full name, whose content the property fills in itself.
			if (PropsSize() > 0) {

				IJIterator it = PropsIterator();

				while (it.HasNext()) {

					MsgCxtPropertyDef prop = (MsgCxtPropertyDef) it.Next();

					if (prop.IsBuiltIn() || (isOneWay
						&& prop.GetPhaseCode() != MsgCxtPropertyDef.APP_MSG_REQUEST)) {

						continue;
					}

					XmlElement ctxProp = XmlMappings.XmlDocument.createElementNS(doc,
						"urn:com.brilerix.exm", "property");

					string propName = prop.GetFullName();

					XmlMappings.XmlElement.setAttribute(ctxProp, "name", propName);

					XmlMappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
					XmlMappings.XmlNode.appendChild(parent, ctxProp);

					prop.PopulateDocument(doc, ctxProp);
				}
			}
		}

		/// <summary> Populate the document with the xml which corresponds to
		/// the trigger conditions
		/// </summary>
		/// <param name="doc">the document to populate
		/// 
		/// </param>
		protected internal virtual void AddTrigsToDoc(XmlDocument doc,
													XmlElement parent, bool isOneWay)
		{
			if (MTriggerConditions.Size() > 0) {
				// gensym numbers only the triggers actually written. With service id "svc" and
				// operation "get", the names are drule-svc-get0, drule-svc-get1 and so on, with no
				// separator before the number.
				int gensym = 0;
				IJIterator it = MTriggerConditions.Iterator();

				while (it.HasNext()) {

					TriggerRuleDef trigCondition = (TriggerRuleDef) it.Next();

					if (isOneWay && trigCondition.GetPhaseCode() !=
						TriggerRuleDef.APP_MSG_REQUEST) {
						continue;
					}

					string rName = "drule-"
						+ Support.ToString(GetWebServiceId()) + '-'
						+ Support.ToString(GetOperationName())
						+ Support.ToString(JInteger.ToString(gensym++));

					// SetName changes the stored trigger, so the generated name stays on the
					// object after writing.
					trigCondition.SetName(rName);

					trigCondition.PopulateDocument(doc, parent);
				}
			}
		}

		/// <summary>
		/// All four lists start empty, so size checks and iterators never meet a null list.
		/// </summary>
		public ContextDef(ApplicationDef appDef)
		{
			MAppDef = appDef;
			MFaultProperties = new JArrayList();
			MRequestProperties = new JArrayList();
			MTriggerConditions = new JArrayList();
			MResponseProperties = new JArrayList();
		}

		public virtual ApplicationDef GetAppDef()
		{
			return MAppDef;
		}

		/// <summary>
		/// Maps a phase code to its list. Any other code, NO_PHASE_CODE included, throws
		/// ArgumentException, so a caller wanting all lists must test for NO_PHASE_CODE first, as
		/// PropsIterator(int) does.
		/// </summary>
		private IJList SelectListByPhase(int phaseCode)
		{
			switch (phaseCode) {

				case MsgCxtPropertyDef.APP_MSG_REQUEST:
						return MRequestProperties;
				case MsgCxtPropertyDef.APP_MSG_RESPONSE:
						return MResponseProperties;
				case MsgCxtPropertyDef.APP_MSG_FAULT:
						return MFaultProperties;
				default:
						throw new System.ArgumentException("Invalid phase code: "+
									Support.ToString(JInteger.ToString(phaseCode)));
			}
		}

		/// <summary>
		/// Only the first phase flag in the order request, response, fault counts:
		/// CTX_PROP_RESPONSE | CTX_PROP_FAULT selects the response list. A value with no phase bit
		/// throws SystemException. SetPhaseCodeByFlag uses the same order, so a property's phase
		/// code and its list agree.
		/// </summary>
		private IJList SelectList(int _flags)
		{
			if ((_flags & ContextPropertyDef.CTX_PROP_REQUEST) != 0) {

				return MRequestProperties;
			}

			if ((_flags & ContextPropertyDef.CTX_PROP_RESPONSE) != 0) {

				return MResponseProperties;
			}

			if ((_flags & ContextPropertyDef.CTX_PROP_FAULT) != 0) {

				return MFaultProperties;
			}

			throw new System.SystemException("No list of properties "
									  + "corresponding to input flag");
		}

		/// <summary>
		/// Files a property by its own phase code, not by any phase word in its name. An unknown
		/// code throws ArgumentException naming the property.
		/// </summary>
		private IJList SelectList(IMsgProperty msgProp)
		{
			switch (msgProp.GetPhaseCode()) {

				case MsgCxtPropertyDef.APP_MSG_REQUEST:
						return MRequestProperties;
				case MsgCxtPropertyDef.APP_MSG_RESPONSE:
						return MResponseProperties;
				case MsgCxtPropertyDef.APP_MSG_FAULT:
						return MFaultProperties;
				default:
						throw new System.ArgumentException(
							"Ill defined property "
							+ Support.ToString(msgProp.GetQualifiedName())
							+ " w/unknown message association");
			}
		}

		/// <summary>
		/// Yields request, then response, then fault properties. Remove on this iterator deletes
		/// from the stored lists themselves.
		/// </summary>
		protected internal virtual IJIterator PropsIterator()
		{
			return new MultiListIterator(MRequestProperties,
										  MResponseProperties,
										  MFaultProperties);
		}

		protected internal virtual IJIterator PropsIterator(int phaseCode)
		{
			if (phaseCode == NO_PHASE_CODE) {

				return new MultiListIterator(MRequestProperties,
											  MResponseProperties,
											  MFaultProperties);
			}

			return SelectListByPhase(phaseCode).Iterator();
		}

		protected internal virtual int PropsSize()
		{
			return (MRequestProperties.Size()
					+ MResponseProperties.Size()
					+ MFaultProperties.Size());
		}

		/// <summary>
		/// A dotted full name is parsed by CxtNameGrok, and a qualified name for another service or
		/// operation throws ArgumentException. In context svc/op, both "svc.op.request.total" and
		/// "request.total" are renamed "total", while an undotted name or one without a phase word
		/// is kept whole. The list is then chosen by the property's phase code.
		/// </summary>
		public virtual void AddProperty(IMsgProperty msgProp)
		{
			CxtNameGrok cxtName = CxtNameGrok.CreateIfQualified(this,
				msgProp.GetFullName());

			if (cxtName != null && !cxtName.IsNameInContext()) {
				throw new System.ArgumentException("Adding property: "+
						Support.ToString(msgProp.GetQualifiedName()) +
						" to the wrong web service context");
			}

			string strippedName = (cxtName == null)
				? msgProp.GetFullName()
				: msgProp.GetFullName().Substring(cxtName.GetUnqualifiedNameIndex());

			msgProp.SetName(strippedName);

			IJList properties = SelectList(msgProp);
			properties.Add(msgProp);
		}

		/// <summary>
		/// Matches against each XPath property's XPath expression, not its name, through
		/// FindContextProperty.
		/// </summary>
		public virtual bool HasContextProperty(string testTrackingID)
		{
			return (FindContextProperty(testTrackingID) != null);
		}

		public virtual void AddTriggerCondition(DetectionRuleDef drDef)
		{
			MTriggerConditions.Add(drDef);
		}

		//  Result as DetectionRuleDef
		public virtual IJList GetTriggerConditions()
		{
			return MTriggerConditions;
		}

		/// <summary>
		/// Removes only the first trigger whose phase, operation name and service name all equal
		/// the arguments, then returns. With no match, the list is left unchanged.
		/// </summary>
		public virtual void DeleteTrigger(string wsName, string opName, string phase)
		{
			int sz = MTriggerConditions.Size();
			int index = 0;

			while (true) {

				if (index >= sz) {

					break;
				}

				TriggerRuleDef trigger = (TriggerRuleDef) (MTriggerConditions.Get(index));

				if (trigger.GetPhase().Equals(phase)
					&& trigger.GetOperationName().Equals(opName)
					&& trigger.GetServiceName().Equals(wsName)) {

					MTriggerConditions.Remove(index);
					return;
				}

				index++;
			}
		}

		/// <summary>
		/// Indexes run downward so that a removal never shifts an entry still to be visited. Every
		/// trigger naming the template is removed.
		/// </summary>
		public virtual void DeleteTriggersForExceptionTemplate(string excTemplate)
		{
			for (int index = MTriggerConditions.Size(); (--index) >= 0; ) {

				TriggerRuleDef trigger = (TriggerRuleDef) (MTriggerConditions.Get(index));

				if (trigger.GetExcTemplName().Equals(excTemplate)) {

					MTriggerConditions.Remove(index);
				}
			}
		}

		/// <summary>
		/// Only XPathContextPropertyDef entries qualify. includeRequest takes those whose IsRequest
		/// is true and includeResponse takes all others, so with both false the result is empty. A
		/// new list is built on each call.
		/// </summary>
		public virtual IJList GetMessageProperties(bool includeRequest,
											   bool includeResponse)
		{
			IJList matchedProps = new JArrayList();

			if (PropsSize() > 0) {

				IJIterator it = PropsIterator();

				while (it.HasNext()) {

					IMsgProperty ccp = (IMsgProperty) it.Next();

					if (ccp is XPathContextPropertyDef) {

						XPathContextPropertyDef xpathCCP = (XPathContextPropertyDef) ccp;

						if((includeRequest && xpathCCP.IsRequest())
							||(includeResponse && !xpathCCP.IsRequest())) {
							matchedProps.Add(xpathCCP);
						}
					}
				}
			}

			return matchedProps;
		}

		public virtual IJList GetRequestProperties()
		{
			return MRequestProperties;
		}

		/// <summary>
		/// Stamps each entry with the request phase code, then adopts the caller's list object as
		/// the store, so later changes to that list change this context. An entry that is not a
		/// MsgCxtPropertyDef makes the cast throw.
		/// </summary>
		public virtual void SetRequestProperties(JArrayList requestProperties)
		{
			IJIterator elem = requestProperties.Iterator();

			while (elem.HasNext()) {

				MsgCxtPropertyDef prop = (MsgCxtPropertyDef) elem.Next();
				prop.SetPhaseCode(MsgCxtPropertyDef.APP_MSG_REQUEST);
			}

			MRequestProperties = requestProperties;
		}

		public virtual IJList GetResponseProperties()
		{
			return MResponseProperties;
		}

		/// <summary>
		/// Works as SetRequestProperties does, with the response phase code.
		/// </summary>
		public virtual void SetResponseProperties(JArrayList responseProperties)
		{
			IJIterator elem = responseProperties.Iterator();

			while (elem.HasNext()) {

				MsgCxtPropertyDef prop = (MsgCxtPropertyDef) elem.Next();
				prop.SetPhaseCode(MsgCxtPropertyDef.APP_MSG_RESPONSE);
			}

			MResponseProperties = responseProperties;
		}

		public virtual IJList GetFaultProperties()
		{
			return MFaultProperties;
		}

		/// <summary>
		/// Works as SetRequestProperties does, with the fault phase code.
		/// </summary>
		public virtual void SetFaultProperties(JArrayList faultProperties)
		{
			IJIterator elem = faultProperties.Iterator();

			while (elem.HasNext()) {

				MsgCxtPropertyDef prop = (MsgCxtPropertyDef) elem.Next();
				prop.SetPhaseCode(MsgCxtPropertyDef.APP_MSG_FAULT);
			}

			MFaultProperties = faultProperties;
		}

		/// <summary>
		/// Searches only XPath properties, across all three phases, by running
		/// OmUtil.GetNamedMetadata over the list built by GetMessageProperties.
		/// </summary>
		public virtual XPathContextPropertyDef GetProperty(string name)
		{
			return (XPathContextPropertyDef) OmUtil.GetNamedMetadata(
				name, GetMessageProperties(true, true));
		}

		/// <summary>
		/// Appends to the argument in request, response, fault order and does not clear it first.
		/// </summary>
		public virtual void GetProperties(IJList properties)
		{
			properties.AddAll(MRequestProperties);
			properties.AddAll(MResponseProperties);
			properties.AddAll(MFaultProperties);
		}

		/// <summary>
		/// Returns the first XPath property, in request, response, fault order, whose GetXPath
		/// equals the argument. Other property kinds are passed over, and null means no match.
		/// </summary>
		private XPathContextPropertyDef FindContextProperty(string testTrackingID)
		{
			if (PropsSize() > 0) {

				IJIterator it = PropsIterator();

				while (it.HasNext()) {

					ContextPropertyDef prop = (ContextPropertyDef) it.Next();

					if (prop is XPathContextPropertyDef) {

						XPathContextPropertyDef xpathProp =
							(XPathContextPropertyDef) prop;

						if (xpathProp.GetXPath().Equals(testTrackingID)) {

							return xpathProp;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Phase flags choose which lists are scanned; the other CTX_PROP_* flags choose which
		/// characteristics qualify. CTX_PROP_REQUEST | CTX_PROP_UI returns request properties
		/// having UI_CHARACTERISTIC, and a value with only phase bits returns an empty list.
		/// </summary>
		public virtual IJList GetProperties(int _flags)
		{
			IJList filteredProps = new JArrayList();

			if ((_flags & ContextPropertyDef.CTX_PROP_REQUEST) != 0) {

				FilterProperties(MRequestProperties, _flags, filteredProps);
			}

			if ((_flags & ContextPropertyDef.CTX_PROP_RESPONSE) != 0) {

				FilterProperties(MResponseProperties, _flags, filteredProps);
			}

			if ((_flags & ContextPropertyDef.CTX_PROP_FAULT) != 0) {

				FilterProperties(MFaultProperties, _flags, filteredProps);
			}

			// Any user interface code can count on property names being in order.
			JCollections.Sort(filteredProps);

			return filteredProps;
		}

		/// <summary>
		/// The characteristic tests are ORed into one decision, so a property matching several of
		/// them is still added only once.
		/// </summary>
		private static void FilterProperties(IJList sourceProps, int _flags, IJList destProps)
		{
			IJIterator it = sourceProps.Iterator();

			while (it.HasNext()) {

				IMsgProperty prop = (IMsgProperty) it.Next();

				bool needtoadd = false;

				if ((ContextPropertyDef.CTX_PROP_EDITOR & _flags) != 0
					&& prop.HasCharacteristic(MsgCxtPropertyDef.EDITOR_CHARACTERISTIC)) {

					needtoadd = true;
				}

				//  Any interest in CTX_PROP_UI?
				if ((ContextPropertyDef.CTX_PROP_UI & _flags) != 0
					&& prop.HasCharacteristic(ContextPropertyDef.UI_CHARACTERISTIC)) {

					needtoadd = true;
				}

				if ((ContextPropertyDef.CTX_PROP_TPID & _flags) != 0
					&& prop.HasCharacteristic(MsgCxtPropertyDef.TRANSPORT_CHARACTERISTIC)) {

					needtoadd = true;
				}

				if ((ContextPropertyDef.CTX_PROP_DETECTION & _flags) != 0
					&& prop.HasCharacteristic(ContextPropertyDef.DETECTION_CHARACTERISTIC)) {

					needtoadd = true;
				}

				if (needtoadd) {

					destProps.Add(prop);
				}
			}
		}

		/// <summary>
		/// Replace-or-add in the list chosen by the first phase flag. An entry with the same full
		/// name is removed first, so the new property ends up last in the list, stamped with the
		/// matching phase code.
		/// </summary>
		public virtual void PutProperty(XPathContextPropertyDef _property, int _flags)
		{
			IJList properties = SelectList(_flags);

			XPathContextPropertyDef destProp =
				(XPathContextPropertyDef) OmUtil.GetNamedMetadata(
				_property.GetFullName(), properties);

			if (destProp != null) {

				properties.Remove(destProp);
			}

			SetPhaseCodeByFlag(_property, _flags);
			properties.Add(_property);
		}

		/// <summary>
		/// Removes from the flag-chosen list only; the same property filed under another phase
		/// stays there.
		/// </summary>
		public virtual void RemoveProperty(XPathContextPropertyDef _property, int _flags)
		{
			IJList properties = SelectList(_flags);
			properties.Remove(_property);
		}

		/// <summary>
		/// Replaces a category of properties. Entries of the chosen list carrying a characteristic
		/// named by the editor, UI or detection flags are dropped, then every given property is
		/// stamped with the phase and appended.
		/// </summary>
		public virtual void PutProperties(IJList _properties, int _flags)
		{
			IJList properties = SelectList(_flags);

			RemovePropertiesMatchingFlag(properties, _flags);

			IJIterator it = _properties.Iterator();

			while (it.HasNext()) {

				XPathContextPropertyDef prop = (XPathContextPropertyDef) it.Next();

				SetPhaseCodeByFlag(prop, _flags);
			}

			properties.AddAll(_properties);
		}

		/// <summary>
		/// Removes through the iterator, so the list can shrink while it is walked.
		/// </summary>
		private void RemovePropertiesMatchingFlag(IJList _properties, int _flags)
		{
			IJIterator it = _properties.Iterator();

			while (it.HasNext()) {

				IMsgProperty prop = (IMsgProperty) it.Next();

				if (((ContextPropertyDef.CTX_PROP_EDITOR & _flags) != 0 &&
					   prop.HasCharacteristic(MsgCxtPropertyDef.EDITOR_CHARACTERISTIC))
					||((ContextPropertyDef.CTX_PROP_UI & _flags) != 0 &&
					   prop.HasCharacteristic(ContextPropertyDef.UI_CHARACTERISTIC))
					||((ContextPropertyDef.CTX_PROP_DETECTION & _flags) != 0 &&
					   prop.HasCharacteristic(ContextPropertyDef.DETECTION_CHARACTERISTIC))) {

					it.Remove();
				}
			}
		}

		/// <summary>
		/// Uses the same priority as SelectList(int). With no phase flag set, the phase code is
		/// left as it was.
		/// </summary>
		private void SetPhaseCodeByFlag(XPathContextPropertyDef _property, int _flags)
		{
			if ((_flags & ContextPropertyDef.CTX_PROP_REQUEST) != 0) {

				_property.SetPhaseCode(MsgCxtPropertyDef.APP_MSG_REQUEST);
			}

			else if ((_flags & ContextPropertyDef.CTX_PROP_RESPONSE) != 0) {

				_property.SetPhaseCode(MsgCxtPropertyDef.APP_MSG_RESPONSE);
			}

			else if ((_flags & ContextPropertyDef.CTX_PROP_FAULT) != 0) {

				_property.SetPhaseCode(MsgCxtPropertyDef.APP_MSG_FAULT);
			}
		}

		/// <summary>
		/// Each trigger goes through AddProperty, so it is renamed to its unqualified name and
		/// filed by its own phase code. It also stays in the trigger list.
		/// </summary>
		public virtual void AddTriggersAsProperties()
		{
			IJIterator it = MTriggerConditions.Iterator();

			while (it.HasNext()) {

				TriggerRuleDef trDef = (TriggerRuleDef) it.Next();

				AddProperty(trDef);
			}
		}

		/// <summary>
		/// The phase argument is compared with each property's full name. The first match in
		/// request, response, fault order is returned, cast to ContextPropertyDef.
		/// </summary>
		public virtual ContextPropertyDef GetMessageProperty(string phase)
		{
			if (PropsSize() > 0) {

				IJIterator it = PropsIterator();

				while (it.HasNext()) {

					IMsgProperty prop = (IMsgProperty) it.Next();

					if (prop.GetFullName().Equals(phase)) {

						return (ContextPropertyDef)prop;
					}
				}
			}

			// nothing found, returning null to indicate that nothing was found
			return null;

		}


		/// <summary> Validate our fields according to the underlying fwk rules.</summary>
		public virtual void Validate(ExceptionManager model, ApplicationDef _appDef, IJCollection errors)
		{
			// Every property is validated before any trigger, and each adds its findings to
			// errors.
			if (PropsSize() > 0) {

				IJIterator it = PropsIterator();

				while (it.HasNext()) {
					((IMsgProperty)it.Next()).Validate(model, _appDef, errors);
				}
			}

			if (MTriggerConditions.Size() > 0) {

				IJIterator it = MTriggerConditions.Iterator();

				while (it.HasNext()) {

					((TriggerRuleDef)it.Next()).Validate(model, _appDef, errors);
				}
			}
		}

		/// <summary>
		/// A name qualified for another service or operation returns null here, where AddProperty
		/// throws. "response.total" looks for "total" among response properties only. An
		/// unqualified name, including a dotted name without a phase word, is searched in all lists
		/// by way of NO_PHASE_CODE.
		/// </summary>
		public virtual IMsgProperty FindProperty(string name)
		{
			CxtNameGrok cxtName = CxtNameGrok.CreateIfQualified(this, name);

			if (cxtName != null && !cxtName.IsNameInContext()) {

				return null;
			}

			string strippedName;
			int phaseCode;

			if (cxtName == null) {

				strippedName = name;
				phaseCode = NO_PHASE_CODE;
			}
			else {

				strippedName = name.Substring(cxtName.GetUnqualifiedNameIndex());
				phaseCode = cxtName.GetPhaseCode();
			}

			IMsgProperty msgProp = null;

			if (PropsSize() > 0) {

				IJIterator it = PropsIterator(phaseCode);

				while (it.HasNext()) {

					msgProp = (IMsgProperty) it.Next();

					if (msgProp.GetFullName().Equals(strippedName)) {

						return msgProp;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// An unknown phase leaves list null and yields null, where SelectListByPhase would throw.
		/// Otherwise returns the first InternalContextPropertyDef of the given type in that phase's
		/// list.
		/// </summary>
		public virtual InternalContextPropertyDef FindInternalProperty(int type, int phase)
		{
			IJList list = null;

			//  Get the properties associated with this phase
			switch (phase) {

				case MsgCxtPropertyDef.APP_MSG_REQUEST:
						list = MRequestProperties;
						break;
				case MsgCxtPropertyDef.APP_MSG_RESPONSE:
						list = MResponseProperties;
						break;
				case MsgCxtPropertyDef.APP_MSG_FAULT:
						list = MFaultProperties;
						break;
			}

			if (list != null) {

				IJIterator it = list.Iterator();

				while (it.HasNext()) {

					ContextPropertyDef prop = (ContextPropertyDef) it.Next();

					if (prop is InternalContextPropertyDef) {

						InternalContextPropertyDef internalProp = (InternalContextPropertyDef) prop;

						//  If we find our type for a valid message phase, we return it
						if (internalProp.GetInternalPropType() == type) {

							return internalProp;
						}
					}
				}
			}

			//  Otherwise, return no match found -  null
			return null;
		}

		/// <summary>
		/// Registers the new context with appDef before Init fills it, so the context is already
		/// reachable from appDef while its properties and triggers are parsed. An EveryContext is
		/// also stored as appDef's every-context; any other context comes from the model's factory
		/// for the matching operation definition.
		/// </summary>
		public static ContextDef ParseContext(DocumentInstance di, XmlElement ctxElement,
											ExceptionManager model, ApplicationDef appDef)
		{
			string wsName = Xml.DOM.GetAttr(ctxElement, null, "web-service");
			string opName = Xml.DOM.GetAttr(ctxElement, null, "operation");

			ContextDef contextDef = null;
			if (wsName.Equals(EveryContext.EVERY_CONTEXT_WS_NAME) &&
				wsName.Equals(EveryContext.EVERY_CONTEXT_OP_NAME)) {
				contextDef = new EveryContext(appDef);
				appDef.SetEveryContext((EveryContext)contextDef);
			}
			else {
				WebServiceOperationDef opDef = model.FindWebServiceOperationDef(wsName,
				opName);

				// An unknown service and operation pair is logged and yields null; no context is
				// created or registered for it.
				if (opDef == null) {
					SLogger.Warning("  Operation Context NOT FOUND: wsName="
									  + Support.ToString(wsName)
									  + " opName=" + Support.ToString(opName));
					return null;
				}

				SLogger.Finer("  Operation Context wsName="
							  + Support.ToString(opDef.GetWebServiceDef().GetId())
							  + " opName=" + Support.ToString(opDef.GetFullName()));

				contextDef = model.GetModelFactory().NewContextInstance(appDef, opDef);

				appDef.AddContext((WSOpContextDef)contextDef);
			}

			contextDef.Init(di, ctxElement, appDef);

			return contextDef;
		}

		//  Smart iterator for ease in multiple Java-list iteration

		internal class MultiListIterator : IJIterator
		{
			/// <summary>
			/// MWhichList indexes the three lists, and the value 3 means finished. MWhichElem is
			/// the next element of that list. After construction and after each Next, the pair is
			/// moved past empty or exhausted lists.
			/// </summary>
			internal IJList[] MListArray;
			internal int MWhichList;
			internal int MWhichElem;



			protected internal MultiListIterator(IJList reqProps, IJList respProps,
												IJList faultProps)
			{
				_AP_Init();
				MListArray = new IJList[3];
				MListArray[0] = reqProps;
				MListArray[1] = respProps;
				MListArray[2] = faultProps;

				PositionOnNextValid();
			}

			/// <summary>
			/// True when the current list still has an element or a later list is non-empty.
			/// </summary>
			public virtual bool HasNext()
			{
				return
					MWhichList < MListArray.Length
					&& MWhichElem < MListArray[MWhichList].Size()

					|| MWhichList + 1 < MListArray.Length
					&& MListArray[MWhichList + 1].Size() > 0

					|| MWhichList + 2 < MListArray.Length
					&& MListArray[MWhichList + 2].Size() > 0

					|| MWhichList + 3 < MListArray.Length
					&& MListArray[MWhichList + 3].Size() > 0;
			}

			/// <summary>
			/// Skips each list whose element index equals its size, resetting the index to 0 for
			/// the next list. With sizes [0, 2, 0], iteration starts at list 1, element 0.
			/// </summary>
			private void PositionOnNextValid()
			{
				while (MWhichList < MListArray.Length &&
					MListArray[MWhichList].Size() == MWhichElem) {

					MWhichList++;
					MWhichElem = 0;
				}
			}

			/// <summary>
			/// At the end MWhichList is 3, so the array access throws IndexOutOfRangeException,
			/// which is rethrown as InvalidOperationException.
			/// </summary>
			public virtual object Next()
			{
				try {
					object o = MListArray[MWhichList].Get(MWhichElem);

					MWhichElem++;
					PositionOnNextValid();
					return o;
				}
				catch (System.IndexOutOfRangeException) {
					throw new System.InvalidOperationException();
				}
			}

			/// <summary>
			/// Deletes the element most recently returned by Next. Next may already have moved on,
			/// so an index of -1 steps back to the last element of an earlier non-empty list. With
			/// sizes [2, 0, 1], after two calls to Next the position is list 2, element 0; Remove
			/// skips the empty list 1 and deletes element 1 of list 0. Before any Next, the
			/// step-back runs off the array and ends in InvalidOperationException.
			/// </summary>
			public virtual void Remove()
			{
				int removeList = MWhichList;
				int removeElem = MWhichElem - 1;
				try {
					//  IJList.Remove() changes size of underlying list so a list must
					//  be selected for which a valid element may be removed
					while (removeElem == -1) {
						removeList--;
						removeElem = MListArray[removeList].Size() - 1;
					}

					MListArray[removeList].Remove(removeElem);

					// Only a removal from the current list shifts the next element down, so the
					// index follows it. A removal from an earlier list leaves the position valid.
					if (removeList == MWhichList) {
						MWhichElem--;
					}
				}
				catch (System.IndexOutOfRangeException) {
					throw new System.InvalidOperationException();
				}
			}
			private void _AP_Init()
			{
				MWhichList = 0;
				MWhichElem = 0;
			}
		}

		/// <summary>
		/// Parses a dotted property name against a context. It finds the phase word and where the
		/// unqualified name starts, and it checks whether the service and operation prefix belongs
		/// to the context.
		/// </summary>
		internal class CxtNameGrok
		{
			private int MBaseNameIndex;
			private int MPhaseCode;
			private int MStatus;

			/// <summary>
			/// FULLY_QUALIFIED means text precedes the phase word; PARTIALLY_QUALIFIED means the
			/// name starts with it.
			/// </summary>
			private static int FULLY_QUALIFIED = 0,
								PARTIALLY_QUALIFIED = 1,
								NOT_QUALIFIED = 2,
								NOT_IN_CONTEXT = 3;

			/// <summary>
			/// An undotted name gets null, which callers treat as an unqualified name kept whole.
			/// </summary>
			public static CxtNameGrok CreateIfQualified(ContextDef context, string name)
			{
				return (name.IndexOf('.') == -1)
					? null
					: new CxtNameGrok(context, name);
			}

			public CxtNameGrok(ContextDef context, string name)
			{
				_AP_Init();
				// A name qualifies only when a dot-delimited phase word is found; CheckPhase runs
				// in order request, response, fault and each call overwrites the state. A
				// partially qualified name ("request.x") needs no service or operation check.
				if (!(CheckPhase(name, "request", MsgCxtPropertyDef.APP_MSG_REQUEST)
					|| CheckPhase(name, "response", MsgCxtPropertyDef.APP_MSG_RESPONSE)
					|| CheckPhase(name, "fault", MsgCxtPropertyDef.APP_MSG_FAULT))
					|| MStatus == PARTIALLY_QUALIFIED) {

					return;
				}

				// A fully qualified name must begin with "<service id>.<operation name>.". With id
				// "svc" and operation "op", "svc.op.request.total" passes, while
				// "other.op.request.total" becomes NOT_IN_CONTEXT.
				string wsId = context.GetWebServiceId();
				int wsIdLen = wsId.Length;
				string opName = context.GetOperationName();

				if (!(name.StartsWith(wsId)) || name[wsIdLen] != '.'
					|| !(StringSupport.StartsWith(name, opName, wsIdLen+1))
					|| name[wsIdLen+opName.Length+1] != '.') {

					MStatus = NOT_IN_CONTEXT;
				}
			}

			private bool CheckPhase(string name, string phase, int phaseCode)
			{
				// Only a dot-delimited phase word counts, so "svc.op.response.requestTotal" is
				// judged by "response" and "requestor.request.x" by its second word.
				int nameMatchPos = ("." + name).IndexOf("." + phase + ".");

				// The match starts with a dot, so nameMatchPos is the index of the phase word in
				// the original name. For "request.x" it is 0 and MBaseNameIndex becomes 8; for
				// "svc.op.request.total" it is 7 and the base index is 15, pointing at "total".
				if (nameMatchPos == 0 && name[phase.Length] == '.') {

					MPhaseCode = phaseCode;
					MBaseNameIndex = nameMatchPos + phase.Length + 1;
					MStatus = PARTIALLY_QUALIFIED;
				}
				else if (nameMatchPos > 0
						 && name[nameMatchPos-1] == '.'
						 && name[nameMatchPos+phase.Length] == '.') {

					MPhaseCode = phaseCode;
					MBaseNameIndex = nameMatchPos + phase.Length + 1;
					MStatus = FULLY_QUALIFIED;
				}
				else {

					// The phase word was not found, so the unqualified name is the whole string
					// and no phase applies.
					MBaseNameIndex = 0;
					MPhaseCode = NO_PHASE_CODE;
					MStatus = NOT_QUALIFIED;
				}

				// The return value is true when the word was found, so the remaining phase checks
				// are then skipped.
				return nameMatchPos >= 0;
			}

			public virtual int GetUnqualifiedNameIndex()
			{
				return MBaseNameIndex;
			}

			public virtual int GetPhaseCode()
			{
				return MPhaseCode;
			}

			public virtual string GetPhase()
			{
				return MsgCxtPropertyDef.GetPhaseFromCode(MPhaseCode);
			}

			/// <summary>
			/// Only the prefix check in the constructor sets NOT_IN_CONTEXT, so partially qualified
			/// and unqualified names always count as in context.
			/// </summary>
			public virtual bool IsNameInContext()
			{
				return (MStatus != NOT_IN_CONTEXT);
			}
			private void _AP_Init()
			{
				MPhaseCode = NO_PHASE_CODE;
			}
		}
	}
}
