/*
 * Computes a context property's value, either by calling an ECMAScript function or by evaluating a
 * compiled expression, and acts as the expression engine's callback for resolving variables and
 * built-in functions. For script properties, Evaluate builds a script context tree of web services
 * and operations once and stores it on App. It then attaches each message dependency's document as
 * XML under its operation and phase, and calls the script function with that tree. Otherwise it
 * registers this object and any operator-overloading callback on the compiled expression and
 * evaluates it. Success ends in EvaluationComplete; errors, or a missing script context or
 * expression, clear evaluatability. In explain mode VarValue records where each variable sits so
 * GetExplanation can rebuild the expression text annotated with current values.
 */
using System;
using System.Text;

using BrileRix.Util.Expression ;
using BrileRix.Xmlaccess ;
using BrileRix.Wsm.Model ;
using BrileRix.Ecmascript ;
using BrileRix.Logging ;
using BrileRix.Framework ;
using BrileRix.Framework.Lang ;
using BrileRix.Framework.Util;

namespace BrileRix.Wsm.Runtime
{
    public class ComputedContextProperty : BrileRix.Wsm.Runtime.ContextProperty,
        BrileRix.Util.Expression.CallBack
    {
        private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.runtime.ComputedContextProperty");

        /// <summary>
        /// Stays null unless SetOpOverload is called; when null, no operator-overloading callback
        /// is set on the expression before evaluation.
        /// </summary>
        private OperatorOverloadingCallBack MOpOverload = null ;

        //ExplainToken Class
        internal class ExplainToken : IComparable
        {
            /// <summary>
            /// Column of the variable token in the expression text as reported by the parser;
            /// CompareTo orders by it and GetExplanation treats it as counting from 1.
            /// </summary>
            private int MColumn;
            private ContextProperty MCp;
            /// <summary>
            /// Holds one of the three qualification constants below and decides which form of the
            /// property name GetExplanation writes back.
            /// </summary>
            private int MQualification;

            /// <summary>
            /// Set by VarValue: fully means the name resolved as written; partly and not mean it
            /// resolved only after the eval-context prefix was added, with or without a dot in the
            /// written name.
            /// </summary>
            public static int FULLY_QUALIFIED = 0;
            public static int PARTLY_QUALIFIED = 1;
            public static int NOT_QUALIFIED = 2;

            internal ExplainToken (int col, ContextProperty cp,
                int qualification)
            {
                MColumn = col;
                MCp = cp;
                MQualification = qualification;
            }

            public virtual int GetColumn()
            {
                return MColumn;
            }

            public virtual void SetColumn(int column)
            {
                MColumn = column;
            }

            public virtual ContextProperty GetCp()
            {
                return MCp;
            }

            public virtual void SetCp(ContextProperty cp)
            {
                MCp = cp;
            }

            public virtual bool IsFullyQualified()
            {
                return MQualification == FULLY_QUALIFIED;
            }

            public virtual bool IsPartlyQualified()
            {
                return MQualification == PARTLY_QUALIFIED;
            }

            public virtual bool IsUnQualified()
            {
                return MQualification == NOT_QUALIFIED;
            }

            public virtual int GetQualification()
            {
                return MQualification;
            }

            /// <summary>
            /// Orders tokens by column alone, so two tokens at the same column compare as equal;
            /// GetExplanation expects the explain list to iterate in this left-to-right order.
            /// </summary>
            public virtual int CompareTo(object o)
            {
                ExplainToken et = (ExplainToken) o;
                if (MColumn < et.MColumn)
                    return -1;
                else if (MColumn == et.MColumn)
                    return 0;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Explain mode starts off and no explain list exists until SetExplainMode(true) is called.
        /// </summary>
        public  ComputedContextProperty(Application _app, ContextPropertyDef _cpDef)
        : base(_app, _cpDef)
        {
            _AP_Init();    
            MExplain = false;
        }

        /// <summary>
        /// Reached from both evaluation paths only on success; stores the result through SetValue
        /// and logs the expression together with the stored value.
        /// </summary>
        protected internal virtual void EvaluationComplete(Object result) {
            SetValue(result);
            Lgr.Fine("Expression '" + Support.ToString(((ComputedContextPropertyDef)CpDef).GetExpression())
                    + "' evaluates to " + Support.ToString(GetValue()));
        }

        public virtual void SetOpOverload(OperatorOverloadingCallBack opOverload) {
            MOpOverload = opOverload;
        }
        
        // Explain mode variables.
        private JTreeSet MExplainList;
        private bool    MExplain;
        public virtual bool GetExplainMode() {
            return MExplain;
        }
        /// <summary>
        /// Turning explain mode on creates the list on first use; any call, on or off, clears an
        /// existing list so tokens from an earlier evaluation are not mixed into the next
        /// explanation.
        /// </summary>
        public virtual void SetExplainMode(bool on) {
            MExplain = on;
            if (on && MExplainList == null) {
                MExplainList =new JTreeSet();
            }
            if (MExplainList != null) {
                MExplainList.Clear();
            }
        }
        
        /// <summary>
        /// Evaluation routine. Please note that this routine must set the evaluatability (and therefore invoke setValue()) 
        /// if and only if the internal workings of the Computed Property determine that it is evaluatable - even if all its 
        /// dependent Context Properties are evaluatable.
        ///
        /// This is to support in-process debugging of Expressions by explicit set.
        /// </summary>
        public override void Evaluate() {
            // Unlike the error paths below, this leaves both the value and evaluatability
            // untouched when the property is not ready.
            if (!IsEvaluatable()) {
                Lgr.Fine("'" + Support.ToString(GetQualifiedName()) + "' can't be evaluated yet");
                return;
            }           

	        Object result=null ;
	        ComputedContextPropertyDef ccpdef = (ComputedContextPropertyDef) CpDef ;
            if(ccpdef.IsECMAScript())
            {
                ScriptContext context = ccpdef.GetECMAScriptContext();
		
                if ( context != null) {

                    string exception_message=null;
				 
                    // The tree is built once per application and shared by every computed
                    // property; ScriptOpHash maps "service.operation" to that operation's node so
                    // messages can be attached below it.
                    if(App.ScriptContext==null)
                    {
                        Lgr.Fine("Build Script Context Tree");
                        App.ScriptContext=new ScriptObject("ctx", App);
                        
                        App.ScriptOpHash = new JHashMap();
                        
                        ExceptionManager em = App.GetAppDef().GetExceptionEngine().GetModel();
                        JArrayList services = em.GetWebServices();
                        int s_size = services.Size();
                    
                        // Each service becomes a child of ctx and each operation a child of its
                        // service; a service named S with operation O gives ctx.S.O and the hash
                        // key "S.O".
                        for (int si = 0; si < s_size; si++)
                        {
                            WebServiceDef ws = (WebServiceDef)services.Get(si);
                            string ws_name = ws.GetFullName();
                        
                            ScriptObject so_ws = new ScriptObject(ws_name, ws);
                            App.ScriptContext.AddChild(ws_name, so_ws);
                            Lgr.Fine("-- Web Service " + Support.ToString(ws_name));
                        
                            IJCollection ops = ws.GetOperations();
                            IJIterator opi = ops.Iterator();
                            while (opi.HasNext())
                            {
                                WebServiceOperationDef op = (WebServiceOperationDef)opi.Next();
                                string op_name = op.GetFullName();
                            
                                ScriptObject so = new ScriptObject(op_name, null);
                                so_ws.AddChild(op_name, so);
                            
                                App.ScriptOpHash.Put(Support.ToString(ws_name) + "." + Support.ToString(op_name), so);
                                Lgr.Fine("---- Operation " + Support.ToString(op_name));
                            }
                        }
                    }
                    else
                    {
                        Lgr.Fine("Script Context Tree already exists");
                    }

                    //this keeps track if ScriptObject hierarchy has been populated already for each MsgCxtProperty that yields multiple
                    //DocumentInstance(s) per phase and operation.
                    //In other words iterate through dependencies and add messages to hierarchy.
                
                    int dep_size = Dependencies.Size();
                    // Only message dependencies with a document are attached; the key is built
                    // from the def's service and operation names and must match a key made above,
                    // otherwise so_op is null and the message is skipped.
                    for(int di=0;di<dep_size;di++)
                    {
                        ContextProperty cp = (ContextProperty) Dependencies.Get(di);
                        if(cp is MsgCxtProperty)
                        {
                            MsgCxtProperty msgprop = (MsgCxtProperty)cp;
                            DocumentInstance dinst = msgprop.GetDocumentInstance();
                            if (dinst != null)
                            {
                        
                                MsgCxtPropertyDef msg_cp_def = (MsgCxtPropertyDef)msgprop.GetContextPropertyDef();
                                string wsdef_op_key = Support.ToString(msg_cp_def.GetServiceName()) + "." + Support.ToString(msg_cp_def.GetOperationName());
                            
                                ScriptObject so_op = (ScriptObject)App.ScriptOpHash.Get(wsdef_op_key);
                            
                                if(so_op!=null)
                                {
                                    string phase=msgprop.GetPhase();
                                    XMLList x_phase_msgs=null;
                                
                                    // Phases are stored as properties on the operation node; an
                                    // absent phase comes back as ScriptPropertyUndefined.
                                    object x_phase=so_op.Get(phase);
                                    // The first message for a phase creates the phase list. The
                                    // operation's related map, which is shared by all phases of
                                    // that operation, is created only once.
                                    if(x_phase is ScriptPropertyUndefined)
                                    {
                                        x_phase_msgs = new XMLList();
                                        so_op.Put(phase, x_phase_msgs);
                                        if(so_op.GetRelatedObject()==null)
                                            so_op.SetRelatedObject(new JHashMap());//DocumentInstance to XML msg hash
                                    }
                                    else
                                    {
                                        x_phase_msgs = ((XMLList)x_phase);
                                    }

                                    // The map is per operation, not per phase, so a document
                                    // instance already added under one phase is not added to
                                    // another phase's list, and repeated evaluations do not add it
                                    // twice.
                                    JHashMap xmlhash = ((JHashMap)so_op.GetRelatedObject());
                                    if(xmlhash.Get(dinst)==null)
                                    {
                                        x_phase_msgs.Add(XML.Build(dinst));
                                        xmlhash.Put(dinst, dinst);
                                        Lgr.Fine("Add message to Context: " + Support.ToString(wsdef_op_key) + "." + Support.ToString(phase));
                                    }
                                    else
                                    {
                                        Lgr.Fine("Message already in Context: " + Support.ToString(wsdef_op_key) + "." + Support.ToString(phase));
                                    }
                                }
                            }
                        }
                    }
                
                    try
                    {
                        // The script function receives the whole context tree as its only
                        // argument.
                        Object[] argList = new Object[1];
                        argList[0] = App.ScriptContext;
                        Lgr.Fine("Computed Property '" + Support.ToString(GetQualifiedName()) 
                            + "' being evaluated as ECMAScript");
                        // Exit is called after the try block whether the call returns or one of
                        // the two handled script exceptions is caught.
                        context.Enter();
                        result = context.Call(ccpdef.GetFunctionName(),argList);
                    }
                    catch(ScriptReferenceException sre)
                    {
                        exception_message=sre.Message;
                    }
                    catch(ScriptException se)
                    {
                        exception_message = "ScriptException: " + Support.ToString(se.Message);
                    }
                    context.Exit();
                    
                    // On a script error the value is not set and evaluatability is cleared;
                    // otherwise the result, even null, is stored.
                    if ( exception_message != null) {
                        Lgr.Warning ("Evaluating ECMAScript yields error - " + Support.ToString(exception_message));
                        SetEvaluatable ( false );
                    } else {
                        Lgr.Fine("Computed Property '" + Support.ToString(GetQualifiedName()) 
                            + "' evaluated ECMAScript to " + Support.ToString(result));
                        EvaluationComplete(result);
                    }
                } else {
                    Lgr.Warning("Computed Property '" + Support.ToString(GetQualifiedName()) 
                        + "' has no ECMAScript expression");
                    SetEvaluatable(false);
                }
            }
            else
            {
	            Expression  expv = ccpdef.GetCompiledExpression() ;

	            if (expv != null) {
                    // Registered on every evaluation so the expression resolves names through this
                    // class's CallBack members, VarValue and FuncValue.
                    expv.SetCallBack ( this ) ;
		            if (MOpOverload != null) {
                        expv.SetOperatorOverloadingCallBack(MOpOverload);
		            }
		
		            OperandToken tkn = null ;
		            string exception_message=null;

		            try {
			            // ExEval, ExNoValue and ExSyntax each become a prefixed log message and
			            // clear evaluatability; the prefix names the kind of failure.
			            tkn = expv.Evaluate ();
		            } catch ( ExEval re ) {
			            exception_message = "Evaluation Error: " + Support.ToString(re.Message);
		            } catch ( ExNoValue vex ) {
			            exception_message = "Value Error: " + Support.ToString(vex.Message);
		            } catch ( ExSyntax sex ){
			            exception_message = "Syntax: " + Support.ToString(sex.Message);
		        }
		        if ( exception_message != null ) {
			            Lgr.Warning ("Evaluating Expression '" + Support.ToString(ccpdef.GetExpression()) + "' - " + Support.ToString(exception_message) ) ;
			            SetEvaluatable ( false ) ;
		            } else {
			            // The resulting token's object form becomes the property value.
			            EvaluationComplete(tkn.GetAsObject());
	                }
	            } else {
		            Lgr.Warning ( "Computed Property '" + Support.ToString(GetQualifiedName()) 
			                    + "' has no expression" ) ;
		            SetEvaluatable ( false ) ;
	            }
            }
        }
        
        /// <summary>
        /// Needs explain mode to have been on during evaluation, since the explain list is
        /// otherwise null; each recorded variable is written as its chosen name followed by
        /// {value}, or {N/A} when the property has no value.
        /// </summary>
        public virtual string GetExplanation() {
            StringBuilder sb = new StringBuilder();
            int index = 0;
            
            ComputedContextPropertyDef ccpdef = (ComputedContextPropertyDef)this.CpDef;
            string exp = ccpdef.GetExpression();
            
            IJIterator it = MExplainList.Iterator();
            while (it.HasNext()) {
                ExplainToken et = (ExplainToken) it.Next();
                // Copies the text from the current position up to the token start (column − 1).
                // For "a + b" with tokens at columns 1 and 5: nothing is copied, "a{3}" is written
                // and index becomes 1; then " + " is copied, index becomes 4, "b{4}" is written,
                // giving "a{3} + b{4}".
                sb.Append(StringSupport.Substring(exp, index, et.GetColumn() - 1));
                index += et.GetColumn() - 1 - index;
                
                ContextProperty cp = et.GetCp();
                string s = null;
                if (et.IsUnQualified())
                    s = cp.GetName();
                else {
                    s = cp.GetQualifiedName();
                    if (et.IsPartlyQualified()) {                        
                        // Drops everything up to and including the second dot, so
                        // "Svc.Op.Msg.field" becomes "Msg.field"; a name with no dots yields
                        // index1 0 and stays whole.
                        int index1 = s.IndexOf('.') + 1;
                        index1 = index1 == -1
                            ? -1
                            : s.IndexOf('.', index1) + 1;
                        if (index1 != -1)
                            s = s.Substring(index1);
                    }
                }
                sb.Append(s);
                // The position advances by the length of the written name, so it is expected to
                // match the name as it appears in the expression.
                index += s.Length;
                sb.Append('{');
                sb.Append(cp.HasValue() ? cp.GetValueAsString() : "N/A");
                sb.Append('}');                
            }
            
            sb.Append(StringSupport.Substring(exp, index, exp.Length));            
            return sb.ToString();
        }

        #region CallBack Members

        /// <summary>
        /// Checks only the name as written; the eval-context prefix that VarValue tries is not
        /// applied here.
        /// </summary>
        public virtual bool VarExists(string name) {
            ContextProperty cp = App.GetContextProperty(name);
            if (cp != null)
                return true;
            
            Lgr.Fine("  Context Property '" + Support.ToString(name) + "' was not defined");
            return false;
        }

        /// <summary>
        /// Accepts exactly the six built-ins that FuncValue handles, matched by full name.
        /// </summary>
        public virtual bool FuncExists(string name) {
            if (name.CompareTo("sqrt")       != 0 &&
                name.CompareTo("isMember")   != 0 &&
                name.CompareTo("hasValue")   != 0 &&
                name.CompareTo("timeStamp")  != 0 &&
                name.CompareTo("currentTime")!= 0 &&
                name.CompareTo("sum")        != 0 )
                return false;
            
            return true;
        }

        /// <summary>
        /// Tries the name as written, then, if an eval context is set, the prefixed form: "total"
        /// with context ("Svc","Op") is looked up as "Svc.Op.total".
        /// </summary>
        public virtual OperandToken VarValue(OperandToken t) {
            bool foundLocally = true;
            string localVarName = t.GetAsString();
            ContextProperty cp = App.GetContextProperty(localVarName);
            if (cp == null && EvalContext != null) {
                cp = App.GetContextProperty(EvalContext.QualifyName(localVarName));
                foundLocally = false;
            }
            
            if (MExplain && cp != null) {
                int qualification = ExplainToken.FULLY_QUALIFIED;
                // Found by the prefixed name: a written name with a dot counts as partly
                // qualified, one without as not qualified.
                if (!foundLocally) {
                    qualification = localVarName.IndexOf('.') == -1
                        ? ExplainToken.NOT_QUALIFIED
                        : ExplainToken.PARTLY_QUALIFIED;
                }
                MExplainList.Add(new ExplainToken(t.GetColumn(), cp, qualification));
            }
            
            // cp may be null here; MakeOperandToken then returns a NOVALUE token.
            return MakeOperandToken(cp, t.GetColumn());
        }
        
        /// <summary>
        /// Maps a null property to NOVALUE and a null value to UNDEFINED carrying the name;
        /// otherwise integer, long and datetime become FIXED longs, double FLOAT, boolean BOOL,
        /// string STR, object OBJ, and any other type STR with a warning.
        /// </summary>
        protected internal virtual OperandToken MakeOperandToken(ContextProperty cp, int column) {
            if (cp == null)
                return new OperandToken(column, OperandToken.NOVALUE, true);
            
            Object value = cp.GetValue();
            if (value == null) {
                // A null value with HasValue true is only logged; it is still returned as
                // undefined.
                if (cp.HasValue()) {
                    Lgr.Warning("Property '" + Support.ToString(cp.GetQualifiedName()) 
                        + "' has NULL value?!?!");
                }
                return new OperandToken (column, OperandToken.UNDEFINED, cp.GetName());
            }
            
            OperandToken val = null;
            switch (cp.getType())
            {
                case ContextProperty.TYPE_INTEGER:
                case ContextProperty.TYPE_LONG:
                case ContextProperty.TYPE_DATETIME:
                    val = new OperandToken (column, OperandToken.FIXED, cp.GetValueAsLong());
                    break;
                case ContextProperty.TYPE_DOUBLE:
                    val = new OperandToken (column, OperandToken.FLOAT, cp.GetValueAsDouble());
                    break;
                case ContextProperty.TYPE_BOOLEAN:
                    val = new OperandToken (column, OperandToken.BOOL, cp.GetValueAsBoolean());
                    break;
                case ContextProperty.TYPE_STRING:
                    val = new OperandToken (column, OperandToken.STR, cp.GetValueAsString());
                    break;
                case ContextProperty.TYPE_OBJECT:
                    val = new OperandToken (column, OperandToken.OBJ, cp.GetValue());
                    break;
                default:
                    Lgr.Warning("Property '" + Support.ToString(cp.GetQualifiedName()) 
                        + "' is type " + Support.ToString(value.GetType().FullName));
                    val = new OperandToken (column, OperandToken.STR, cp.GetValueAsString());
                    break;
            }
            
            return val;
        }

        public virtual OperandToken FuncValue(OperandToken t, JArrayList args) {
            string func = t.GetAsString();
            // The function token's last character is removed before the name is compared.
            func = func.Substring(0, func.Length-1);
            // sqrt reads its first argument as a double and returns a FLOAT.
            if (func.CompareTo("sqrt") == 0)
                return new OperandToken (t.GetColumn(), OperandToken.FLOAT
                    , Math.Sqrt(((OperandToken)args.Get(0)).GetAsDouble()));
            
            if (func.CompareTo("hasValue") == 0) {
                // True unless some argument is UNDEFINED or NOVALUE; with no arguments the result
                // is true.
                bool val = true;
                int size = args.Size();
                for (int i = 0; i < size; i++) {
                    OperandToken opt = (OperandToken) args.Get(i);
                    if (opt.GetOperandType() == OperandToken.UNDEFINED || opt.GetOperandType() == OperandToken.NOVALUE) {
                        val = false;
                        break;
                    }
                }
                
                return new OperandToken(t.GetColumn(), OperandToken.BOOL, val);
            }
            
            if (func.CompareTo("currentTime") == 0) {
               // Returns JSystem.CurrentTimeMillis() as a FIXED value and ignores any arguments.
               return new OperandToken(t.GetColumn(), OperandToken.FIXED, JSystem.CurrentTimeMillis());
            }
            
            if (func.CompareTo("timeStamp") == 0) {
                // Needs a STR first argument, otherwise the result is UNDEFINED; the string is
                // converted through TimestampMgr.ConvertToSystemTime into a FIXED value.
                if (args.Size() == 0 || ((OperandToken)args.Get(0)).GetOperandType() != OperandToken.STR)
                    return new OperandToken(t.GetColumn(), OperandToken.UNDEFINED);
                
                OperandToken time = (OperandToken) args.Get(0);
                return new OperandToken(t.GetColumn(), OperandToken.FIXED, 
                    TimestampMgr.ConvertToSystemTime(time.GetAsString()));
            }
            
            if (func.CompareTo("sum") == 0) {
                // Adds every argument as a double and returns a FLOAT, 0.0 with no arguments; the
                // first UNDEFINED argument makes the whole result UNDEFINED with that argument's
                // column and text.
                double sum = 0;
                int size = args.Size();
                for (int i = 0; i < size; i++) {
                    OperandToken opt = (OperandToken) args.Get(i);
                    if (opt.GetOperandType() == OperandToken.UNDEFINED)
                        return new OperandToken(opt.GetColumn(), OperandToken.UNDEFINED, opt.GetAsString());
                    
                    sum += opt.GetAsDouble();
                }
                
                return new OperandToken(t.GetColumn(), OperandToken.FLOAT, sum);
            }
                            
            if (func.CompareTo("isMember") == 0) {
                // True when any later argument equals the first, compared by the first argument's
                // type, so isMember(2, 1, 2) matches at the third argument; OBJ never matches,
                // fewer than two arguments give false, and an UNDEFINED argument reached before a
                // match gives UNDEFINED.
                int size = args.Size();
                if (size > 1) {
                    OperandToken opt0 = (OperandToken) args.Get(0);
                    if (opt0.GetOperandType() == OperandToken.UNDEFINED)
                        return new OperandToken(opt0.GetColumn(), OperandToken.UNDEFINED, opt0.GetAsString());
                    
                    for (int i = 1; i< size; i++) {
                        OperandToken opt = (OperandToken) args.Get(i);
                        if (opt.GetOperandType() == OperandToken.UNDEFINED)
                            return new OperandToken(opt.GetColumn(), OperandToken.UNDEFINED, opt.GetAsString());
                        
                        switch(opt0.GetOperandType()) {
                            case OperandToken.BOOL:
                                if (opt0.GetAsBoolean() == opt.GetAsBoolean())
                                    return new OperandToken(t.GetColumn(), OperandToken.BOOL, true);
                                break;
                            case OperandToken.FLOAT:
                                if (opt0.GetAsDouble() == opt.GetAsDouble())
                                    return new OperandToken(t.GetColumn(), OperandToken.BOOL, true);
                                break;
                            case OperandToken.FIXED:
                                if (opt0.GetAsLong() == opt.GetAsLong())
                                    return new OperandToken(t.GetColumn(), OperandToken.BOOL, true);
                                break;
                            case OperandToken.STR:
                                if (opt0.GetAsString().Equals(opt.GetAsString()))                                   
                                    return new OperandToken(t.GetColumn(), OperandToken.BOOL, true);
                                break;
                            case OperandToken.OBJ:
                                break;
                        }
                    }
                }
                return new OperandToken(t.GetColumn(), OperandToken.BOOL, false);
            }
            
            // still can't figure out what this function is, pass it off to the Expression parser
            return new OperandToken(t.GetColumn(), OperandToken.NOVALUE, func);
        }

        #endregion
        
        /// <summary>
        /// Holds the service and operation pair that turns a bare name into
        /// "service.operation.name".
        /// </summary>
        internal class Context {
            internal string MService;
            internal string MOp;
            
            public Context(String service, String op) {
                MService = service;
                MOp = op;
            }
            
            public virtual string QualifyName(String localName) {
                return Support.ToString(MService) + "." + Support.ToString(MOp) + "." + Support.ToString(localName);
            }
        }
                

        /// <summary>
        /// Null until SetEvalContext is called; while null, VarValue only tries names as written.
        /// </summary>
        private Context EvalContext = null;
        
        /// <summary>
        /// Replaces any earlier context, which then applies to every later evaluation.
        /// </summary>
        public virtual void SetEvalContext(String service, String op) {
            EvalContext = new Context(service, op);
        }

        /// <summary>
        /// Called from the constructor to start with no eval context.
        /// </summary>
        private void _AP_Init() {
            EvalContext = null;
        }
    }
}
