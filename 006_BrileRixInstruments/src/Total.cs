namespace BrileRix.Instruments {
    using System;
    using BrileRix.Xmlaccess.Intrinsics;
    using BrileRix.Util.Text;
    
    public  class Total : MultiNumericInstrument, BrileRix.Xmlaccess.Intrinsics.TextCallback {
        
        
        private const  string CLASS_LOCAL = "Total";
        
        private static readonly  string CLASS_NAME;
        
        private static  BrileRix.Util.Text.TextManager  Errors;
        
        
        /** The standard values supported by instruments.*/
        private static readonly  InstrumentValue[]  ValueDefs = new InstrumentValue[] {new InstrumentValue("total", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof(Total))};
        
        /** The arguments of add function.*/
        private static readonly  int[]  AddArgs = new int[] {InstrumentMethod.ARG_TYPE_NUMBER};
        
        /** The instrument methods, expressed as name, number of args, arg types, class*/
        private static readonly  InstrumentMethod[]  MethodDefs = new InstrumentMethod[] {new InstrumentMethod("add", 1, AddArgs, typeof(Total))};
        
        /** The values for the instrument.*/
        private  TotalValues  M_values;

        // The total of the instrument when it was frozen.
        private double M_frozenTotal;
        
        /** Constructor.
         *  @param name name of the instrument
         *  @param description user-readable description
         */
        public  Total(string name, string description) : 
                this(name, description, STATE_NORMAL) {
        }
        
        /** Constructor with specified indices.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indexNames array of names for the instrument's indices.
         */
        public  Total(string name, string description, string[] indexNames) : 
                this(name, description, new InstrumentIndices(indexNames)) {
        }
        
        /** Constructor with specified index values.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indices names and values for the indices.
         */
        public  Total(string name, string description, InstrumentIndices indices) : 
                this(name, description, new InstrumentIndices[] {indices}) {
        }
        
        /** Constructor with specified index values.
         *  <p> This instrument will contain one instance of the named instrument for each 
         *  specified value of the index.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indexValueSet array of sets of index values, each containing one
         *   value for each index.
         */
        public  Total(string name, string description, InstrumentIndices[] indexValueSet) : 
                this(name, description, STATE_NORMAL, indexValueSet) {
        }
        
        /** Constructor.
         *  @param name name of the instrument
         *  @param description user-readable description
         *  @param state the state the instrument is initially in.
         */
        public  Total(string name, string description, int state)  : 
                base(name, description, null) {
            M_values = new TotalValues();
            SetInitialState(state);
        }
        
        /** Constructor with specified indices.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indexNames array of names for the instrument's indices.
         *  @param state the state the instrument is initially in.
         */
        public  Total(string name, string description, int state, string[] indexNames) : 
                this(name, description, state, new InstrumentIndices(indexNames)) {
        }
        
        /** Constructor with specified index values.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indices names and values for the indices.
         */
        public  Total(string name, string description, int state, InstrumentIndices indices) : 
                this(name, description, state, new InstrumentIndices[] {indices}) {
        }
        
        /** Constructor with specified index values.
         *  <p> This instrument will contain one instance of the named instrument for each 
         *  specified value of the index.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indexValueSet array of sets of index values, each containing one
         *   value for each index.
         *  @param state the state the instrument is initially in.
         */
        public  Total(string name, string description, int state, InstrumentIndices[] indexValueSet) : 
                this(name, description, state, null, indexValueSet) {
        }
        
        /** Constructor.
         *  @param name name of the instrument
         *  @param description user-readable description
         *  @param state the state the instrument is initially in.
         *  @param existing an existing Total instrument.  If not null, that 
         *  instrument's settings will be copied to this instrument.
         */
        public  Total(string name, string description, int state, Total existing)  : 
                base(name, description, existing) {
            // When an existing Total is given, this instrument uses the same TotalValues object
            // rather than a copy, so adds, resets and invalidation on either instrument are seen
            // by both.
            M_values = existing == null
                       ?  new TotalValues()
                       :  existing.M_values;
            SetInitialState(state);
        }
        
        /** Constructor with specified indices.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indexNames array of names for the instrument's indices.
         *  @param state the state the instrument is initially in.
         *  @param existing an existing Total instrument.  If not null, that 
         *  instrument's settings will be copied to this instrument.
         */
        public  Total(string name, string description, int state, Total existing, string[] indexNames) : 
                this(name, description, state, existing, new InstrumentIndices(indexNames)) {
        }
        
        /** Constructor with specified index values.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indices names and values for the indices.
         *  @param state the state the instrument is initially in.
         *  @param existing an existing Total instrument.  If not null, that 
         *  instrument's settings will be copied to this instrument.
         */
        public  Total(string name, string description, int state, Total existing, InstrumentIndices indices) : 
                base(name, description, existing, indices) {
            // As above, the values object is shared with the existing instrument when one is
            // supplied.
            M_values = existing == null
                       ?  new TotalValues()
                       :  existing.M_values;
            SetInitialState(state);
        }
        
        /** Constructor with specified index values.
         *  <p> This instrument will contain one instance of the named instrument for each 
         *  specified value of the index.
         *  @param name name of the instrument.
         *  @param description user-readable description
         *  @param indexValueSet array of sets of index values, each containing one
         *   value for each index.
         *  @param state the state the instrument is initially in.
         *  @param existing an existing Total instrument, which must use the same 
         *  indices as provided.   If not null, that instrument's settings will
         *  be copied to this instrument.
         */
        public  Total(string name, string description, int state, Total existing, InstrumentIndices[] indexValueSet)
        : 
                base(name, description, existing, indexValueSet) {
            // The values object is shared with the existing instrument. SetAllInitialState is used
            // here instead of SetInitialState because this form builds one instance per index
            // value set.
            M_values = existing == null
                       ?  new TotalValues()
                       :  existing.M_values;
            
            SetAllInitialState(state);
        }
        
        /** Find or create the instrument type for this instrument.
         * @return the instrumentType object.
         */
        protected internal override InstrumentType CreateInstrumentType() {
            // Instrument types are looked up by class first, so every Total shares one registered
            // type and later calls reuse it.
            InstrumentType existing = Instrument.GetInstrumentType(typeof(Total));
            if (existing != null)
                return existing;
            
            InstrumentType basetype = base.CreateInstrumentType();
            existing = new InstrumentType(
                    typeof(Total),
                    "total",
                    ValueDefs,  
                    "total",
                    MethodDefs,
                    null, null, basetype, false);
            
            return existing;
        }
        
        /** Gets the instrument's values.
         *  @return the instrument's values. 
         */
        public override InstrumentValues GetValues() {
            return M_values;
        }
        
        /**
         * Causes the instrument to take on the specified values.
         * @param values the new values to use.
         */
        protected internal override void SetValues(InstrumentValues values) {
            // Only TotalValues are accepted, because GetTotal and AddAmount depend on the running
            // total that it holds.
            if (!(values is TotalValues))
                throw new SystemException(Errors.GetText("not-total-value"));

            M_values = (TotalValues) values;
        }
        
        /**
	     * Resets the values, setting the total to the initial value if there is one,
	     * otherwise to 0.  Reports a value change if the total has changed.
	     *  @param ctx Change record describing the cause of this operation.
	     */
        protected internal override bool DoReset(ChangeRecord ctx) {
            // With no initial value configured the reset total is 0.0; with one, for example 10,
            // the total starts again from 10.
            double initVal = (M_hasInitialValue ? M_initialValue : 0.0);
            // The old total is read through GetTotal, so when the state is 5 the comparison below
            // uses the frozen total, not the stored one.
            double oldTotal = GetTotal();
            M_values.Reset(initVal);
            
            // Listeners hear about a reset only when the old state was 6 and the total actually
            // moved; a reset from any other state, or one that leaves the total unchanged, is
            // silent.
            if (ctx != null && ctx.GetOldState() == STATE_NORMAL && GetTotal() != oldTotal) {
                ChangeRecord valueRec = new ChangeRecord(this, ctx, CHANGE_VALUE);
                valueRec.InstrumentChanged();
            }
            return true;
        }        

        protected internal virtual void SetValuesInvalid() {
            M_values.SetInvalid();
        }
        
        /** Called to determine whether alarm conditions are true.
	     *  Returns the state name of the out-of-bounds condition found.
	     */
         protected internal override string DoCheckAllAlarms() {
            // A NaN total, for example after SetValuesInvalid, raises no alarm. A NaN limit
            // disables that side of the check. The maximum is tested first, so it takes precedence
            // if both limits are crossed.
            double val = GetTotal();
            if (BrileRix.Framework.Lang.JDouble.IsNaN(val))
                return "";
            else if (! BrileRix.Framework.Lang.JDouble.IsNaN(MaxLimit) && val > MaxLimit)
                return "aboveMaximum";
            else if (! BrileRix.Framework.Lang.JDouble.IsNaN(MinLimit) && val < MinLimit)
                return "belowMinimum";
            else
                return "";
        }

        protected internal override bool SetFrozenValue(string value) {
            bool changed = base.SetFrozenValue(value);
            if (changed) {
                // The frozen total is taken from GetFrozenMaximum, and only when the base class
                // reports that the frozen value changed; otherwise the previous frozen total is
                // kept.
                M_frozenTotal = GetFrozenMaximum();
            }

            return changed;
        }

        protected internal override bool SetFrozenValue(InstrumentIndices indexValues, string value) {
            // The per-index overloads cast the found instrument to Total; FindInstrument must
            // therefore return a Total for these index values.
            Total inst = (Total) FindInstrument(indexValues);
            return inst.SetFrozenValue(value);
        }
        
        /** Adds an amount to the total. */
        public virtual void AddAmount(double newAmount) {
            ChangeRecord notify;
            int state;
            lock(this) {
                // The change record is built with the total before the add, and ValueWasSet
                // receives the total after it, so both sides of the change are captured under the
                // same lock.
                notify = CreateChangeRecord(CHANGE_VALUE, new BrileRix.Framework.Lang.JDouble(GetTotal()));
                state = GetStateCode();
                ValueWasSet(M_values.AddAmount(newAmount), state, notify, new BrileRix.Framework.Lang.JDouble(GetTotal()));
            }
            // Listeners are notified outside the lock so that a listener calling back into this
            // instrument cannot deadlock on it. The record can come back null, in which case
            // nobody is notified.
            if (notify != null) {
                notify.NotifyListeners();
            }
        }
        
        /** Forces a specified total.  Probably not appropriate for most applications. */
        public virtual void ForceSetTotal(string newTotal) {
            // This writes the stored total directly, bypassing locking at this level, change
            // records, listeners and the count. While the state is 5, GetTotal still shows the
            // frozen total.
            M_values.ForceSetTotal(ParseDouble(newTotal));
        }            
        
        /** Adds an amount to the total. */
        public virtual void AddAmount(InstrumentIndices indexValue, double newAmount) {
            Total inst = (Total) FindInstrument(indexValue);
            inst.AddAmount(newAmount);
        }

        /** Returns the total */
        public virtual double GetTotal() {
            // While the state code is 5 the total is the value captured when freezing, so
            // AddAmount keeps changing the stored values but readers see the frozen figure.
            if (GetStateCode() == STATE_FROZEN) {
                return M_frozenTotal;
            }

            return M_values.GetTotal();
        }
        
        /** Returns the total */
        public virtual double GetTotal(InstrumentIndices indexValue) {
            Total inst = (Total) FindInstrument(indexValue);
            return inst.GetTotal();
        }
        
        /** add(). */
        public virtual void Add(XPathObject amount) {
            // The XPath argument is converted with AsNumber; a value that converts to NaN is
            // counted but does not change the total.
            AddAmount(amount.AsNumber());
        }
        
        /** add(). */
        public virtual void Add(InstrumentIndices indices, XPathObject amount) {
            AddAmount(indices, amount.AsNumber());
        }

        /** Returns a text callback that will return a no-arg text, or a null text callback. */
        public override TextCallback GetCallback(string name) {
            // Only the name "total" is served by this instrument's ReturnText; every other name
            // goes to the base class.
            if (name.Equals("total")) {
                return this;
            }
            return base.GetCallback(name);
        }

        /** Returns a string value when there is no parameter. */
        public virtual string ReturnText() {
            // A non-null state text, such as one for an invalid or frozen state, takes precedence
            // over the formatted total.
            string ret = StateAsValue(false);
            return ret != null ? ret : BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(GetTotal());
        }
        
        /// <summary>
        /// CLASS_NAME is built from the fixed package text and CLASS_LOCAL, giving
        /// "com.brilerix.util.instruments.Total". Errors comes from Package.Errors and is used for
        /// the SetValues error text.
        /// </summary>
        static Total() {
            CLASS_NAME = "com.brilerix.util.instruments"
                                       + "." + BrileRix.Framework.Support.ToString(CLASS_LOCAL);
            
            Errors = Package.Errors;
            
        }
    }
}
namespace BrileRix.Instruments {
    using System;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Xmlaccess.Intrinsics;
    
    /** The shared data and functionality of NumericInstruments which calculate one-dimensional 
     *  statistics with a count and a total. */
    internal class TotalValues : MultiNumericValues {
        private double Total;
        
        /** Constructor. */
        public  TotalValues() {
            this.Total = 0d ;
        }
        
        
        /**
	 * Marks all data invalid.
	 */
        public override void SetInvalid() {
            // Each method locks on this TotalValues object, so instruments that share it also
            // share the lock.
            lock(this) {
                base.SetInvalid();
                // An invalid instrument reports its total as NaN until the next Reset or until an
                // amount is added while the count is zero.
                this.Total= Double.NaN;
            }
        }

    
        /**
         * Resets the min, max, total and last values.  Sets the count back to zero.
         * <p> Call this in methods before resetting any other state indicators of the instrument.
         */
       	public override void Reset() {
            lock(this) {
                base.Reset();
                // new double() is 0.0, so a plain Reset always leaves the total at zero.
                this.Total= new double();
            }
        }

        /**
         * Resets the min, max, total and last values.  Sets the count back to zero.
         * Also sets up the total.
         * <p> Call this in methods before resetting any other state indicators of the instrument.
         */
        public virtual void Reset(double initVal) {
            lock(this) {
                // The plain Reset runs first and zeroes the total, then the initial value
                // overwrites it, all within one lock.
                Reset();
                this.Total= initVal;
            }
        }
        

        /**
         * Forceably sets the total.
         * This ought to be used by combined instruments with caution.
         */
        public virtual  void ForceSetTotal(double newValue) {
            lock(this) {
                this.Total= newValue;
            }
        }

        
        /**
         * Enters a new value.  Sets the last-entered value, steadily increases
         *   the total and count.
         *  @param amount The new value amount, which may be positive or negative.
         *  @return true if the total amount is now changed.
         */
        public virtual bool AddAmount(double amount) {
            double old, xamount;
            lock(this) {
		// The old total is captured before NewValue, so the return value compares the total from
		// before this call with the total after it, not with an intermediate value.
		old = this.Total;
                NewValue(amount);
                xamount = amount;
                // A NaN amount is still passed to NewValue but never reaches the total, so one bad
                // reading cannot turn the running total into NaN.
                if (! JDouble.IsNaN(xamount)) {
                    // GetCount is read after NewValue has recorded this amount, so the branch
                    // depends on what the base class counts. If the count is still zero, the
                    // amount replaces the total instead of adding to it, which discards any
                    // initial value set by Reset(initVal) or ForceSetTotal.
                    if (GetCount() == 0)
                        this.Total = amount;
                    else
                        this.Total += amount;
                }

		return this.Total != old;
            }
        }

        
        /**
	 * Returns the current total value.  If there was no data entered, returns 0, not invalid.
	 */
        public virtual  double GetTotal() {
            lock(this) {
                return this.Total;
            }
        }
        
        /**
     * Returns true if the instrument has been reset and no observations
     * have been made since.
	 * This method always returns false in this instrument.
     */
        public override bool IsReset() {
            // This always returns false, so a Total is never treated as unused when inactivity is
            // checked.
            return false;
        }
    }
}
namespace BrileRix.Instruments {
    using System;
    
    public interface ChangeListener {    
        /** Called when the observed instrument has changed. */
        void InstrumentChanged(ChangeNotification note);

        /** Determines whether this change listener is active.
         *  If not, the Instrument may stop listening and thereby
         *  potentially allow garbage collection.  OPTIONAL: This method
         *  is only called by Instruments that are stateful and may have 
         *  been frozen.
         */
        bool IsActive();
    }
    
    public interface ComputedFunction {
        /** Returns the value computed.  */
        double ComputeValue();
    }
    
    public interface InstrumentHolder {
        /** Registers an instrument within the holder, using the given URI
         *  (or null to access via a special index).
         *  The boolean is true if, when the holder of the instrument goes away,
         *  the instrument is taken over by the holder of the context.
         */
        void AddInstrument(Instrument inst, string uri, bool share);
        
        /** Gets the named member. */
        Instrument GetInstrument(BrileRix.Xmlaccess.Xml.QName qname, Object generation);
    }
    
    
    public interface InstrumentValues {
        
        /**
	 * Returns true if the instrument is not in use.
	 * This is used when checking for inactivity.
	 */ 
	bool IsReset();
    }
    
    public interface NamedEntity {
        /** Gets the name of a member, parameter, etc.*/
        string GetName();
    }
}
