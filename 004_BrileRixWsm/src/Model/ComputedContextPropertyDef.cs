using System;
using System.Xml;
using BrileRix.Util.Expression;
using BrileRix.Logging;
using BrileRix.Ecmascript;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework;
using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Wsm.Model{
    /**
     * 
     * ComputedContextPropertyDef defines a property with a single value.  The value is defined by an
     * expression that can use the math functions defined in <code>Expression</code> and 
     * can reference any other property defined before it.
     * 
     * Specifically, when calculating properties and testing the values of variables,
     * the standard Polaris arithmetic expression evaluator (<code>Expression</code>) is used.
     * The clauses of the arithmetic expressions can
     * be constants (numeric literals or text strings enclosed in double quotes) or
     * variables (the names of message properties) or 
     * functions (<code>sqrt(expr)</code>, <code>sum(seq)</code>, <code>hasValue(expr1, ... exprN)</code>
     * and <code>isMember(expr1, ... exprN)</code>).
     * Each variable is resolved to a context property of the application and the
     * property being defined is registered as a dependent of it.
     * 
     */
    [Serializable]
    public class ComputedContextPropertyDef : ContextPropertyDef, CallBack{
        private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.model."
                                                     + "ComputedContextPropertyDef");

        protected internal String Expression;  //the expression used to compute the value
        protected internal Expression CompiledExpression;  //the compiled version of expression
        protected internal JArrayList RequiredCorrelationSets; //a collection of correlation sets 
                                             //   that all have to be started before the value of
                                             //   this property is "valid"
        protected internal bool BIsAlwaysResolvable = false; //true if this property is defined in such a way 
                                             //   that if its dependencies are given values, it
                                             //   will always have a value
        protected internal ApplicationDef AppDef;  // the application
        protected internal JArrayList ExpressionComponents;
        protected internal bool BInDeclareDependencies = false;

        protected internal bool BECMAScript = false;
        protected internal ScriptContext EcmaScriptContext;
        protected internal String FunctionName;
        // One context holds every ECMAScript property's function, since 019's ScriptContext keeps
        // a single scope for all its instances.
        private static ScriptContext SharedScriptContext;

        //To be used only in code generation - true only if the expression is a single term,
        //not a compound expression - code generation uses this property for slight optimizations
        //for certain types of properties
        protected internal bool BIsSimple = false;

        public ComputedContextPropertyDef(String name, String expression) : base(name){
            SetExpression(expression);
        }

        public virtual IJList GetExprComponents(){
            return ExpressionComponents;
        }

        /// <summary>
        /// ECMAScript properties are evaluated every time.
        /// </summary>
        public override bool AlwaysEvaluate(){
            if (BECMAScript){
                return true;
            }
            return false;
        }

        public virtual void SetName(String name){
            UpdateName(name);
        }

        public virtual ApplicationDef GetApplicationDef(){
            return AppDef;
        }

    
        public virtual bool IsAlwaysResolvable(){
            return BIsAlwaysResolvable;
        }

        public virtual bool IsECMAScript(){
            return BECMAScript;
        }

        public virtual void SetECMAScript(bool value){
            BECMAScript = value;
        }

        public virtual ScriptContext GetECMAScriptContext(){
            return EcmaScriptContext;
        }

        public virtual String GetFunctionName(){
            return FunctionName;
        }

        public virtual String GetExpression(){
            return Expression;
        }

        /// <summary>
        /// Switching the expression always clears the ECMAScript flag, so SetECMAScript must be
        /// called after SetExpression.
        /// </summary>
        public virtual void SetExpression(String value){
            Expression = value;
            BECMAScript = false;
        }
        /// <summary>
        /// A type is known only when the expression has exactly one component, and then it is that
        /// component's type. Otherwise the result is -1.
        /// </summary>
        public override int GetPropertyType(){
            int type = -1;
            if ((ExpressionComponents != null)
                && ((ExpressionComponents.Size() == 1))){
                type = ((ContextPropertyDef)ExpressionComponents.Get(0)).GetPropertyType();
            }
            return type;
        }

        public virtual Expression GetCompiledExpression(){
            return CompiledExpression;
        }

        public virtual bool IsSimple(){
            return BIsSimple;
        }

        public virtual void SetIsSimple(bool value){
            BIsSimple = value;
        }

        public virtual int GetNumRequiredCorrelationSets(){
            if (RequiredCorrelationSets != null){
                return RequiredCorrelationSets.Size();
            }
            return 0;
        }

        public virtual CorrelationSet GetRequiredCorrelationSet(int index){
            if (RequiredCorrelationSets != null){
                return (CorrelationSet)RequiredCorrelationSets.Get(index);
            }
            return null;
        }

        /* This method populates the document that is passed in with an element that
  * represents this object.  The element is constructed from its ECMAScript and simple
  * flags and holds the expression as a CDATA section.
  */
        public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent){
            XmlElement elem = Xml_Mappings.XmlDocument.createElementNS(doc,
                                                          "urn:com.brilerix.exm",
                                                          "computed-expression");
            if (IsECMAScript()){
                Xml_Mappings.XmlElement.setAttribute(elem, "ecmascript", "true");
            }
            if (BIsSimple){
                Xml_Mappings.XmlElement.setAttribute(elem, "simple", "true");
            }
            else{
                Xml_Mappings.XmlElement.setAttribute(elem, "simple", "false");
            }
            // A newline text node is put before the element, only to lay out the output.
            Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
            Xml_Mappings.XmlNode.appendChild(parent, elem);
            // CDATA keeps operators and quoted strings in the expression unescaped.
            XmlCDataSection cdata = doc.CreateCDataSection(Expression);
            Xml_Mappings.XmlNode.appendChild(elem, cdata);
            return elem;
        }

        public override void Dump(String indent){
            base.Dump(indent);
            String indent2 = indent + "  ";
            Lgr.Info(indent2 + "Expression='" + Expression + "'");
            if (RequiredCorrelationSets != null){
                String corr = "";
                for (int i = 0, _n = RequiredCorrelationSets.Size(); i < _n; i++){
                    CorrelationSet set = (CorrelationSet)RequiredCorrelationSets.Get(i);
                    corr = corr + set.GetName() + " ";
                }
                Lgr.Info(indent2 + "Required Correlation Sets=" + corr);
            }
        }

        /**
   * <P>
   * This method adds the references found within the evaluator expression to the
   * dependencies list of this object.  This method is used during the assembly
   * process.  The context properties that are declared subsequent to this properties
   * declaration are considered dependencies within this evaluator expression, so they
   * need to be accessable for property parsing.
   */
        public override void DeclareDependencies(ApplicationDef _appDef){
            // Sets the declaring mode so that compiling links this property to its components as a
            // dependent, replacing earlier links. Failures are only logged here, and Validate
            // reports them.
            bool loggable = Lgr.IsLoggable(Level.FINER);
            if (loggable){
                Lgr.Finer("Declare Dependencies for Property "
                          + GetQualifiedName());
            }
            BInDeclareDependencies = true;
            String result = ValidateAndSetExpression(_appDef, Expression);
            if (result != null){
                Lgr.Warning("  Compiling Expression '" + Expression
                            + "' - " + result);
            }
        }

        /* This method is used to validate the contents of an object after it
   * has been constructed with information from the various name spaces (metadata and
   * runtime behavior).  The expression is compiled again and any error is added
   * to the collection of errors.
   */
        public override void Validate(ExceptionManager model,
                                      ApplicationDef _appDef, IJCollection errors){
            base.Validate(model, _appDef, errors);
            // Validate recompiles without touching dependency links, and the error is added to the
            // collection.
            BInDeclareDependencies = false;
            String result = ValidateAndSetExpression(_appDef, Expression);
            if (result != null){
                errors.Add("Expression " + GetFullName()
                           + ": " + result);
            }
        }

        protected internal virtual void CreateExtraProperties(){
        }

        /// <summary>
        /// Compiles a candidate expression and, on success, stores it with its compiled form and
        /// rebuilds the component list. Returns null on success, or an error message ("Empty
        /// Expression", a syntax error or an evaluation error). AppDef is set first because
        /// VarExists, called back during compilation, resolves names through it.
        /// </summary>
        private String ValidateAndSetExpression(ApplicationDef _appDef,
                                                String candidateExpression){
            bool loggable = Lgr.IsLoggable(Level.FINER);
            String result = null;
            AppDef = _appDef;
            CreateExtraProperties();
            Expression exp = null;
            if (loggable){
                Lgr.Finer("Validate Evaluator Expression " + candidateExpression);
            }
            // The component list is rebuilt on every call, because the compiler calls VarExists
            // once for each variable reference it meets and each call appends to this list.
            ExpressionComponents = new JArrayList();

            // A null or whitespace-only expression is never compiled, so it always yields "Empty
            // Expression".
            if (BECMAScript && (candidateExpression != null) && (candidateExpression.Trim().Length > 0)){
                result = CompileECMAScript(candidateExpression);
            }
            else if ((candidateExpression != null) && (candidateExpression.Trim().Length > 0)){
                exp = new Expression(candidateExpression, this);
                try{
                    exp.Compile();
                }
                catch (ExSyntax e){
                    result = "Syntax Error: " + e.Message;
                }
                catch (ExEval e){
                    result = "Evaluation Error: " + e.Message;
                }
                // CompileComplete runs even when compilation failed, so overrides must not assume
                // that the components are complete.
                CompileComplete();
            }
            else{
                result = "Empty Expression";
            }
            if (null == result){
                // Old dependency links are removed only while declaring dependencies. The loop
                // walks backward because RemoveDependency shrinks the list being walked.
                if (BInDeclareDependencies){
                    if (Dependencies != null){
                        int i = Dependencies.Size() - 1;
                        while (i >= 0){
                            ContextPropertyDef dep = (ContextPropertyDef)Dependencies.Get(i);

                            dep.RemoveDependent(this);
                            RemoveDependency(dep);
                            i--;
                        }
                    }
                }
                // The property is resolvable only if every component is an internal property that
                // always has a value. An expression with no variables, such as a constant, keeps
                // this true.
                BIsAlwaysResolvable = true;
                Expression = candidateExpression;
                CompiledExpression = exp;
                BECMAScript = (exp == null);

                for (int i = 0, _n = ExpressionComponents.Size(); i < _n; i++){
                    ContextPropertyDef dep = (ContextPropertyDef)ExpressionComponents.Get(i);
                    if (!(dep is InternalContextPropertyDef && ((InternalContextPropertyDef)dep).AlwaysHasValue())){
                        BIsAlwaysResolvable = false;
                    }
                    if (BInDeclareDependencies){
                        if (loggable){
                            Lgr.Finer("Context Property '"
                                      + GetFullName()
                                      + "' is a dependency of Context Property '"
                                      + dep.GetQualifiedName()
                                      + "'");
                        }
                        dep.AddDependent(this);
                        AddDependency(dep);
                    }
                }
            }
            else{
                // A failed compile clears the compiled state only when the candidate is the stored
                // expression. A failed trial of a different expression leaves the last good
                // expression in place.
                if (candidateExpression == Expression || candidateExpression.Equals(Expression)){
                    BIsAlwaysResolvable = false;
                    CompiledExpression = null;
                }

            }
            return result;
        }

        /// <summary>
        /// Compiles an ECMAScript expression as the function FunctionName(ctx), which returns its
        /// value, into the shared script context; the same source reuses its function. Every
        /// message property of the application's operations becomes a component, so the script
        /// is evaluated when a message arrives and finds the messages under ctx. Returns null on
        /// success, or the script error.
        /// </summary>
        private String CompileECMAScript(String source){
            if (SharedScriptContext == null){
                SharedScriptContext = new ScriptContext(Lgr);
            }
            IJMap functions = SharedScriptContext.GetExpressionHash();
            String name = (String)functions.Get(source);
            if (name == null){
                name = "ecmascript" + functions.Size();
                try{
                    SharedScriptContext.Compile("function " + name + "(ctx){\nreturn (" + source + "\n);\n}", GetFullName());
                    SharedScriptContext.Enter();
                    try{
                        SharedScriptContext.Execute();
                    }
                    finally{
                        SharedScriptContext.Exit();
                    }
                }
                catch (ScriptException e){
                    return "Script Error: " + e.Message;
                }
                functions.Put(source, name);
            }
            EcmaScriptContext = SharedScriptContext;
            FunctionName = name;
            for (IJIterator it = AppDef.GetContexts().Iterator(); it.HasNext(); ){
                ContextDef context = (ContextDef)it.Next();
                foreach (String phase in new String[]{ "request", "response", "fault" }){
                    Object message = context.FindProperty(MsgCxtPropertyDef.GenMsgPropertyName(context, phase));
                    if (message != null){
                        ExpressionComponents.Add(message);
                    }
                }
            }
            return null;
        }

        protected internal virtual void CompileComplete(){
            return;
        }

        /// <summary>
        /// Collects the correlation sets from all dependencies. The field is replaced only when at
        /// least one set is found, so an earlier non-empty result is kept when none are found now.
        /// </summary>
        public override void CorrelationDependencies(){
            if (Dependencies != null){
                JArrayList reqCorrelationSets = new JArrayList();
                for (int i = 0, _n = Dependencies.Size(); i < _n; i++){
                    ContextPropertyDef var = (ContextPropertyDef)Dependencies.Get(i);
                    var.AddCorrelationSets(reqCorrelationSets);
                }
                if (reqCorrelationSets.Size() > 0){
                    RequiredCorrelationSets = reqCorrelationSets;
                }
            }
        }

        /// <summary>
        /// Compiler callback for a variable name. Each name found is appended to
        /// ExpressionComponents, so a name used twice appears twice. While dependencies are being
        /// declared, the application may create the property if it is missing. Requires AppDef to
        /// be set, which ValidateAndSetExpression does before compiling.
        /// </summary>
        public virtual bool VarExists(String name){
            ContextPropertyDef var = AppDef.FindOrCreateProperty(name, BInDeclareDependencies);
            bool loggable = Lgr.IsLoggable(Level.FINER);
            if (var != null){
                if (loggable){
                    Lgr.Finer("  Context Property '" + name + "' added to component list");
                }
                ExpressionComponents.Add(var);

                return true;
            }
            if (loggable){
                Lgr.Finer("  Context Property '" + name + "' was not defined");
            }
            return false;
        }

        /// <summary>
        /// Lists the names the compiler accepts as functions. timeStamp and currentTime are
        /// accepted here but not evaluated in FuncValue, so they come back as variable tokens.
        /// </summary>
        public virtual bool FuncExists(String name){
            if ((name.CompareTo("sqrt") == 0)
                || (name.CompareTo("isMember") == 0)
                ||
                (name.CompareTo("timeStamp") == 0)
                ||
                (name.CompareTo("currentTime") == 0)
                ||
                (name.CompareTo("hasValue") == 0)
                ||
                (name.CompareTo("sum") == 0)){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every variable reference evaluates to a token that names the referenced property.
        /// </summary>
        public virtual OperandToken VarValue(OperandToken t){
            return new OperandToken(t.GetColumn(), OperandToken.VAR,
                                    t.GetAsString());
        }

        /// <summary>
        /// Compiler callback that evaluates a built-in function. The last character of the token
        /// text is removed to get the bare name, so "sqrt(" becomes "sqrt". A name not handled here
        /// comes back as a variable token.
        /// </summary>
        public virtual OperandToken FuncValue(OperandToken t, JArrayList args){
            String functionName = t.GetAsString();
            functionName = StringSupport.Substring(functionName,
                                                   0, functionName.Length - 1);
            // Only the first argument is used. A negative value gives NaN, following Math.Sqrt.
            if (functionName.CompareTo("sqrt") == 0){
                return new OperandToken(t.GetColumn(),
                                        OperandToken.FLOAT,
                                        Math.Sqrt(((OperandToken)args.Get(0)).GetAsDouble()));
            }
            // True only when no argument is undefined. With no arguments the result is true.
            if (functionName.CompareTo("hasValue") == 0){
                bool result = true;
                for (int i = 0, _n = args.Size(); i < _n; i++){
                    OperandToken arg = (OperandToken)args.Get(i);
                    if (arg.GetOperandType() == OperandToken.UNDEFINED){
                        result = false;
                        break;
                    }
                }
                return new OperandToken(t.GetColumn(), OperandToken.BOOL, result);
            }
            // Any undefined argument makes the whole sum undefined. Otherwise the result is the
            // total as a double, for example sum(2, 3.5) gives 5.5, and sum() gives 0.0.
            if (functionName.CompareTo("sum") == 0){
                double runningTotal = 0.0;
                for (int i = 0, _n = args.Size(); i < _n; i++){
                    OperandToken o = (OperandToken)args.Get(i);
                    if (o.GetOperandType() == OperandToken.UNDEFINED){
                        return new OperandToken(o.GetColumn(), OperandToken.UNDEFINED, o.GetAsString());
                    }
                    runningTotal += o.GetAsDouble();
                }
                return new OperandToken(t.GetColumn(), OperandToken.FLOAT, runningTotal);
            }
            // The first argument is the candidate and the rest are the set. The result is true on
            // the first match, for example isMember(3, 1, 3) gives true. With fewer than two
            // arguments the result is false.
            if (functionName.CompareTo("isMember") == 0){
                int numElements = args.Size();
                if (numElements > 1)
                {
                    OperandToken first = (OperandToken)args.Get(0);
                    if (first.GetOperandType() == OperandToken.UNDEFINED){
                        return new OperandToken(first.GetColumn(),
                                                OperandToken.UNDEFINED, first.GetAsString());
                    }
                    for (int i = 1; i < numElements; i++){
                        OperandToken next = (OperandToken)args.Get(i);
                        // An undefined set member makes the result undefined only if no earlier
                        // member matched, because a match returns at once.
                        if (next.GetOperandType() == OperandToken.UNDEFINED){
                            return new OperandToken(next.GetColumn(),
                                                    OperandToken.UNDEFINED, next.GetAsString());
                        }
                        // Matching is decided by the first argument's type. Each other argument is
                        // converted to that type, so a text candidate compares only string forms.
                        // For any other candidate type the result is false.
                        switch (first.GetOperandType()){
                            case OperandToken.BOOL:
                                if (first.GetAsBoolean() == next.GetAsBoolean()){
                                    return new OperandToken(t.GetColumn(),
                                                            OperandToken.BOOL, true);
                                }
                                break;
                            case OperandToken.FLOAT:
                                if (first.GetAsDouble() == next.GetAsDouble()){
                                    return new OperandToken(t.GetColumn(),
                                                            OperandToken.BOOL, true);
                                }
                                break;
                            case OperandToken.FIXED:
                                if (first.GetAsLong() == next.GetAsLong()){
                                    return new OperandToken(t.GetColumn(),
                                                            OperandToken.BOOL, true);
                                }
                                break;
                            case OperandToken.STR:
                                if (first.GetAsString().Equals(next.GetAsString())){
                                    return new OperandToken(t.GetColumn(),
                                                            OperandToken.BOOL, true);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                return new OperandToken(t.GetColumn(), OperandToken.BOOL, false);
            }
            return new OperandToken(t.GetColumn(), OperandToken.VAR,
                                    functionName);
        }
    }
}
