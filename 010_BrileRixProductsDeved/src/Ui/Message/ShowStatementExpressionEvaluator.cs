/*
 * Turns a textual log selection expression into a log query. The constructor hands the text to an
 * Expression whose translation callback, ExpressionTranslationCallBack, records each recognized
 * filter in the evaluator's fields and replaces it with true(). The recognized filters are the
 * time window, response time, request and response size, response type, users, fault codes and
 * client addresses. AND and OR nodes are folded around those true() and false() results, and
 * whatever text survives is kept as the not-understood remainder. dateTime() calls push dates onto
 * a stack in the callback, which since, near and between pop later. GetCriterion and CreateQuery
 * read the recorded fields to build AND-joined criteria, with repeated user, fault and client
 * values OR-joined, and ToString dumps them for inspection.
 */
using System;
using System.Text;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

using BrileRix.Util;
using BrileRix.Util.Expression;

using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Ui.Message {
    
    /// <summary>evaluates the selection expression and returns a tokenized version of the expression</summary>
    public class ShowStatementExpressionEvaluator {
        /// <summary>
        /// Response type names accepted by responseType() = '...'. Any adds no filter, while Valid
        /// and Fault filter on the fault flag.
        /// </summary>
        private const string RESPONSE_ANY = "Any";
        private const string RESPONSE_VALID = "Valid";
        private const string RESPONSE_FAULT  = "Fault";
        
        /// <summary>
        /// Fault codes accepted by faultCode(). The first four get a SOAP namespace prefix, and
        /// Custom passes its second argument through unchanged.
        /// </summary>
        private const string FAULT_CODE_CLIENT = "Client";
        private const string FAULT_CODE_SERVER = "Server";    
        private const string FAULT_CODE_MUST_UNDERSTAND = "MustUnderstand";    
        private const string FAULT_CODE_VERSION_MISMATCH = "VersionMismatch";    
        private const string FAULT_CODE_CUSTOM = "Custom";    
        
        /// <summary>
        /// Applied to both sides of a near() date as 300 * 1000 = 300000 ms.
        /// </summary>
        private const int    NEAR_TIME_HALF_WIDTH_SECS = 300; // 5 min
        
        private   string                  _expression     = null;
        private   JDate                   _startDate      = null; // must be set if EndDate != null
        /// <summary>
        /// A null end means an open-ended window. since() clears it, while last, near and between
        /// set both ends.
        /// </summary>
        private   JDate                   _endDate        = null;
        /// <summary>
        /// Values collected from user(), fault() and client() comparisons. Each set becomes an OR
        /// of equality criteria, and an empty set adds no filter.
        /// </summary>
        private   IJSet                   _users          = new JHashSet();
        private   IJSet                   _faults         = new JHashSet();
        private   IJSet                   _clients        = new JHashSet();
        /// <summary>
        /// Bounds from comparisons against requestSize(), responseSize() and responseTime(); null
        /// means unbounded. An equality comparison stores the same inclusive relation as both min
        /// and max.
        /// </summary>
        private   NumericRelation         _minReqSize     = null;
        private   NumericRelation         _maxReqSize     = null;
        private   NumericRelation         _minRespSize    = null;
        private   NumericRelation         _maxRespSize    = null;
        private   NumericRelation         _minRespTimeMs  = null;
        private   NumericRelation         _maxRespTimeMs  = null;
        /// <summary>
        /// Stays Any unless responseType() = '...' names one of the three types; the parser stores
        /// nothing but these three constants.
        /// </summary>
        private   string                  _responseType   = RESPONSE_ANY;
        /// <summary>
        /// Translated text left after the recognized parts became true(). It is null when the whole
        /// expression was understood.
        /// </summary>
        private   string                  _remaining      = null;
        /// <summary>
        /// Time zone handed to JCalendar.GetInstance in GetDate, from which dateTime() values are
        /// derived.
        /// </summary>
        private   JTimeZone               _tz             = null;

        /// <summary>evaluating the selection expression and creates a tokenized member variable</summary>
        /// <param name="expression">the selection expression</param>
        public ShowStatementExpressionEvaluator(string expression, JTimeZone tz) {
            this._expression = expression;
            this._tz         = tz;
            // Parsing runs inside the constructor, so every getter reflects the expression as soon
            // as the object exists. A wrong argument count makes CheckArgs throw, which aborts
            // construction.
            Parse();
        }

        /// <summary>returns the expression that was evaluated</summary>
        public virtual string GetExpression() {
            return this._expression;
        }

        /// <summary>returns the resulting log sub-query</summary>
        public virtual KomQuery CreateQuery(KomLog log) {
            // The criterion carries the filters, while the time window is applied separately as
            // the query's start and end. Each end is set only when present, so since() leaves the
            // end open.
            KomQuery query = log.CreateQuery(GetCriterion());
            if (this._startDate != null) {
                query.SetStartTime(this._startDate.GetTime());
            }
            if (this._endDate != null) {
                query.SetEndTime(this._endDate.GetTime());
            }
            return query;
        }

        /// <summary>returns the resulting log query criterion</summary>
        public virtual KomQueryCriterion GetCriterion() {
            // AddRespTypeCriterion and AddOrSetCriterion return null when unset, and the bound
            // helpers may join null parts, so this array can hold nulls when it is passed to
            // ANDCriterion.Join.
            return ANDCriterion.Join( new KomQueryCriterion[] {
                AddRespTypeCriterion(),
                AddOrSetCriterion(KomPredefinedProperty.USERNAME,     this._users),
                AddOrSetCriterion(KomPredefinedProperty.FAULT_CODE,   this._faults),
                AddRespTimeCriterion(),
                AddReqSizeCriterion(),
                AddRespSizeCriterion(),
                AddOrSetCriterion(KomPredefinedProperty.CLIENT_ADDRESS, this._clients),
             });
        }
    
        /// <summary>
        /// Maps the response type to an IS_FAULT equality: Fault gives true, Valid gives false, and
        /// Any gives no criterion at all.
        /// </summary>
        private KomQueryCriterion AddRespTypeCriterion() {
            if (StringSupport.EqualsIgnoreCase(RESPONSE_ANY, this._responseType)) {
                return null;
            }
            // The false default would also cover any other value, though only the three constants
            // are ever stored.
            bool val = false;
            if (StringSupport.EqualsIgnoreCase(RESPONSE_VALID, this._responseType)) {
                val = false;
            }
            else if (StringSupport.EqualsIgnoreCase(RESPONSE_FAULT, this._responseType)) {
                val = true;
            }
            return new EQCriterion(KomPredefinedProperty.IS_FAULT, new KomQueryValue(val));
        }
        
        /// <summary>
        /// Builds min and max ELAPSED_TIME bounds, using GE/LE for an inclusive relation and GT/LT
        /// for an exclusive one. Example: responseTime() &gt; 100 and responseTime() &lt;= 900 give
        /// GT 100 and LE 900, joined with AND; an unset side stays null.
        /// </summary>
        private KomQueryCriterion AddRespTimeCriterion() {
            KomQueryCriterion min = null;
            KomQueryCriterion max = null;
            if (this._minRespTimeMs != null) {
                if (!this._minRespTimeMs.IsInclusive()) {
                    min = new GTCriterion(KomPredefinedProperty.ELAPSED_TIME, new KomQueryValue(this._minRespTimeMs.GetValue()));
                }
                else {
                    min = new GECriterion(KomPredefinedProperty.ELAPSED_TIME, new KomQueryValue(this._minRespTimeMs.GetValue()));
                }
            }
            if (this._maxRespTimeMs != null) {
                if (!this._maxRespTimeMs.IsInclusive()) {
                    max = new LTCriterion(KomPredefinedProperty.ELAPSED_TIME, new KomQueryValue(this._maxRespTimeMs.GetValue()));
                }
                else {
                    max = new LECriterion(KomPredefinedProperty.ELAPSED_TIME, new KomQueryValue(this._maxRespTimeMs.GetValue()));
                }
            }
            return ANDCriterion.Join( new KomQueryCriterion[] {min, max});
        }

        /// <summary>
        /// Same pattern as AddRespTimeCriterion, applied to REQUEST_SIZE.
        /// </summary>
        private KomQueryCriterion AddReqSizeCriterion() {
            KomQueryCriterion min = null;
            KomQueryCriterion max = null;
            if (this._minReqSize != null) {
                if (!this._minReqSize.IsInclusive()) {
                    min = new GTCriterion(KomPredefinedProperty.REQUEST_SIZE, new KomQueryValue(this._minReqSize.GetValue()));
                }
                else {
                    min = new GECriterion(KomPredefinedProperty.REQUEST_SIZE, new KomQueryValue(this._minReqSize.GetValue()));
                }
            }
            if (this._maxReqSize != null) {
                if (!this._maxReqSize.IsInclusive()) {
                    max = new LTCriterion(KomPredefinedProperty.REQUEST_SIZE, new KomQueryValue(this._maxReqSize.GetValue()));
                }
                else {
                    max = new LECriterion(KomPredefinedProperty.REQUEST_SIZE, new KomQueryValue(this._maxReqSize.GetValue()));
                }
            }
            return ANDCriterion.Join( new KomQueryCriterion[] {min, max});
        }
        
        /// <summary>
        /// Same pattern applied to RESPONSE_SIZE. An equality such as responseSize() = 2048 yields
        /// GE 2048 and LE 2048 from the shared relation.
        /// </summary>
        private KomQueryCriterion AddRespSizeCriterion() {
            KomQueryCriterion min = null;
            KomQueryCriterion max = null;
            if (this._minRespSize != null) {
                if (!this._minRespSize.IsInclusive()) {
                    min = new GTCriterion(KomPredefinedProperty.RESPONSE_SIZE, new KomQueryValue(this._minRespSize.GetValue()));
                }
                else {
                    min = new GECriterion(KomPredefinedProperty.RESPONSE_SIZE, new KomQueryValue(this._minRespSize.GetValue()));
                }
            }
            if (this._maxRespSize != null) {
                if (!this._maxRespSize.IsInclusive()) {
                    max = new LTCriterion(KomPredefinedProperty.RESPONSE_SIZE, new KomQueryValue(this._maxRespSize.GetValue()));
                }
                else {
                    max = new LECriterion(KomPredefinedProperty.RESPONSE_SIZE, new KomQueryValue(this._maxRespSize.GetValue()));
                }
            }
            return ANDCriterion.Join( new KomQueryCriterion[] {min, max});
        }
        
        /// <summary>
        /// Turns a set of strings into one EQ criterion per element joined with OR. For example,
        /// users {a, b} give USERNAME = a or USERNAME = b. A null or empty set gives null, and the
        /// cast requires every element to be a string.
        /// </summary>
        private KomQueryCriterion AddOrSetCriterion(KomProperty property, IJSet set) {
            if (set == null || set.Size() == 0) {
                return null;
            }
            // The array is sized from the set, and the iterator fills each slot exactly once.
            KomQueryCriterion[] crit = new KomQueryCriterion[set.Size()];
            IJIterator it  = set.Iterator();
            int i = 0;
            while (it.HasNext()) {
                string str = (string) it.Next();
                crit[i] = new EQCriterion(property, new KomQueryValue(str));
                i++;
            }
            return ORCriterion.Join(crit);
        }

        /// <summary>returns the min log entry date or null, if none</summary>
        public virtual JDate GetStartDate() {
            return this._startDate;
        }

        /// <summary>returns the max log entry date or null, if none</summary>
        public virtual JDate GetEndDate() {
            return this._endDate;
        }

        public virtual NumericRelation GetMinResponseTime() {
            return this._minRespTimeMs;
        }
        
        public virtual NumericRelation GetMaxResponseTime() {
            return this._maxRespTimeMs;
        }

        public virtual NumericRelation GetMinRequestSize() {
            return this._minReqSize;
        }
        
        public virtual NumericRelation GetMaxRequestSize() {
            return this._maxReqSize;
        }
        
        public virtual NumericRelation GetMinResponseSize() {
            return this._minRespSize;
        }
        
        public virtual NumericRelation GetMaxResponseSize() {
            return this._maxRespSize;
        }
        
        /// <returns>may be null</returns>
        public virtual string GetResponseType() {
            return this._responseType;
        }

        /// <summary>
        /// Returns the field itself, not a copy, so changes made through it show up in later
        /// GetCriterion calls.
        /// </summary>
        public virtual IJSet GetUsers() {
            return this._users;
        }
        
        public virtual IJSet GetFaults() {
            return this._faults;
        }

        public virtual IJSet GetClientAddresses() {
            return this._clients;
        }
        
        /// <summary>the part of the expression that wasn't understood</summary>
        public virtual string GetRemaining() {
            return this._remaining;
        }
        
        /// <summary>
        /// Compile and Translate walk the expression, calling back into
        /// ExpressionTranslationCallBack for each operand and operator; its side effects fill this
        /// object's fields.
        /// </summary>
        private void Parse() {
            Expression expr = new Expression(GetExpression(), new ExpressionTranslationCallBack(this));
            expr.Compile();
            this._remaining = expr.Translate();
            
            // A fully understood expression folds down to true(), which means nothing is left
            // over.
            if (this._remaining.Equals("true()")) {
                this._remaining = null;
            }
        }

        /// <summary>
        /// Builds a multi-line dump: the base ToString, then one name=value line per setting.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();

            sb.Append(base.ToString()).Append('\n');
        
            // The overload is chosen by static type. Sets print as [a,b]; everything else goes
            // through the Object overload, so relations print like 500 exclusive and unset values
            // print as null.
            Output(sb, "Expression",            GetExpression());
            Output(sb, "Start Date",            GetStartDate());
            Output(sb, "End Date",              GetEndDate());
            Output(sb, "Min Response Time [ms]",  GetMinResponseTime());
            Output(sb, "Max Response Time [ms]",  GetMaxResponseTime());
            Output(sb, "Min Request Size [b]",  GetMinRequestSize());
            Output(sb, "Max Request Size [b]",  GetMaxRequestSize());
            Output(sb, "Min Response Size [b]", GetMinResponseSize());
            Output(sb, "Max Response Size [b]", GetMaxResponseSize());            
            Output(sb, "Users",                 GetUsers());
            Output(sb, "Faults",                GetFaults());
            Output(sb, "Client Addresses",      GetClientAddresses());
            Output(sb, "Response Type",         GetResponseType());
                
            return sb.ToString();
        }
        
        /// <summary>
        /// Renders a set as [a,b,c] without spaces, then reuses the string path of the Object
        /// overload. The value must not be null, since its iterator is taken directly.
        /// </summary>
        private void Output(StringBuilder sb, string name, IJSet value) {
            StringBuilder sb1 = new StringBuilder();        
            sb1.Append('[');
            IJIterator it = value.Iterator();
            while (it.HasNext()) {
                sb1.Append(it.Next());
                if (it.HasNext()) {
                    sb1.Append(",");
                }
            }
            sb1.Append(']');
            Output(sb, name, sb1.ToString());
        }

        private void Output(StringBuilder sb, string name, int value) {
            // Boxes the int through JInteger so it prints through the same Object overload.
            Output(sb, name, new JInteger(value));
        }
        private void Output(StringBuilder sb, string name, Object value) {
            sb.Append("  ").Append(name).Append("=");
            if (value != null) {
                sb.Append(value.ToString());
            }
            else {
                sb.Append("null");
            }
            sb.Append('\n');
        }
        
        /// <summary>returns a JDate for a full day offset and a time</summary>
        /// <remarks>the date is calculated as the "today" plus the day offset 
        /// plus the time. a day offset of zero offsets today, a day offcet of 
        /// minus one means yesterday and so on.</remarks>
        private JDate GetDate(int dayOffset, int hours, int mins, int secs, bool isPm) {
            // Starts from the calendar GetInstance returns for _tz and shifts it by whole days. It
            // then overwrites minute, second, hour and millisecond, so the date comes from the
            // offset and the clock time from the arguments.
            JCalendar cal = JCalendar.GetInstance(this._tz);
            cal.Add(JCalendar.DAY_OF_MONTH, dayOffset);
            cal.Set(JCalendar.MINUTE, mins);
            cal.Set(JCalendar.SECOND, secs);
            // Order matters: 12 is folded to 0 before the PM shift. So 12:30:00 AM gives 00:30,
            // 12:30:00 PM gives 0 + 12 = 12:30, and 3:00:00 PM gives 15:00.
            if (hours == 12) {            // 12:ss:mm AM is midnight
                hours = 0;
            }
            if (isPm) {                    // add 12 hours to PM dates
                hours += 12;
            }   
            cal.Set(JCalendar.HOUR_OF_DAY, hours);
            // Zeroing milliseconds makes dates built from the same arguments within one second
            // compare equal.
            cal.Set(JCalendar.MILLISECOND, 0);
            return cal.GetTime();
        }

        /// <summary>pairing a numeric value with an relational operator</summary>
        public class NumericRelation {
            /// <summary>
            /// Holds the bound value and whether the bound itself matches: inclusive maps to GE/LE,
            /// exclusive to GT/LT.
            /// </summary>
            private int     _value;
            private bool    _inclusive;
        
            public NumericRelation(int value, bool inclusive) {
                this._value     = value;
                this._inclusive = inclusive;
            }
        
            public virtual int GetValue() {
                return this._value;
            }
            
            public virtual bool IsInclusive() {
                return this._inclusive;
            }
            
            public override string ToString() {
                // Prints, for example, 500 inclusive, which is what the evaluator's ToString
                // shows.
                return GetValue() + " " + ((IsInclusive()) ? "inclusive" : "exclusive");
            }
        }

        /// <summary>implements a non-validating translator from logging to query expression</summary>
        public class ExpressionTranslationCallBack : TranslationCallBack {
            /// <summary>
            /// Function names recognized by FuncValue. They are compared after the trailing '(' is
            /// removed from the token.
            /// </summary>
            public const string FUNC_IN_LAST_DURATION   = "last";
            public const string FUNC_SINCE_TIME         = "since";
            public const string FUNC_NEAR_TIME          = "near";
            public const string FUNC_BETWEEN_TIME       = "between";
            public const string FUNC_DATE_TIME          = "dateTime";
            public const string FUNC_TRUE               = "true";
            public const string FUNC_FALSE              = "false";
            
            /// <summary>
            /// Zero-argument functions are rebuilt by FuncValue's fallback as name(), for example
            /// responseTime(). BinaryOpValue then matches them by that text on one side of a
            /// comparison.
            /// </summary>
            public const string FUNC_RESPONSE_TIME      = "responseTime";
            public const string FUNC_RESPONSE_TYPE      = "responseType";
            public const string FUNC_FAULT              = "fault";
            public const string FUNC_FAULT_CODE         = "faultCode";
            public const string FUNC_USER               = "user";
            public const string FUNC_CLIENT             = "client";
            public const string FUNC_REQUEST_SIZE       = "requestSize";
            public const string FUNC_RESPONSE_SIZE      = "responseSize";
            
            private ShowStatementExpressionEvaluator outer;
            /// <summary>
            /// Stack of dates pushed by dateTime() and popped by since, near and between. FuncValue
            /// receives already processed arguments, so inner dateTime() calls have pushed before
            /// the enclosing call pops.
            /// </summary>
            private JLinkedList _dates          = new JLinkedList();

            public ExpressionTranslationCallBack(ShowStatementExpressionEvaluator outer) {
                this.outer = outer;
            }

            public virtual void PushDate(JDate date) {
                this._dates.AddLast(date);
            }
            
            /// <summary>
            /// Returns null on an empty stack instead of throwing.
            /// </summary>
            public virtual JDate PopDate() {
                if (this._dates.IsEmpty()) {
                    return null;
                }
                return (JDate) this._dates.RemoveLast();
            }
       
            /// <summary> Removes quotes from a string </summary>
            public virtual string Unquote(string str) {
                // Trims, then strips one pair of surrounding single quotes and trims again,
                // undoing StrValue: ' abc ' in quotes gives abc. Strings of two characters or
                // fewer, such as '', are only trimmed.
                if (str == null) {
                    return null;
                }
                str = str.Trim();
                if (str.Length > 2 && str[0] == '\'' && str[str.Length - 1] == '\'') {
                    str = StringSupport.Substring(str, 1, str.Length - 1).Trim();
                }
                return str;
            }

            private void CheckArgs(string function, IJList args, int numArgsExpected) {
                // Exact-count form: the minimum and maximum are the same number.
                CheckArgs(function, args, numArgsExpected, numArgsExpected);
            }

            private void CheckArgs(string function, IJList args, int minArgsExpected, int maxArgsExpected) {
                // Throws SystemException when the count is outside [min, max], with the call
                // rebuilt in the message, for example near(a) with expected [2,2].
                if (args.Size() < minArgsExpected || args.Size() > maxArgsExpected) {
                    string mesg = "Invalid number of arguments (" + args.Size() + ").";
                    mesg += "  Expected [" + minArgsExpected + "," + maxArgsExpected + "].\n";
                    mesg += "   " + function + "(";
                    for (int i = 0; i < args.Size(); i++) {
                        if (i > 0) {
                            mesg += " , ";
                        }
                        mesg += args.Get(i);
                    }
                    mesg += ")";
                    throw new System.SystemException(mesg);
                }
            }

        #region implementing BrileRix.Util.Expression::TranslationCallBack
            public virtual string VarValue(OperandToken t) {
                string str = t.GetAsString();
                // Bare true and false become true() and false(), the forms that AND/OR folding and
                // Parse look for.
                if (FUNC_TRUE.Equals(str)) {
                    str = "true()";
                }
                else if (FUNC_FALSE.Equals(str)) {
                    str = "false()";
                }
                return str;
            }

            public virtual string StrValue(OperandToken t) {
                // Re-quotes string literals so comparison values arrive as 'text', which Unquote
                // later strips.
                return "'" + t.GetAsString() + "'";
            }

            public virtual string NumValue(OperandToken t) {
                return t.GetAsString();
            }

            public virtual string BoolValue(OperandToken t) {
                // Returns true or false without parentheses, unlike VarValue.
                return (t.GetAsBoolean()) ? FUNC_TRUE : FUNC_FALSE;
            }

            public virtual string ObjValue(OperandToken t) {
                return t.GetAsString();
            }

            public virtual string UndefinedValue(OperandToken t) {
                return "undefined";
            }

            public virtual string NoValue(OperandToken t) {
                return "null";
            }

            public virtual string FuncValue(OperandToken t, IJList processedArgs) {
                // Time functions set the window or push dates and return true(), and faultCode is
                // rewritten to a code string. Any other function is rebuilt as text, which is how
                // responseTime() and similar calls reach BinaryOpValue.
                string funcToken = t.GetAsString();
                // The token text ends in '(', for example since(, so the last character is dropped
                // before comparing names.
                funcToken = StringSupport.Substring(funcToken, 0, funcToken.Length - 1);
                
                if (FUNC_IN_LAST_DURATION.Equals(funcToken)) {
                    CheckArgs(funcToken, processedArgs, 2);
                    // Only the second argument is used. It is subtracted straight from GetTime, so
                    // it is in the same unit that near treats as milliseconds; for example,
                    // 3600000 gives the hour ending now.
                    int duration = ParseInt((string)processedArgs.Get(1));
                    this.outer._endDate = new JDate();
                    this.outer._startDate = new JDate(this.outer._endDate.GetTime() - duration);
                    return "true()";
                }
                else if (FUNC_NEAR_TIME.Equals(funcToken)) {
                    CheckArgs(funcToken, processedArgs, 2);
                    // The date comes from the stack, not the arguments. With a popped 10:00:00,
                    // the window runs from 09:55:00 to 10:05:00.
                    JDate d = PopDate();
                    this.outer._startDate = new JDate(d.GetTime() - NEAR_TIME_HALF_WIDTH_SECS * 1000);
                    this.outer._endDate = new JDate(d.GetTime() + NEAR_TIME_HALF_WIDTH_SECS * 1000);
                    return "true()";
                }
                else if (FUNC_SINCE_TIME.Equals(funcToken)) {
                    CheckArgs(funcToken, processedArgs, 2);
                    // Starts at the most recently pushed date. Clearing the end makes the window
                    // open-ended even if an earlier function set one.
                    this.outer._startDate = PopDate();
                    this.outer._endDate = null;
                    return "true()";
                }
                else if (FUNC_BETWEEN_TIME.Equals(funcToken)) {
                    CheckArgs(funcToken, processedArgs, 4);
                    // Pops the last two pushed dates and orders them so the earlier one is the
                    // start. Equal times give the same window either way.
                    JDate d1 = PopDate();
                    JDate d2 = PopDate();
                    if (d1.GetTime() < d2.GetTime()) {
                        this.outer._startDate = d1;
                        this.outer._endDate   = d2;
                    }
                    else {
                        this.outer._startDate = d2;
                        this.outer._endDate   = d1;
                    }
                    return "true()";
                }
                else if (FUNC_DATE_TIME.Equals(funcToken)) {
                    CheckArgs(funcToken, processedArgs, 2);
                    // The first argument is the day: TODAY is 0, YESTERDAY is -1, and anything
                    // else must parse as an integer offset such as -7.
                    string date = Unquote((string) processedArgs.Get(0));
                    int offset = 0;
                    if (StringSupport.EqualsIgnoreCase("TODAY", date)) {
                        offset = 0;
                    }
                    else if (StringSupport.EqualsIgnoreCase("YESTERDAY", date)) {
                        offset = -1;
                    }
                    else {
                        offset = JInteger.ParseInt(date);
                    }
                    string time = Unquote((string) processedArgs.Get(1));
                    // Parse the time format 12:15:15 AM e.g.
                    int firstCol = time.IndexOf(':');
                    string hrs = StringSupport.Substring(time, 0, firstCol);
                    int hours = JInteger.ParseInt(hrs.Trim());
                    int secondCol = time.IndexOf(':', firstCol + 1);
                    string min = StringSupport.Substring(time, firstCol + 1, secondCol);
                    int minutes = JInteger.ParseInt(min);
                    int space = time.IndexOf(' ', secondCol + 1);
                    string sec = StringSupport.Substring(time, secondCol + 1, space);
                    int seconds = JInteger.ParseInt(sec);
                    string ampm = time.Substring(space + 1);
                    // Anything other than PM, in any letter case, is taken as AM.
                    bool isPm =   StringSupport.EqualsIgnoreCase("PM", ampm.Trim());
                    JDate dateTime = this.outer.GetDate(offset, hours, minutes, seconds, isPm);
                    // Pushed for a later since, near or between to pop; the dateTime() call itself
                    // folds to true().
                    PushDate(dateTime);
                    return "true()";
                }
                else if (FUNC_FAULT_CODE.Equals(funcToken)) {
                    CheckArgs(funcToken, processedArgs, 1, 2);
                    string fc = Unquote((string) processedArgs.Get(0));
                    
                    // Names are compared case-sensitively, unlike response types.
                    if (FAULT_CODE_CLIENT.Equals(fc) ||
                        FAULT_CODE_SERVER.Equals(fc) ||
                        FAULT_CODE_MUST_UNDERSTAND.Equals(fc) ||
                        FAULT_CODE_VERSION_MISMATCH.Equals(fc))
                    {
                        
                        string nameSpace = null;
                        // The prefix is soap: when ObjectUtil.IsDotNet returns true and soapenv:
                        // otherwise, so Client becomes soap:Client on the first path.
                        if (ObjectUtil.IsDotNet()) {
                            nameSpace = "soap:";      
                        } else {
                            nameSpace = "soapenv:";
                        }       
                        
                        // This result becomes the right-hand side of fault() = faultCode(...),
                        // which BinaryOpValue adds to the fault set.
                        return ""+nameSpace + fc+ "";
                    }
                    else if (FAULT_CODE_CUSTOM.Equals(fc) && processedArgs.Size() == 2) {
                        // Custom returns its second argument as translated, which is a quoted
                        // literal if it was a string. The fault() comparison then unquotes it.
                        return (string) processedArgs.Get(1);
                    }
                    else {
                        // Unknown codes, or Custom without a second argument, yield a false(...)
                        // marker carrying the code.
                        return "false('ILLEGAL FAULT CODE: " + fc + "')";                   
                    }
                }    
                else if (FUNC_TRUE.Equals(funcToken) || 
                         FUNC_FALSE.Equals(funcToken)) {
                    return funcToken + "()";
                }
                else {
                    // Rebuilds other calls as name(arg1,arg2); a zero-argument call becomes, for
                    // example, user(), the text BinaryOpValue compares against.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(t.GetAsString());
                    IJIterator it = processedArgs.Iterator();
                    while (it.HasNext()) {
                        sb.Append(it.Next());
                        if (it.HasNext()) {
                            sb.Append(",");
                        }
                    }
                    sb.Append(")");
                    return sb.ToString();
                }
            }

            /// <summary>returns the unary operator value, stripping positive operators</summary>
            public virtual string UnaryOpValue(OperatorToken t, string arg) {
                int type = t.GetOperator().Type;
                // Only unary plus is dropped; every other unary operator is rendered as a negation
                // -(arg).
                if (type == Operator.POS) {
                    // Postive operators are irrelevant, strip them
                    return arg;
                }
                return "-(" + arg + ")";
            }
        #endregion

        #region implementing BrileRix.Util.Expression::TranslationCallBack
            public virtual string BinaryOpValue(OperatorToken t, string arg1,
                                                string arg2) {
                // Taken before any mirroring. After a swap the matching case always returns, so
                // the fallback text never uses it.
                string operatorStr = GetOperatorAsString(t);
                int op = t.GetOperator().Type;
                // A bound written number first is read as its mirror: 500 > responseTime() as
                // responseTime() < 500.
                if (arg2.Equals(FUNC_RESPONSE_TIME + "()") || arg2.Equals(FUNC_REQUEST_SIZE + "()") ||
                    arg2.Equals(FUNC_RESPONSE_SIZE + "()")) {
                    // Partners sit at even and odd indexes, so i ^ 1 swaps them: LT (0) with GT
                    // (1), LE (2) with GE (3), and EQ maps to EQ (4 to 5). Only these three
                    // functions are swapped, so user(), fault(), client() and responseType() must
                    // be written on the left.
                    int[] mirrors = { Operator.LT, Operator.GT, Operator.LE, Operator.GE, Operator.EQ, Operator.EQ };
                    int i = Array.IndexOf(mirrors, op);
                    if (i >= 0) {
                        op = mirrors[i ^ 1];
                        string number = arg1;
                        arg1 = arg2;
                        arg2 = number;
                    }
                }
                switch (op) {
                    case Operator.AND:
                        // Recognized comparisons have already become true(), so they drop out: x
                        // and true() gives x, and anything with false() gives false(). When
                        // neither side is a constant, the break leads to the (a and b) fallback.
                        if ("true()".Equals(arg1)) {
                            return arg2;
                        }
                        else if ("true()".Equals(arg2)) {
                            return arg1;
                        }
                        else if ("false()".Equals(arg1) || "false()".Equals(arg2)) {
                            return "false()";
                        }
                        break;
                    case Operator.OR:
                        // Works as the mirror of AND: false() drops out and true() absorbs.
                        // Recognized filters were recorded before OR sees them, and GetCriterion
                        // joins different kinds with AND, so OR affects only the remaining text.
                        if ("false()".Equals(arg1)) {
                            return arg2;
                        }
                        else if ("false()".Equals(arg2)) {
                            return arg1;
                        }
                        else if ("true()".Equals(arg1) || "true()".Equals(arg2)) {
                            return "true()";
                        }
                        break;
                    case Operator.LE:
                    case Operator.LT:
                        // Example: responseTime() < 500 gives an exclusive maximum of 500 ms. A
                        // repeated bound overwrites the earlier one.
                        if (arg1.Equals("" + FUNC_RESPONSE_TIME + "()")) { 
                            // LE makes the bound inclusive and LT makes it exclusive.
                            this.outer._maxRespTimeMs = new NumericRelation(ParseInt(arg2), (op == Operator.LE));
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_REQUEST_SIZE + "()")) {
                            this.outer._maxReqSize = new NumericRelation(ParseInt(arg2), (op == Operator.LE));
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_RESPONSE_SIZE + "()")) {
                            this.outer._maxRespSize = new NumericRelation(ParseInt(arg2), (op == Operator.LE));
                            return "true()";
                        }
                        break;
                    case Operator.GE:
                    case Operator.GT:
                        if (arg1.Equals("" + FUNC_RESPONSE_TIME + "()")) { 
                            // Example: responseTime() >= 200 stores an inclusive minimum of 200,
                            // which later becomes a GE criterion on ELAPSED_TIME.
                            this.outer._minRespTimeMs = new NumericRelation(ParseInt(arg2), (op == Operator.GE));
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_REQUEST_SIZE + "()")) {
                            this.outer._minReqSize = new NumericRelation(ParseInt(arg2), (op == Operator.GE));
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_RESPONSE_SIZE + "()")) {
                            this.outer._minRespSize = new NumericRelation(ParseInt(arg2), (op == Operator.GE));
                            return "true()";
                        }
                        break;
                    case Operator.EQ:
                        if (arg1.Equals("" + FUNC_RESPONSE_TIME + "()")) { 
                            // One inclusive relation serves as both bounds, so responseTime() =
                            // 500 filters to >= 500 and <= 500.
                            NumericRelation nr = new NumericRelation(ParseInt(arg2), true);
                            this.outer._minRespTimeMs = nr;
                            this.outer._maxRespTimeMs = nr;
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_REQUEST_SIZE + "()")) {
                            NumericRelation nr = new NumericRelation(ParseInt(arg2), true);
                            this.outer._minReqSize = nr;
                            this.outer._maxReqSize = nr;
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_RESPONSE_SIZE + "()")) {
                            NumericRelation nr = new NumericRelation(ParseInt(arg2), true);
                            this.outer._minRespSize = nr;
                            this.outer._maxRespSize = nr;
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_RESPONSE_TYPE + "()")) {
                            // Valid, Fault and Any are matched without case and stored as spelled here.
                            string val = Unquote(arg2);
                            foreach (string type in new string[] { RESPONSE_VALID, RESPONSE_FAULT, RESPONSE_ANY }) {
                                if (StringSupport.EqualsIgnoreCase(val, type)) {
                                    this.outer._responseType = type;
                                    return "true()";
                                }
                            }
                            return "false('ILLEGAL RESPONSE TYPE: " + val + "')";
                        } 
                        else if (arg1.Equals("" + FUNC_FAULT + "()")) {
                            // Values are unquoted before being stored, so 'bob' and bob give the
                            // same entry.
                            this.outer._faults.Add(Unquote(arg2));
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_USER + "()")) {
                            this.outer._users.Add(Unquote(arg2));
                            return "true()";
                        }
                        else if (arg1.Equals("" + FUNC_CLIENT + "()")) {
                            this.outer._clients.Add(Unquote(arg2));
                            return "true()";
                        }
                        break;
                    case Operator.MUL:
                        // Folds constant products such as 2 * 1000 so a computed bound can reach
                        // ParseInt. A result containing a decimal point is converted through
                        // JDouble there.
                        return JDouble.ToString(JDouble.ParseDouble(arg1) * JDouble.ParseDouble(arg2));
                    }
                // Anything not consumed is rendered back with the textual operator in parentheses
                // and becomes part of the remaining text.
                return "(" + arg1 + " " + operatorStr + " " + arg2 + ")";
            }
        
            public virtual string TrinaryOpValue(OperatorToken t, string arg1,
                                                 string arg2, string arg3) {
                // Conditionals are never interpreted, only rendered as text.
                return "(" + arg1 +" ? " + arg2 + " : " + arg3 + ")";
            }
        #endregion

            private int ParseInt(string arg) {
                // Null or blank input gives 0. Text with a dot goes through JDouble and IntValue,
                // so 1500.0 gives 1500; anything else goes through JInteger.ParseInt.
                if (arg == null) {
                    return 0;
                }
                arg = arg.Trim();
                if (arg.Length == 0) {
                    return 0;
                }
                if (arg.IndexOf('.') < 0) {
                    return JInteger.ParseInt(arg);
                }
                else {
                    return new JDouble(arg).IntValue();
                }
            }
            
            private string GetOperatorAsString(OperatorToken t) {
                // Called for every binary operator before BinaryOpValue's switch, so an operator
                // missing here throws ExSyntax even when a case would have handled it.
                switch (t.GetOperator().Type) {
                    case Operator.POS:  return "";
                    case Operator.NEG:  return "-";
                    case Operator.MUL:       return "*";
                    case Operator.DIV:       return "div";
                    case Operator.MOD:       return "mod";
                    case Operator.ADD:      return "+";
                    case Operator.SUB:       return "-";
                    case Operator.LE:        return "<=";
                    case Operator.GE:        return ">=";
                    case Operator.LT:        return "<";
                    case Operator.GT:        return ">";
                    case Operator.EQ:        return "=";
                    case Operator.NE:       return "!=";
                    case Operator.AND:       return "and";
                    case Operator.OR:        return "or";
                    case Operator.NOT: return "not"; // put this here in case we support it
                    default: throw new ExSyntax("Operator '" + t.GetOperator().Text + "' is not supported");
                }
            }
        }
    }
}
