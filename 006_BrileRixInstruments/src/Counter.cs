/*
 * Keeps an integer count for an instrument, together with the highest and lowest values it has
 * reached and optional upper and lower alarm limits. Counter handles construction, locking, change
 * records and listener notification, while the internal CounterValues object stores count, maximum
 * and minimum and can be shared with an existing counter passed to a constructor. Every increment
 * or decrement, including the XPath-facing and indexed overloads, ends in IncrementBy(int), which
 * updates the values under a lock and notifies listeners after releasing it. Text for the count,
 * extremes and limits is served through GetCallback, and while frozen the count, maximum and
 * minimum reads all return one frozen count.
 */
namespace BrileRix.Instruments {
    using BrileRix.Framework.Lang;
    using BrileRix.Xmlaccess.Intrinsics;
    using BrileRix.Util.Text;
    using BrileRix.Logging;

    /// <summary>
    /// This provides a expression of a counter semantic type. It supports
    /// a count (initialized at zero), maximum, and minimum limit alarms.
    /// The alarm states array output (by toString) array consists of counts.
    ///
    /// This defines the instrument with its default attribute values:
    /// &lt;counter name="sample" state="Normal" description="test"
    ///            maxLimit="5000" minLimit="0"&gt;
    /// &lt;count&lt;4567&lt;/count&gt;
    /// &lt;maximum&lt;4567&lt;/maximum&gt
    /// &lt;minimum&lt;0&lt;/minimum&gt
    /// &lt;/counter&gt;
    ///
    /// One way to express the evaluation of the counter as compared
    /// to the alarm state range.
    ///
    /// <code>
    ///     Counter request = new Counter (name, description, states);
    ///     request.IncrementBy(87);
    ///     if (request.GetCurrentAlarmState() == "counter.Normal") {
    ///         // do something when normal
    ///     } else {
    ///         // do something when abnormal
    ///     }
    /// </code>
    /// </summary>

    public class Counter : Instrument, TextCallback {

        /// <summary>
        /// Construct a simple, unbounded counter.
        /// </summary>
        
        public Counter (string name, string description) : this (name, 
            description, STATE_NORMAL) {
        }

        /// <summary>
        /// Construct a simple, unbounded counter.
        /// </summary>
        
        public Counter (string name, string description, 
        string [] indexNames): this (name, description, STATE_NORMAL,
            null, indexNames) {
        }
        
        /// <summary>
        /// Construct a simple, unbounded counter.
        /// </summary>
        
        public Counter (string name, string description, 
        InstrumentIndices indices): this (name, description, 
            STATE_NORMAL, null, indices) {
        }

        /// <summary>
        /// Construct a simple, unbounded counter.
        /// </summary>
        
        public Counter (string name, string description, 
        InstrumentIndices [] indexValueSet): this (name, 
            description, STATE_NORMAL, null, indexValueSet) {
        }

        /// <summary>
        /// Construct a simple, alarmed counter with the specifed state.
        /// </summary>
        
        public Counter (string name, string description, int state) :
        base (name, description, null) {
            // Fresh values start with count, maximum and minimum at zero, and the limits keep
            // their unbounded defaults until set.
            M_values = new CounterValues ();
            SetInitialState (state);
        }

        /// <summary>
        /// Construct a simple, alarmed counter with the specifed state.
        /// </summary>
        
        public Counter (string name, string description, 
        int state, string [] indexNames): this (name, description, 
            state, null, indexNames) {
        }

        /// <summary>
        /// Construct a simple, alarmed counter with the specifed state.
        /// </summary>
        
        public Counter (string name, string description, 
        int state, InstrumentIndices indices): this (name, 
            description, state, null, indices) {
        }
        
        /// <summary>
        /// Construct a simple, alarmed counter with the specifed state.
        /// </summary>
        
        public Counter (string name, string description, 
        int state, InstrumentIndices [] indexValueSet):
            this (name, description, state, null, indexValueSet) {
        }

        /// <summary>
        /// Passing an existing counter makes both instruments use the same CounterValues object, so
        /// changes made through either are seen by both; the alarm limits and frozen count stay per
        /// instance. With null, a fresh zeroed set of values is made.
        /// </summary>
        public Counter (string name, string description, int state, 
        Counter existing): base (name, description, existing) {
            M_values = existing == null ? new CounterValues ():
            existing.M_values;
            SetInitialState (state);
        }

        public Counter (string name, string description, int state,
        Counter existing, string [] indexNames): this (name, description,
            state, existing, new InstrumentIndices (indexNames)) {
        }

        /// <summary>
        /// Same sharing rule as above, with one set of index values handed to the base constructor.
        /// </summary>
        public Counter (string name, string description, 
        int state, Counter existing, InstrumentIndices indices):
        base (name, description, existing, indices) {
            M_values = existing == null ? new CounterValues ():
            existing.M_values;
            SetInitialState (state);
        }

        /// <summary>
        /// Uses SetAllInitialState because a whole array of index value sets is given, unlike the
        /// single-index constructor above, which calls SetInitialState.
        /// </summary>
        public Counter (string name, string description, int state,
        Counter existing, InstrumentIndices [] indexValueSet):
        base (name, description, existing, indexValueSet) {
            M_values = existing == null ? new CounterValues ():
            existing.M_values;
            SetAllInitialState (state);
        }

        //( interface Instrument
        
        protected internal override InstrumentType CreateInstrumentType () {
            // Returns the type already known for Counter when GetInstrumentType finds one;
            // otherwise it builds one with the base type as parent and attaches the value, method
            // and alarm-state tables below.
            InstrumentType type = GetInstrumentType (typeof (Counter));
            if (type == null) {
                InstrumentType parent = base.CreateInstrumentType ();
                type = new InstrumentType (typeof (Counter), "counter",
                    ValueDefs, "count", MethodDefs, null, AlarmStates,
                    parent, false);
            }

            return type;
        }

        public override InstrumentValues GetValues () {
            return M_values;
        }

        protected internal override void SetValues (InstrumentValues values) {
            // A null argument also fails the is test, so both null and a values object of another
            // instrument kind raise the SystemException with the not-cnt-value text.
            if (!(values is CounterValues)) {
                throw new System.SystemException (Errors.GetText (
                    "not-cnt-value"));
            } else {
                M_values = (CounterValues) values;
            }
        }

        protected internal override bool DoReset (Instrument.ChangeRecord ctx) {
            // Reset sets count, maximum and minimum all to the initial value. A change record is
            // raised only when a context is given, the old state was normal and the count really
            // moved: a count of 7 with initial value 0 notifies, a count already at 0 does not.
            int oldvalue = GetCount ();
            M_values.Reset (M_initialValue);
            if (ctx != null 
                && ctx.GetOldState () == STATE_NORMAL 
                && GetCount () != oldvalue) {
                ChangeRecord rec = new ChangeRecord (this, ctx, CHANGE_VALUE);
                rec.InstrumentChanged ();
            }

            // Always reports success, since a counter always has an initial value, zero by
            // default.
            return true;
        }

        protected internal override bool DoSetInitialValue (string value) {
            try {
                // An empty string means start from zero; otherwise the text is parsed, so "250"
                // makes later resets set count, maximum and minimum to 250. A FormatException
                // leaves the previous initial value in place and returns false.
                M_initialValue = value.Length == 0 ? 
                    0 : JInteger.ParseInt (value);
                return true;
            } catch (System.FormatException) {
                return false;
            }
        }

        protected internal virtual void SetValuesInvalid() {
            // Sets only the count to -1; the recorded maximum and minimum keep their values and no
            // change record is made.
            M_values.SetInvalid();
        }

        protected internal override string DoCheckAllAlarms() {
            int count = GetCount();
            // The upper limit is tested first, so AlarmStates[0] wins. With limits 0 and 5000, a
            // count of 5001 yields aboveMaximum, -1 yields belowMinimum, and 0 or 5000 yields the
            // empty string. With the default limits no int count can trip either test.
            if (count > MaxLimit) return AlarmStates[0];
            if (count < MinLimit) return AlarmStates[1];
        
            return "";
        }

        //) interface Instrument

        private const string CLASS_LOCAL = "Counter";
        private static readonly string CLASS_NAME = "com.brilerix.util.instruments" + "."
            + CLASS_LOCAL;
        private static TextManager Errors = Package.Errors;

        /// <summary>
        /// Contains the value of the counter on start.
        /// </summary>
        private int M_initialValue = 0;
        
        /// <summary>
        /// Contains the maximum acceptable value.
        /// </summary>
        private volatile int MaxLimit = int.MaxValue;

        /// <summary>
        /// Contains the minimum acceptable value.
        /// </summary>
        private volatile int MinLimit = int.MinValue;

        /// <summary>
        /// Describes the five values exposed for the instrument; their names are the same ones
        /// GetCallback answers for.
        /// </summary>
        private static readonly InstrumentValue [] ValueDefs = {
                                                                   new InstrumentValue ("count", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof (Counter)),
                                                                   new InstrumentValue ("maximum", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof (Counter)),
                                                                   new InstrumentValue ("minimum", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof (Counter)),
                                                                   new InstrumentValue ("maxLimit", InstrumentValue.JAVA_TYPE_DOUBLE, false, typeof (Counter)),
                                                                   new InstrumentValue ("minLimit", InstrumentValue.JAVA_TYPE_DOUBLE, false, typeof (Counter))
                                                               };
        /// <summary>
        /// One numeric argument, shared by the incrementBy and decrementBy method entries.
        /// </summary>
        private static readonly int [] ChangeByArgs = {InstrumentMethod.ARG_TYPE_NUMBER};
        
        /// <summary>
        /// Each entry names a counter operation with its argument count, either zero or the single
        /// numeric argument above.
        /// </summary>
        private static readonly InstrumentMethod [] MethodDefs = {
        /* int */   new InstrumentMethod ("increment", 0, null, typeof (Counter)),
        /* int int */   new InstrumentMethod ("incrementBy", 
                        ChangeByArgs.Length, ChangeByArgs, typeof (Counter)),
        /* int */   new InstrumentMethod ("decrement", 0, null, typeof (Counter)),
        /* int int */   new InstrumentMethod ("decrementBy", 
                        ChangeByArgs.Length, ChangeByArgs, typeof (Counter))
                                                          };
        /// <summary>
        /// Order matters: DoCheckAllAlarms returns index 0 for a count above MaxLimit and index 1
        /// for a count below MinLimit.
        /// </summary>
        private static readonly string [] AlarmStates =
                                                          {
                                                              "aboveMaximum",
                                                              "belowMinimum"
                                                          };
        
        /// <summary>
        /// May be the same object as another counter's when built from an existing one; SetValues
        /// can replace it.
        /// </summary>
        private CounterValues M_values;

        /// <summary>
        /// Value reported by GetCount, GetMaximum and GetMinimum while the instrument is frozen; it
        /// is written only by SetFrozenValue.
        /// </summary>
        private int M_frozenCount;

        public virtual void Increment () {
            IncrementBy (1);
        }

        public virtual void Increment (InstrumentIndices indexValues) {
            IncrementBy (indexValues, 1);
        }

        public virtual void ForceSetCount (string newCount) {
            // Sets count, maximum and minimum all to the parsed value directly, without the
            // instrument lock, state handling or listener notification that IncrementBy performs.
            M_values.Reset (JInteger.ParseInt (newCount));
        }

        public virtual void ForceSetCountMaxMin (string newMax, string newMin) {
            // Overrides only the recorded extremes and leaves the count untouched, so the maximum
            // can sit below the count until the next increment raises it again.
            M_values.ForceSetMaxMin (JInteger.ParseInt(newMax), 
                JInteger.ParseInt(newMin));
        }

        /// <summary>
        /// Increments the counter by  the increment negative values of this
        /// instrument.
        /// </summary>
        
        public virtual void IncrementBy (int increment) {
            ChangeRecord rec;
            lock(this) {
                // The record is built before the change with the old count, and ValueWasSet
                // receives the new count, so count 10 with IncrementBy(5) pairs 10 with 15.
                rec = CreateChangeRecord (CHANGE_VALUE, new JDouble (GetCount ()));
                // Captured before the update so ValueWasSet has the state as it was before this
                // change.
                int oldState = GetStateCode ();

                // value was set could cause state change and/or notification
                ValueWasSet (M_values.IncrementBy (increment), oldState, rec, new JDouble (GetCount ()));
            }
            // Listeners run after the lock is released, so their callbacks do not execute while
            // this counter is locked; a null record sends nothing.
            if (rec != null) {
                rec.NotifyListeners ();
            }
        }
	
        /// <summary>
        /// Increments the indexed counter by  the increment negative values of this
        /// instrument.
        /// </summary>
        
        public virtual void IncrementBy (InstrumentIndices indexValues,
                                         int increment) {
            // FindInstrument selects the instrument for these index values, and the update then
            // runs through that instrument's own lock and notification path.
            Counter inst = (Counter) FindInstrument (indexValues);
            inst.IncrementBy (increment);
        }

        public virtual void Decrement () {
            // Decrement is increment by -1, so it takes the same locked, notifying path.
            IncrementBy (-1);
        }

        public virtual void Decrement (InstrumentIndices indexValues) {
            IncrementBy (indexValues, -1);
        }

        public virtual void DecrementBy (int decrement) {
            // DecrementBy(4) becomes IncrementBy(-4), so a negative argument increases the count.
            IncrementBy (-decrement);
        }

        public virtual void DecrementBy (InstrumentIndices indexValues,
                                         int decrement) {
            IncrementBy (indexValues, -decrement);
        }

        /// <summary>
        /// Retrieves the counter's count.
        /// </summary>

        public virtual int GetCount () {
            // When frozen, the frozen value replaces the live count; otherwise the values object
            // is read without taking a lock, relying on its volatile field.
            return GetStateCode () == STATE_FROZEN?
                M_frozenCount: M_values.GetCount ();
        }

        /// <summary>
        /// Retrieves the count from the indexed instrument.
        /// </summary>

        public virtual int GetCount (InstrumentIndices indexValues) {
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.GetCount ();
        }

        /// <summary>
        /// Same effect as Increment(), through the same path.
        /// </summary>
        public virtual void Increment0 () {
            Increment ();
        }

        public virtual void Increment0 (InstrumentIndices indices) {
            Increment (indices);
        }

        public virtual void IncrementBy (XPathObject value) {
            // The XPath number is cast to int, which truncates toward zero: 2.9 adds 2 and -2.9
            // adds -2.
            IncrementBy ((int) value.AsNumber ());
        }

        public virtual void IncrementBy (InstrumentIndices indices, XPathObject
                                         value) {
            IncrementBy (indices, (int) value.AsNumber ());
        }

        /// <summary>
        /// Same effect as Decrement(), through the same path.
        /// </summary>
        public virtual void Decrement0 () {
            Decrement ();
        }

        public virtual void Decrement0 (InstrumentIndices indices) {
            Decrement (indices);
        }

        public virtual void DecrementBy (XPathObject value) {
            // Truncates like IncrementBy(XPathObject), so 3.7 subtracts 3.
            DecrementBy ((int)value.AsNumber ());
        }

        public virtual void DecrementBy (InstrumentIndices indices, XPathObject
                                         value) {
            DecrementBy (indices, (int) value.AsNumber ());
        }

        /// <summary>
        /// This sets the maximum acceptable value for this counter.
        /// </summary>
        /// <param name="limit">The new largest acceptable value.</param>
        public virtual void SetMaxLimit (int limit) {
            // Written without a lock; the field is volatile, so DoCheckAllAlarms sees the latest
            // limit. No alarm check runs at this point; the new limit takes effect at the next
            // alarm check.
            MaxLimit = limit;
        }

        /// <summary>
        /// This sets the maximum acceptable value for this indexed counter.
        /// </summary>

        public virtual void SetMaxLimit (InstrumentIndices indexValues,
                                         int limit) {
            Counter inst = (Counter) FindInstrument (indexValues);
            inst.SetMaxLimit (limit);
        }

        public virtual string Get_maxLimit () {
            // String form of the upper limit; Set_maxLimit is its inverse and passes any exception
            // from JInteger.ParseInt on to the caller.
            return JInteger.ToString (MaxLimit);
        }

        /// <summary>
        /// The indexed form reads the selected instrument's own limit, since limits are kept per
        /// instance rather than in the shared values.
        /// </summary>
        public virtual string GetmaxLimit (InstrumentIndices indexValues) {
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.Get_maxLimit ();
        }

        public virtual void Set_maxLimit (string limit) {
            SetMaxLimit (JInteger.ParseInt (limit));
        }


        public virtual void SetmaxLimit (InstrumentIndices indexValues,
                                         string limit) {
            SetMaxLimit (indexValues, JInteger.ParseInt (limit));
        }

        /// <summary>
        /// Retrieve the upper limit of this counter.
        /// </summary>
        
        public virtual int GetMaxLimit () {
            return MaxLimit;
        }

        /// <summary>
        /// Retrieves the upper limit from the indexed instrument.
        /// </summary>

        public virtual int GetMaxLimit (InstrumentIndices indexValues) {
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.GetMaxLimit ();
        }

        /// <summary>
        /// This sets the minimum acceptable value for this counter.
        /// </summary>
        /// <param name="limit">The new smallest acceptable value.</param>
        public virtual void SetMinLimit (int limit) {
            // Also lock-free and volatile, like SetMaxLimit, and applied at the next alarm check.
            MinLimit = limit;
        }

        /// <summary>
        /// This sets the minimum acceptable value for this indexed counter.
        /// </summary>

        public virtual void SetMinLimit (InstrumentIndices indexValues,
                                         int limit) {
            Counter inst = (Counter) FindInstrument (indexValues);
            inst.SetMinLimit (limit);
        }

        public virtual string Get_minLimit () {
            // String form of the lower limit; Set_minLimit parses it back, with no exception
            // handling.
            return JInteger.ToString (MinLimit);
        }

        public virtual string GetminLimit (InstrumentIndices indexValues) {
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.Get_minLimit ();
        }

        public virtual void Set_minLimit (string limit) {
            SetMinLimit (JInteger.ParseInt (limit));
        }

        public virtual void SetminLimit (InstrumentIndices indexValues,
                                         string limit) {
            SetMinLimit (indexValues, JInteger.ParseInt (limit));
        }

        /// <summary>
        /// Retrieve the lower limit of this counter.
        /// </summary>
        
        public virtual int GetMinLimit () {
            return MinLimit;
        }
        
        /// <summary>
        /// Retrieves the lower limit from the indexed instrument.
        /// </summary>

        public virtual int GetMinLimit (InstrumentIndices indexValues) {
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.GetMinLimit ();
        }

        /// <summary>
        /// Answers the value names from ValueDefs. Count is served by this object's ReturnText;
        /// each of the other four is served by a small getter created on first request and reused
        /// afterwards. Any other name goes to the base class.
        /// </summary>
        public override TextCallback GetCallback (string name) {
            // override depth since we have more that one data type
            if (name.Equals ("count")) {
                return this;
            } else if (name.Equals ("maximum")) {
                lock (this) {
                    // Checking and creating inside the lock means two concurrent first calls
                    // cannot create two getters; the field is read after the lock is released.
                    if (MaxGetterFld == null) {
                        MaxGetterFld = new MaxGetter (this);
                    }
                }
                return MaxGetterFld;
            } else if (name.Equals ("minimum")) {
                lock (this) {
                    if (MinGetterFld == null) {
                        MinGetterFld = new MinGetter (this);
                    }
                }
                return MinGetterFld;
            } else if (name.Equals ("maxLimit")) {
                lock (this) {
                    if (MaxLimitGetterFld == null) {
                        MaxLimitGetterFld = new MaxLimitGetter (this);
                    }
                }
                return MaxLimitGetterFld;
            } else if (name.Equals ("minLimit")) {
                lock (this) {
                    if (MinLimitGetterFld == null) {
                        MinLimitGetterFld = new MinLimitGetter (this);
                    }
                }
                return MinLimitGetterFld;
            } else {
                return base.GetCallback (name);
            }
        }

        private MaxGetter MaxGetterFld;
        private MinGetter MinGetterFld;
        private MaxLimitGetter MaxLimitGetterFld;
        private MinLimitGetter MinLimitGetterFld;

        /// <summary>
        /// Each getter holds the owning counter and formats the live value at every ReturnText
        /// call, so one cached getter stays current.
        /// </summary>
        internal class MinLimitGetter: TextCallback {
            public virtual string ReturnText () {
                return (XPathFormatter.FormatAsText (_AP_this.GetMinLimit ()));
            }
            internal MinLimitGetter(Counter _AP_this) {
                this._AP_this = _AP_this;
            }
            private Counter _AP_this;
        }

        internal class MaxLimitGetter: TextCallback {
            public virtual string ReturnText () {
                return (XPathFormatter.FormatAsText (_AP_this.GetMaxLimit ()));
            }
            internal MaxLimitGetter(Counter _AP_this) {
                this._AP_this = _AP_this;
            }
            private Counter _AP_this;
        }

        internal class MinGetter: TextCallback {
            public virtual string ReturnText () {
                return (XPathFormatter.FormatAsText (_AP_this.GetMinimum ()));
            }
            internal MinGetter(Counter _AP_this) {
                this._AP_this = _AP_this;
            }
            private Counter _AP_this;
        }

        internal class MaxGetter: TextCallback {
            public virtual string ReturnText () {
                return (XPathFormatter.FormatAsText (_AP_this.GetMaximum ()));
            }
            internal MaxGetter(Counter _AP_this) {
                this._AP_this = _AP_this;
            }
            private Counter _AP_this;
        }

        /// <summary>
        /// Retrieves the text value of the counter, assuming no state variable
        /// is in effect.
        /// </summary>
        /// <returns>A string with the value of the counter.</returns>
        public virtual string ReturnText () {
            // A non-null state value from StateAsValue takes precedence over the number; otherwise
            // the count is formatted, and while frozen that is the frozen count.
            string state = StateAsValue (false);
            return state != null? state: XPathFormatter.FormatAsText (GetCount ());
        }

        protected internal override bool SetFrozenValue (string value) {
            int newValue;
            // On a parse failure the frozen count keeps its old value, the failure is logged at
            // FINE only when that level is enabled, and false is returned.
            try {
                newValue = JInteger.ParseInt (value);
            } catch (System.FormatException) {
                if (M_instrumentLogger.IsLoggable (Level.FINE)) {
                    M_instrumentLogger.Log (Level.FINE, "error freezing instrument {0} at {1}", 
                        new object [] {GetName (), value});
                }
                return false;
            }
            M_frozenCount = newValue;
            return true;
        }

        protected internal override bool SetFrozenValue 
        (InstrumentIndices indexValues, string value) {
            // Sets the frozen count of the indexed instrument, not of this one.
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.SetFrozenValue (value);
        }

        /// <summary>
        /// Return the maximum value attained by the counter.
        /// </summary>

        public virtual int GetMaximum () {
            // While frozen the maximum also reports the frozen count, so count, maximum and
            // minimum all read the same number.
            return GetStateCode() == STATE_FROZEN? M_frozenCount: 
                ((CounterValues) GetValues ()).GetMaximum ();
        }
        
        /// <summary>
        /// Return the maximum value attained by the indexed counter.
        /// </summary>

        public virtual int GetMaximum (InstrumentIndices indexValues) {
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.GetMaximum ();
        }
        
        /// <summary>
        /// Return the minimum value attained by the counter.
        /// </summary>

        public virtual int GetMinimum () {
            // The minimum follows the same frozen rule as GetMaximum.
            return GetStateCode() == STATE_FROZEN? M_frozenCount: 
                ((CounterValues) GetValues ()).GetMinimum ();
        }

        /// <summary>
        /// Return the minimum value attained by the indexed counter.
        /// </summary>

        public virtual int GetMinimum (InstrumentIndices indexValues) {
            Counter inst = (Counter) FindInstrument (indexValues);
            return inst.GetMinimum ();
        }
    }

    /// <summary>
    /// Holds count, maximum and minimum as volatile ints. Max and Min follow the count up and down
    /// through IncrementBy, while Reset and ForceSetMaxMin write them directly.
    /// </summary>
    class CounterValues : InstrumentValues {

        internal CounterValues ()
        {
            // Zeroing all three means the first positive increment raises only Max and the first
            // negative one lowers only Min.
            Count = Max = Min = 0;
        }
        
        public virtual void SetInvalid() {
            Count = -1;
        }
        
        public virtual void Reset ()
        {
            Count = Max = Min = 0;
        }
        
        public virtual void Reset (int newCount)
        {
            // Collapses the range to one point: Reset(7) gives a count, maximum and minimum of 7.
            Count = Max = Min = newCount;
        }

        public virtual void ForceSetMaxMin (int newMax, int newMin)
        {
            Max = newMax;
            Min = newMin;
        }

        public virtual bool IncrementBy (int increment)
        {
            // Locks this values object rather than the counter, so counters that share one values
            // object still serialize their updates here. With count 3, max 3 and min 0,
            // IncrementBy(-5) gives count -2, min -2 and max 3.
            lock (this) {
            Count += increment;

            // adjust extremes if necessary
            if (Count > Max)
                Max = Count;
            if (Count < Min)
                Min = Count;
            }

            // Reports a change for any nonzero increment, even if the count returns to an earlier
            // value; only an increment of 0 reports no change.
            return (increment != 0);
        }

        public virtual int GetCount ()
        {
            return Count;
        }

        public virtual int GetMaximum ()
        {
            return Max;
        }

        public virtual int GetMinimum ()
        {
            return Min;
        }

        public virtual bool IsReset () {
            // Always false for counter values, whatever they hold.
            return false;
        }

        volatile int Count;
        volatile int Max;
        volatile int Min;
    }
}
