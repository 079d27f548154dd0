using System;
using System.Xml;
using BrileRix.Logging;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Wsm.Model {
    /// <summary>
    /// Trigger condition on one phase of a web service operation's message; it validates itself
    /// against the application and saves its display, derived and ending data as XML attributes.
    /// </summary>
    [Serializable]
    public class TriggerRuleDef : DetectionRuleDef, IMsgProperty, AppValidatable {

        public const int APP_MSG_REQUEST = IMsgProperty_Constants.REQUEST_PHASE;
        
        //
        // private-static ---------------------------------------------------------
        //
        private static Logger      SLgr = Logger.GetLogger("com.brilerix.wsm.model.TriggerRuleDef");
        
        //
        // private ----------------------------------------------------------------
        //
        private String             MPhase;
        /**
         * Fully qualified: webservice.operation.name
         * */
        private String             MQualifiedName;
        /**
         * The web service this condition is attached to
         * */
        private ContextDef         MContextDef;
        private String             MDerivedExpression;
        private String             MDisplayExpression;
        private String             MEndingMessage;
        private bool              MIsSimple;   
        
        //
        // public -----------------------------------------------------------------
        //
        public TriggerRuleDef(
            String name, 
            String expression, 
            ContextDef contextDef, 
            String phase,
            String excTemplate )
            :base(name,expression)
        {
            // The context must not be null here, because GetMessageName, GetQualifiedName and
            // VarExists dereference it without a check; only Validate reports a null context.
            MContextDef = contextDef;
            MPhase = phase;
            SetExceptionTemplate( excTemplate );
            SetTerminator( false );
            // New triggers start as simple, and CopyTrigger carries the flag over through
            // SetIsSimple.
            this.MIsSimple = true;
        }
        
        public virtual String GetMessageName(){
            // Unlike GetQualifiedName this ends in the phase rather than the rule name, and it is
            // rebuilt on each call.
            return MContextDef.GetWebServiceId() + "." + 
                MContextDef.GetOperationName() + "."+MPhase;
        }
            
        /**
         * @return web service id.operation name.name
         * */
        public override  String GetQualifiedName(){
            // The name is built once and cached, so a later change to the context's service id,
            // operation name or this rule's name is not reflected here.
            if ( MQualifiedName == null ){
                MQualifiedName = MContextDef.GetWebServiceId() + "." + 
                    MContextDef.GetOperationName() + "."+
                    GetFullName ();
            }
            return MQualifiedName;
        }
        
        public override int GetPropertyType () {
            return 4;
        }
        
        public virtual bool HasCharacteristic (int flag) {
            
            // Flags 1, 2 and 4 each match one phase code (0, 1 and 2); flag 64 always holds, and
            // every other flag, including 16, 32 and 256, never does.
            switch( flag ){
            case 1:
                return GetPhaseCode() == 0;
            case 2:
                return GetPhaseCode() == 1;
            case 4:
                return GetPhaseCode() == 2;
            case 16:
            case 32:
            case 256:
                return false;
            case 64:
                return true;
            default:
                return false;
            }
        }
        
        public virtual String GetmType () { return "boolean"; }
        
        public virtual String GetServiceName () { return MContextDef.GetWebServiceId(); }
        
        public virtual ContextDef GetContextDef () { return MContextDef; }
        
        public virtual String GetPhase (){ return MPhase; }
        
        public virtual String GetOperationName (){
            return MContextDef.GetOperationName();
        }
        
        public virtual int GetPhaseCode () {
            return MsgCxtPropertyDef.GetPhaseCode (MPhase);
        }
        
        public override XmlElement PopulateDocument (XmlDocument doc, XmlNode parent) {
            XmlElement elm = base.PopulateDocument (doc, parent);
            
            if ( elm != null ){
                // The phase is written under the attribute name "message".
                XmlMappings.XmlElement.setAttribute( elm, "message", MPhase );
                XmlMappings.XmlElement.setAttribute( elm, "displayExpression", MDisplayExpression );
                XmlMappings.XmlElement.setAttribute( elm, "derivedExpression", MDerivedExpression );
                XmlMappings.XmlElement.setAttribute( elm, "endingMessage",     MEndingMessage );
                XmlMappings.XmlElement.setAttribute( elm, "generatedName",     GetFullName() );
                // The flag is saved as text so that "isSimple" can be read back from the element.
                XmlMappings.XmlElement.setAttribute( elm, "isSimple", StringSupport.ValueOf (MIsSimple));
            }
            return elm;
        }
        
        public override bool VarExists (String name){
        
            ContextPropertyDef hit = null;
            /*
             * First check if it's defined in this contexdef
             * */
            hit = (ContextPropertyDef)MContextDef.FindProperty(name);
            /*
             * If not, create it - it is valid so long as it appears in
             * the webservice's app.
             * */
            if ( hit == null ){
                // When the context does not define the name, the application may still resolve or
                // create it; BInDeclareDependencies is passed through unchanged.
                hit = AppDef.FindOrCreateProperty(
                    name, BInDeclareDependencies );
                /*
                 * If it's null, it doesn't exist.
                 * */
                if ( hit == null ){
                    SLgr.Fine ("  Context Property '"+name+"' was not defined");
                    return false;
                } else if ( MContextDef.FindProperty (hit.GetQualifiedName()) == null ){
                    /* 
                     * Valid, but the contextdef does not define it, so it
                     * is no dependency.
                     * */
                    return true;
                }
            }
            /*
             * OK now we have a prop that is valid; it is a dependency when
             * it belongs to the same phase.
             * */
            if ( (hit is IMsgProperty) && 
                ((IMsgProperty)hit).GetPhaseCode() == GetPhaseCode() ){
                SLgr.Fine ("  Context Property '"+name+"' is a dependency");
                this.ExpressionComponents.Add(hit);
            }
            
            // Any path that reaches here has a non-null hit, so this always returns true.
            return (hit!=null);
        }

        protected internal override void CompileComplete () {
            // The implicit dependency is added only when compilation recorded no explicit
            // components.
            if ( ExpressionComponents.IsEmpty() ){
                /*
                 * If no dependency was added during compilation, add
                 * the implicit one.
                 * */
                AddImplicitDeps();
            }
        }
        
        private void AddImplicitDeps (){
            String                  propName;
            ContextPropertyDef      depends;

            /*
             * Add the deps, these are our own trg props per each webservice step phase code
             * */
            propName = MsgCxtPropertyDef.GenMsgPropertyName( GetContextDef(), GetPhase() );
            
            // If the context does not define the generated message property, no dependency is
            // added and the component list stays empty.
            depends = (ContextPropertyDef)MContextDef.FindProperty( propName );
            
            if ( depends != null ){
                ExpressionComponents.Add( depends );
            }
        }

        /**
         * Getters and Setters
         * */
        
        /**
         * @return the Derived expression of this expression.
         * */
        public virtual String GetDerivedExpression () {
            return MDerivedExpression;
        }

        /**
         * Sets the derived expression for this expression.
         * */
        public virtual void SetDerivedExpression (String exp) {
            MDerivedExpression = exp;
        }

        /**
         * @return the Display expression of this expression.
         * */
        public virtual String GetDisplayExpression () {
            return MDisplayExpression;
        }

        /**
         * Sets the display expression for this expression.
         * */
        public virtual void SetDisplayExpression (String exp) {
            MDisplayExpression = exp;
        }

        /**
         * @return the msg of the endingMessage
         * */
        public virtual String GetEndingMessage () {
            return MEndingMessage;
        }

        /**
         * Sets the endingMessage after a phase is over.
         * */
        public virtual void SetEndingMessage (String msg) {
            MEndingMessage = msg;
        }

        /**
         * @return true if the sub-phase is a published akin to the phase else false
         * */
        public override bool IsSimple () {
            return MIsSimple;
        }

        /**
         * 
         * Sets isSimple (akin to phase name) to the Trigger. 
         * */
        public override void SetIsSimple (bool value) {
            this.MIsSimple = value;
        }
        
        /**
         * Ensures this context is valid; each problem found is added to errors.
         */
        public override void Validate (ExceptionManager model,ApplicationDef _appDef,IJCollection errors) {
            
            if (MContextDef == null) {
                // Any null-context error is reported before the base validation runs, so base
                // checks see the same errors collection.
                errors.Add ("Trigger condition " + GetFullName() + " has a null web service operation reference");
            }
            else if (MContextDef is WSOpContextDef
                     && _appDef.GetWebServiceOperationData(MContextDef.GetWebServiceId(), MContextDef.GetOperationName()) == null) {
                errors.Add ("Condition "  + GetExcTemplName()
					+ " references a web service operation (" 
                            + MContextDef.GetWebServiceId() + '.' 
                            + MContextDef.GetOperationName() + ") that is no longer in the group");
            }
            
            base.Validate (model, _appDef, errors);
        }

        
        /**
         * create a copy of the existing trigger rule with all properties same as original
         */
        public virtual TriggerRuleDef CopyTrigger()
        {
        	// The constructor sets the context, phase and template; the remaining fields are
        	// copied one by one below, and the context is shared with the original rather than
        	// duplicated.
        	TriggerRuleDef copy = new TriggerRuleDef( GetFullName(), GetExpression(), MContextDef, GetPhase(), GetExcTemplName() );
        	copy.SetDerivedExpression( GetDerivedExpression() );
        	copy.SetDescription      ( GetDescription() );
        	copy.SetDisplayExpression( GetDisplayExpression() );
        	copy.SetEndingMessage    ( GetEndingMessage() );
        	copy.SetIsSimple         (IsSimple() );
        	return copy;
        }
    }
}
