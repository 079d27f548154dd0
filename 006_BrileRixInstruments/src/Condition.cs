namespace BrileRix.Instruments {
    using System;

    using BrileRix.Framework.Lang;
    using BrileRix.Xmlaccess.Intrinsics;
    using BrileRix.Util.Text;

    /// <summary>
    /// This provides a expression of the semantics of a two state (boolean)
    /// operation that may be visible an any state.  For example the service
    /// state is a condition instrument that represents whether the service is
    /// up or down.
    ///
    /// In the XML document a condition is represented by:
    /// &lt;condition name="sample" state="Normal"&gt;true&lt;/condition&gt;
    ///
    /// One way to express a condition is as follows:
    ///
    ///     Condition checkname = new Condition (name, description);
    ///     if (checkname.GetCondition ()) {
    ///         // do something when true
    ///     } else {
    ///         // do something when false
    ///     }
    /// </summary>

    public class Condition : Instrument, TextCallback {

        /// <summary>
        /// Construct a boolean instrument that returns true from XPath when
        /// the boolean condition is true.
        /// </summary>
        
        public Condition (string name, string description) : this (name, 
            description, STATE_NORMAL) {
        }

        /// <summary>
        /// Construct a boolean instrument that returns true from XPath when
        /// the boolean condition is true.  This condition has indexed sets.
        /// </summary>
        
        public Condition (string name, string description, 
        string [] indexNames): this (name, description, 
        new InstrumentIndices (indexNames)) {
        }

        /// <summary>
        /// Construct a boolean instrument that returns true from XPath when
        /// the boolean condition is true.
        /// </summary>
        
        public Condition (string name, string description, 
        InstrumentIndices indices): this (name, description, 
        new InstrumentIndices [] {indices}) {
        }

        /// <summary>
        /// Construct an indexed boolean instrument that returns true from
        /// XPath when the boolean condition is true.  This condition has
        /// indexed sets.
        /// </summary>
        
        public Condition (string name, string description, 
        InstrumentIndices[] indexValueSet): this (name, description, 
        STATE_NORMAL, indexValueSet) {
        }

        /// <summary>
        /// Construct a boolean instrument that returns true from XPath when
        /// the boolean condition is true.  This condition is in the State
        /// state.
        /// </summary>
        
        public Condition (string name, string description, int state) 
        : base (name, description, null) {
            // A fresh values object is made here because this constructor has no existing
            // instrument to share values with.
            M_values = new ConditionValues ();
            SetInitialState (state);
        }
        
        /// <summary>
        /// Construct a boolean instrument that returns true from XPath when
        /// the boolean condition is true.  This condition has indexed sets
        /// in the provided state.
        /// </summary>
        
        public Condition (string name, string description, 
        int state, string [] indexNames): this (name, description, 
        state, new InstrumentIndices (indexNames)) {
        }

        /// <summary>
        /// Construct an indexed boolean instrument that returns true from
        /// XPath when the boolean condition is true.  This condition is in
        /// the State state.
        /// </summary>
        
        public Condition (string name, string description, 
        int state, InstrumentIndices indices): 
        this (name, description, state, new InstrumentIndices [] {indices}) {
        }

        /// <summary>
        /// Construct an indexed boolean instrument that returns true from
        /// XPath when the boolean condition is true.  This condition has
        /// indexed sets.
        /// </summary>
        
        public Condition (string name, string description, 
        int state, InstrumentIndices [] indexValueSet): 
        this (name, description, state, null, indexValueSet) {
        }

        /// <summary>
        /// When an existing condition is given, this instrument shares its values object, so a
        /// change through either one is seen by both.
        /// </summary>
        public Condition (string name, string description, int state,
        Condition existing): base (name, description, existing) {
            // A null existing condition gives this instrument its own values, which start in the
            // reset state.
            M_values = existing == null? new ConditionValues (): 
                existing.M_values;
            SetInitialState (state);
        }

        public Condition (string name, string description, int state,
        Condition existing, string [] indexNames): 
            this (name, description, state, existing,
            new InstrumentIndices (indexNames)) {
        }

        public Condition (string name, string description, int state,
        Condition existing, InstrumentIndices indice)
            : base (name, description, existing, indice) {
            M_values = existing == null? new ConditionValues (): 
                existing.M_values;
            SetInitialState (state);
        }

        public Condition (string name, string description, int state, 
        Condition existing, InstrumentIndices [] indexValueSet): 
        base (name, description, existing, indexValueSet) {
            M_values = existing == null? new ConditionValues (): 
                existing.M_values;
            // With a set of index values, the initial state is applied to every indexed instance
            // and not just to this one.
            SetAllInitialState (state);
        }

        //( interface Instrument
        
        protected internal override InstrumentType CreateInstrumentType () {
            // The type is built only once per class; a later call reuses the type already
            // registered for Condition.
            InstrumentType type = GetInstrumentType (typeof (Condition));
            if (type == null) {
                InstrumentType parent = base.CreateInstrumentType ();
                type = new InstrumentType (typeof (Condition), "condition", 
                    ValueDefs, "condition", MethodDefs, null, null,
                    parent, false);
            }

            return type;
        }

        public override InstrumentValues GetValues () {
            return M_values;
        }

        protected internal override void SetValues (InstrumentValues values) {
            // Only ConditionValues may be put in, because the getters cast the stored values to
            // that type.
            if (!(values is ConditionValues)) {
                throw new SystemException (Errors.GetText ("not-cond-value"));
            } else {
                M_values = (ConditionValues) values;
            }
        }

        protected internal override bool DoReset (Instrument.ChangeRecord ctx) {
            // Without an initial value the values are only marked as reset and false is returned,
            // so the caller knows no value was restored.
            if (M_hasInitialValue) {
                // only notify if the value changes
                bool oldvalue = GetCondition ();
                M_values.SetCondition (M_initialValue);
                // Listeners hear of a reset only when the old state was code 6 and the value
                // really changed; restoring the same value sends nothing.
                if (ctx != null 
                    && ctx.GetOldState () == STATE_NORMAL 
                    && GetCondition () != oldvalue) {
                    ChangeRecord rec = new ChangeRecord (this, ctx,
                        CHANGE_VALUE);
                    rec.InstrumentChanged ();
                }

                return true;
            } else {
                M_values.Reset ();
                return false;
            }
        }
        
        protected internal override bool DoSetInitialValue (string value) {
            bool retVal = true;
            
            // An empty string clears the initial value, and only the exact lowercase words "true"
            // and "false" set it; anything else returns false and leaves the previous setting
            // alone.
            if (value.Length == 0) {
                M_hasInitialValue = false;
            } else if (value.Equals ("true")) {
                M_hasInitialValue = true;
                M_initialValue = true;
            } else if (value.Equals ("false")) {
                M_hasInitialValue = true;
                M_initialValue = false;
            } else {
                retVal = false;
            }

            return retVal;
        }

        public virtual void SetValuesInvalid() {
            // not supported fow boolean instruments
        }

        /// <summary>
        /// A boolean instrument has no alarm limits, so it never reports an alarm.
        /// </summary>
        protected internal override string DoCheckAllAlarms() {
            return "";
        }

        //) interface Instrument

        /// <summary>
        /// Sets the value of this instrument to be newCondition.
        /// </summary>
        
        public virtual void SetCondition (bool newCondition) {
            ChangeRecord rec;
            // The change record and the old state are taken under the lock, so ValueWasSet
            // compares them with the same value that was set.
            lock(this) {
                rec = CreateChangeRecord (CHANGE_VALUE);
                int oldState = GetStateCode ();

                // value was set could cause state change and/or
                // notification
                ValueWasSet (M_values.SetCondition (newCondition), oldState,
                    rec);
            }
            // Listeners are notified after the lock is released, so a listener that calls back
            // into this instrument does not run while the lock is held.
            if (rec != null) {
                rec.NotifyListeners ();
            }
        }

        /// <summary>
        /// This writes the value straight into the values object without taking the lock, creating
        /// a change record or notifying listeners.
        /// </summary>
        public virtual void ForceSetCondition (string newCondition) {
            JBoolean value = new JBoolean (newCondition);
            M_values.SetCondition (value.BooleanValue ());
        }

        /// <summary>
        /// Set a particular indexed instrument to the provided value.
        /// </summary>
        
        public virtual void SetCondition (InstrumentIndices indexValues,
        bool newCondition) {
            // The cast assumes that FindInstrument returns a Condition for these index values.
            Condition inst = (Condition) FindInstrument (indexValues);
            inst.SetCondition (newCondition);
        }

        /// <summary>
        /// Get the value of this instrument.
        /// </summary>
        
        public virtual bool GetCondition () {
            // In state code 5 the frozen value is returned in place of the live value, and setting
            // the condition does not change what is read.
            return GetStateCode () == STATE_FROZEN? 
                M_frozenCondition: M_values.GetCondition ();
        }

        /// <summary>
        /// Get the value of a specified indexed instrument.
        /// </summary>
        
        public virtual bool GetCondition (InstrumentIndices indexValues) {
            Condition inst = (Condition) FindInstrument (indexValues);
            return inst.GetCondition ();
        }
        
        public virtual void Set (XPathObject value) {
            SetCondition (value.AsBoolean ());
        }

        public virtual void Set (InstrumentIndices indexValues, 
        XPathObject value) {
            Condition inst = (Condition) FindInstrument (indexValues);
            inst.Set (value);
        }
        
        public override TextCallback GetCallback (string name) {
            // Only the "condition" value is answered here; any other name is passed to the base
            // instrument.
            return name.Equals ("condition") ? this: base.GetCallback (name);
        }

        public virtual string ReturnText () {
            // When the state gives a value of its own, that value is returned as the text and the
            // condition is not formatted.
            string @ref = StateAsValue (false);
            return @ref != null? @ref: XPathFormatter.FormatAsText (
                GetCondition ());
        }

        protected internal override bool SetFrozenValue (string value) {
            // Any text other than a true value freezes the condition as false, so this method
            // always returns true.
            M_frozenCondition = JBoolean.ValueOf (value).BooleanValue ();
            return true;
        }

        protected internal override bool SetFrozenValue 
        (InstrumentIndices indexValues, string value) {
            Condition inst = (Condition) FindInstrument (indexValues);
            return inst.SetFrozenValue (value);
        }

        private const string CLASS_LOCAL = "Condition";
        private static readonly string CLASS_NAME = 
            "com.brilerix.util.instruments" + "."
            + CLASS_LOCAL;
        private static TextManager Errors = Package.Errors;

        private bool M_hasInitialValue = false;
        private bool M_initialValue;
        /// <summary>
        /// The single XPath value, "condition", has type code 1, the same code the "set" method
        /// takes as its argument.
        /// </summary>
        private static readonly InstrumentValue [] ValueDefs = {
                new InstrumentValue ("condition", XPathObject.BOOLEAN, true, typeof (Condition))
            };
        private static readonly int [] SetArgs = {XPathObject.BOOLEAN};
        private static readonly InstrumentMethod [] MethodDefs = {
                new InstrumentMethod ("set", SetArgs.Length, SetArgs, 
                    typeof (Condition))
            };

        private ConditionValues M_values;
        private bool M_frozenCondition;
    }

    /// <summary>
    /// gui::OPTION=(TRUE,FALSE)
    /// </summary>
    
    class ConditionValues : InstrumentValues {

        /// <summary>
        /// Make a new set of instrument values.
        /// </summary>
        
        public ConditionValues () {
            // A new set of values counts as reset until the first SetCondition call.
            M_reset = true;
        }
        
        /// Set the values to their initial value.
        public virtual void Reset () {
            M_reset = true;
        }

        /// <summary>
        /// The return value is true only when the stored value actually changes, which is what
        /// ValueWasSet uses to decide whether to notify.
        /// </summary>
        public virtual bool SetCondition (bool newValue) {
            bool oldValue = Condition;
            Condition = newValue;
            M_reset = false;
            return oldValue != Condition;
        }

        public virtual bool GetCondition () {
            return Condition;
        }

        public virtual bool IsReset () {
            return M_reset;
        }

        // All values are volatile instrument values.
        volatile bool Condition;

        private bool M_reset;
    }
}
