/*
 * Holds one exception template: its name, group id, description, priority, several flags, a list
 * of TriggerRuleDef conditions, and an optional plan and notification. A template is read from a
 * template XML element in the constructor and written back in the same attribute shape by
 * PopulateDocument, so the two must stay in step. Trigger conditions are added one at a time and
 * looked up by service, operation and phase. A template counts as disabled unless at least one
 * trigger is enabled. Priority is stored as an integer from 1 to 4 and mapped to text and image
 * names for display.
 */
namespace BrileRix.Wsm.Model {
    using System;
    using System.Text;
    using System.Xml;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.Metadata;
    using BrileRix.Metadata.Impl;
    using BrileRix.Xmlaccess;
    using BrileRix.Xmlaccess.Xml;
    /// <summary>
    /// Ordered by name through CompareTo and identified by GetId as groupId.name.
    /// </summary>
    [Serializable]
    public class ExceptionTemplate : OmObjectImpl , AppValidatable {
        
        /// <summary>
        /// Lower numbers mean higher priority, so 1 is high and 4 is info. These are the cases that
        /// GetPriorityText and GetPriorityImage switch on.
        /// </summary>
        public const int HIGH_PRIORITY = 1;
        public const int MEDIUM_PRIORITY = 2;
        public const int LOW_PRIORITY = 3;
        public const int INFO_PRIORITY = 4;
        // The priority of the hidden templates that only monitor.
        public const int PRIORITY_MONITORING = INFO_PRIORITY;
        public const String FAULT_SUFFIX = "_Fault";
        public const String HIGH_PRIORITY_TEXT = "high";
        public const String MEDIUM_PRIORITY_TEXT = "medium";
        public const String LOW_PRIORITY_TEXT = "low";
        public const String INFO_PRIORITY_TEXT = "info";
        
        private String MName;
        private int MGroupId;
        private String MDescription;
        /// <summary>
        /// Stays medium when the priority attribute is missing or unrecognized, because
        /// SetPriority(String) leaves the field untouched for any other text.
        /// </summary>
        private int MPriority = MEDIUM_PRIORITY;
        private bool MInvisible;
        private bool MIsInline;
        private bool MIsProcessCompletion;
        /// <summary>
        /// Elements are cast back to TriggerRuleDef everywhere, so only that type may be added.
        /// </summary>
        private JArrayList MTriggerConditions = new JArrayList();//List<TriggerRuleDef>
        /// <summary>
        /// Kept as a formatted string. Null means it was never set; GetLastChangedTime reports that
        /// as an empty string and PopulateDocument omits the attribute.
        /// </summary>
        private String LastChangedTime;
        
        private bool MIsPublished;
        private NotificationDef MNotification;
        private PlanDef MPlan;
        
        /// <summary>
        /// Builds a template in code with medium priority, all flags false, no plan or
        /// notification, and no last-changed time.
        /// </summary>
        public ExceptionTemplate(int groupIdNumber, String name, String description): base()  {
            MGroupId = groupIdNumber;
            MName = name;
            MDescription = description;
        }

        /// <summary>
        /// The boolean flags are true only for the exact lowercase text true, so values such as
        /// True or 1 read as false.
        /// </summary>
        public ExceptionTemplate(XmlElement templElem)
            : base() {
            MName = DOM.GetAttr(templElem, null, "name");
            MDescription = DOM.GetAttr(templElem, null, "description");
            SetPriority(DOM.GetAttr(templElem, null, "priority"));
            String hidden = DOM.GetAttr(templElem, null, "invisible");
            MInvisible = ("true").Equals(hidden);
            
            String inline = DOM.GetAttr(templElem, null, "inline");
            MIsInline = ("true").Equals(inline);
            String published = DOM.GetAttr(templElem, null, "published");
            
            MIsPublished = ("true").Equals(published);
            
            String processCompletion = DOM.GetAttr(templElem, null, "processCompletion");

            MIsProcessCompletion = ("true").Equals(processCompletion);
            
            String groupid = DOM.GetAttr(templElem, null, "groupId");
            // A missing groupId becomes 0, which PopulateDocument treats as unset and does not
            // write back.
            MGroupId = (groupid == null) ? 0 : JInteger.ParseInt(groupid);
            SetLastChangedTime(DOM.GetAttr(templElem, null, "lastChangedTime"));
            
            // Walks the direct child elements. If plan or notification children repeat, the last
            // one wins, and other children are ignored. Trigger conditions are not read from the
            // element; they arrive through AddTriggerCondition.
            XmlElement workingElem = DOM.GetFirstChildElement(templElem);
            while (workingElem != null) {
                if ((workingElem.LocalName.Equals("plan"))) {
                    MPlan = new PlanDef(workingElem);
                }
                else if ((workingElem.LocalName.Equals("notification"))) {
                    MNotification = new NotificationDef(workingElem);
                }
                workingElem = DOM.GetNextElement(workingElem);
            }
        }

        /// <summary>
        /// Returns true when the list is empty or every trigger is disabled, so a template with no
        /// triggers counts as disabled. The first enabled trigger ends the scan with false.
        /// </summary>
        public virtual bool IsDisabled() {
            bool disabled = true;
            if (MTriggerConditions != null) {
                for (int _iterator = 0, _maxIterations = MTriggerConditions.Size(); _iterator < _maxIterations; _iterator++) {
                    TriggerRuleDef trig = (TriggerRuleDef) MTriggerConditions.Get(_iterator);
                    if(!trig.IsDisabled()){
                        disabled = false;
                        break;
                    }
                }
            }
            return disabled;
        }
        
        public virtual void AddTriggerCondition(TriggerRuleDef trDef){
            MTriggerConditions.Add(trDef);
        }
        
        /// <summary>
        /// Returns the live list rather than a copy, so changes made by callers affect the
        /// template.
        /// </summary>
        public virtual IJList GetTriggerConditions() {
            return MTriggerConditions;
        }
        
        /// <summary>
        /// Only the first trigger is returned. When there are several triggers,
        /// GetAssociatedMessageName sees just this one.
        /// </summary>
        public virtual TriggerRuleDef GetTriggerCondition() {

            if (MTriggerConditions.Size() > 0) {
                return (TriggerRuleDef) MTriggerConditions.Get(0);
            }
            else {
                return null;
            }
        }
        
        public virtual String GetAssociatedMessageName() {
            String msgName;
            TriggerRuleDef trigCondition = GetTriggerCondition();
            if (trigCondition != null) {
                // Example: service Orders, operation Submit and phase request give Orders.Submit
                // request. The space before the phase differs from the dotted form that
                // MsgCxtPropertyDef.GenMessageName builds.
                msgName = Support.ToString(trigCondition.GetServiceName()) + "." + Support.ToString(trigCondition.GetOperationName()) + " " + Support.ToString(trigCondition.GetPhase());
            }
            else {
                msgName = "";
            }

            return msgName;
        }

        /// <summary>
        /// Matches the operation's full name and its web service's id, and returns the first match
        /// or null.
        /// </summary>
        public virtual TriggerRuleDef GetTriggerforOpandPhase(WebServiceOperationDef cdf, String phase) {
            int size = MTriggerConditions.Size();
            for (int i = 0; i < size; i++) {
                TriggerRuleDef trigCondition = (TriggerRuleDef)MTriggerConditions.Get(i);
                if (trigCondition.GetPhase().Equals(phase) &&
                    trigCondition.GetOperationName().Equals(cdf.GetFullName()) &&
                    trigCondition.GetServiceName().Equals(cdf.GetWebServiceDef().GetId())) {
                    return trigCondition;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Removes only the first trigger that matches all three names and then returns, so
        /// duplicates stay. Returning right after Remove also keeps the loop from running past the
        /// shrunken list with its old size.
        /// </summary>
        public virtual void DeleteTrigger(String wsName, String opName, String phase) {
            if (MTriggerConditions != null) {
                int size = MTriggerConditions.Size();
                for (int i = 0; i < size; i++) {
                    TriggerRuleDef trigCondition = (TriggerRuleDef)MTriggerConditions.Get(i);
                    if (trigCondition.GetPhase().Equals(phase) &&
                        trigCondition.GetOperationName().Equals(opName) &&
                        trigCondition.GetServiceName().Equals(wsName)) {
                        MTriggerConditions.Remove(i);
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Never returns null, because an unset time becomes the empty string.
        /// </summary>
        public virtual String GetLastChangedTime(){
            if(LastChangedTime == null){
                return "";
            }else{
                return LastChangedTime;
            }
        }

        private void SetLastChangedTime(String lastChangedTime) {
            LastChangedTime = lastChangedTime;
        }
        
        /// <summary>
        /// Stamps the current time in TimestampMgr's format. Call it after an edit so the saved
        /// lastChangedTime reflects the change.
        /// </summary>
        public virtual void SetHasChanged() {
            SetLastChangedTime(TimestampMgr.GetFormattedCreateTime(JSystem.CurrentTimeMillis()));
        }

        public virtual PlanDef GetPlan(){
            return MPlan;
        }
        
        /// <summary>
        /// Setting an inline plan forces the template inline, but a non-inline or null plan does
        /// not clear the flag; SetInline is what turns it off.
        /// </summary>
        public virtual void SetPlan(PlanDef plan){
            MPlan = plan;
            // note: if plan is null there's no way to apply inline
            if(plan != null && plan.IsInline())
                MIsInline = true;
        }

        public override String GetFullName() {
            return MName;
        }

        /// <summary>
        /// Example: group 3 and name Timeout give 3.Timeout, and a template built from XML without
        /// a groupId gives 0.Timeout.
        /// </summary>
        public override String GetId() {
            return Support.ToString(JInteger.ToString(MGroupId)) + '.' + Support.ToString(GetFullName());
        }

        public virtual void SetName(String value) {
            MName = value;
        }

        public virtual String GetDescription() {
            return MDescription;
        }

        public virtual void SetDescription(String description) {
            MDescription = description;
        }

        public virtual int GetPriority() {
            return MPriority;
        }

        /// <summary>
        /// Matching ignores case. Null or unknown text leaves the current priority unchanged, which
        /// is why an XML template without a priority stays medium.
        /// </summary>
        public virtual void SetPriority(String priorityText) {
            if (StringSupport.EqualsIgnoreCase(HIGH_PRIORITY_TEXT, priorityText)) {
                MPriority = HIGH_PRIORITY;
            }
            else if (StringSupport.EqualsIgnoreCase(MEDIUM_PRIORITY_TEXT, priorityText)) {
                MPriority = MEDIUM_PRIORITY;
            }
            else if (StringSupport.EqualsIgnoreCase(LOW_PRIORITY_TEXT, priorityText)) {
                MPriority = LOW_PRIORITY;
            }
            else if (StringSupport.EqualsIgnoreCase(INFO_PRIORITY_TEXT, priorityText)) {
                MPriority = INFO_PRIORITY;
            }
        }

        /// <summary>
        /// Values outside 1 to 4 are stored as given. GetPriorityText then reports them as medium
        /// and GetPriorityImage as having no image.
        /// </summary>
        public virtual void SetPriority(int priority) {
            MPriority = priority;
        }

        public virtual NotificationDef GetNotification() {
            return MNotification;
        }

        public virtual void SetNotification(NotificationDef notification) {
            MNotification = notification;
        }

        public virtual bool IsInvisibleToUser() {
            return MInvisible;
        }

        public virtual void SetIsInvisibleToUser(bool value) {
            MInvisible = value;
        }
        
        public virtual bool IsProcessCompletion() {
            return MIsProcessCompletion;
        }

        public virtual void SetIsProcessCompletion(bool value) {
            MIsProcessCompletion = value;
        }
        
        public virtual bool IsPublished() {
            return MIsPublished;
        }

        public virtual void SetIsPublished(bool mIsPublished) {
            MIsPublished = mIsPublished;
        }

        /// <summary>
        /// Writes the template as an element in the urn:com.brilerix.exm namespace, using the
        /// attributes the XML constructor reads. Flags and groupId are written only when set, so
        /// rereading gives back the same values. A newline text node goes into parent before the
        /// element. Trigger conditions are not written.
        /// </summary>
        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent) {
            XmlElement node = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "template");
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "name", MName);
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "priority", GetPriorityText());
            if (LastChangedTime != null){
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "lastChangedTime", LastChangedTime);
            }
            if (MInvisible) {
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "invisible", "true");
            }
            if (MIsInline) {
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "inline", "true");
            }
            if (MIsPublished) {
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "published", "true");
            }
            if (MIsProcessCompletion) {
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "processCompletion", "true");
            }
            if (MDescription != null) {
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "description", MDescription);
            }
            if (MGroupId != 0) {
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(node, "groupId", JInteger.ToString(MGroupId));
            }
            if (MNotification != null) {
                // The notification is written before the plan, and each child appends itself under
                // node.
                MNotification.PopulateDocument(doc, node);
            }
            if (MPlan != null) {
                MPlan.PopulateDocument(doc, node);
            }
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent, node);
            return node;
        }

        /// <summary>
        /// Unknown values fall back to medium, matching the field's default.
        /// </summary>
        public virtual String GetPriorityText() {
            switch (MPriority) {
                case HIGH_PRIORITY:
                    return HIGH_PRIORITY_TEXT;
                case MEDIUM_PRIORITY:
                    return MEDIUM_PRIORITY_TEXT;
                case LOW_PRIORITY:
                    return LOW_PRIORITY_TEXT;
                case INFO_PRIORITY:
                    return INFO_PRIORITY_TEXT;
                default:
                    return MEDIUM_PRIORITY_TEXT;
            }
        }

        /// <summary>
        /// Capitalizes the first letter of the priority text, so high becomes High and info becomes
        /// Info.
        /// </summary>
        public virtual String GetDisplayPriorityText() {
            StringBuilder buffer = new StringBuilder();
            BrileRix.System_Mappings.StringBuilder.append(buffer, StringSupport.Substring(GetPriorityText(), 0, 1).ToUpper());
            BrileRix.System_Mappings.StringBuilder.append(buffer, BrileRix.System_Mappings.String.substring(GetPriorityText(), 1));
            return buffer.ToString();
        }

        /// <summary>
        /// Info and any out-of-range priority have no image and return null, so callers must handle
        /// null.
        /// </summary>
        public virtual String GetPriorityImage() {
            switch (MPriority) {
                case HIGH_PRIORITY:
                    return "failure.gif";
                case MEDIUM_PRIORITY:
                    return "warning.gif";
                case LOW_PRIORITY:
                    return "noviolation.gif";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Validation is passed to each trigger, which adds its own problems to errors. The
        /// template's own fields are not checked here.
        /// </summary>
        public virtual void Validate(ExceptionManager model, ApplicationDef _appDef, IJCollection errors) {
            IJIterator iter = MTriggerConditions.Iterator();
            while(iter.HasNext()){
                TriggerRuleDef tCondition = (TriggerRuleDef)iter.Next();
                tCondition.Validate(model, _appDef, errors);
            }
        }


        /// <summary>
        /// Compares by name only, using string CompareTo, so templates in different groups with the
        /// same name compare equal. The cast throws if o is not an ExceptionTemplate.
        /// </summary>
        public override int CompareTo(Object o) {
            return MName.CompareTo(((ExceptionTemplate)o).GetFullName());
        }
        
        public virtual bool IsInline() {
            return MIsInline;
        }
        
        /// <summary>
        /// Unlike SetPlan, this sets the flag either way and pushes it down to the plan so that the
        /// two agree.
        /// </summary>
        public virtual void SetInline(bool inline) {
            MIsInline = inline;
            if(MPlan != null)
                 MPlan.SetInline(inline);
        }
    }
}
