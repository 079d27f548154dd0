/*
 * Tracks a running mean and population standard deviation of numeric amounts for an instrument, or
 * for one of several instances chosen by index values. Amounts enter through ProcessAmount, or the
 * XPath-facing Process, which locks the instrument, updates its AverageValues store and passes the
 * old and new averages to ValueWasSet before listeners are told. Reads go through GetAverage and
 * GetDeviation, which switch to frozen values when the state is FROZEN. The callbacks from
 * GetCallback render those readings, or a state string, as text. An instrument built from an
 * existing one shares that one's AverageValues object, so amounts processed through either are
 * seen by both.
 */
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using Logger = BrileRix.Logging.Logger;
using XmlDocument = System.Xml.XmlDocument;
namespace BrileRix.Instruments
{
	/// <summary> <code>
	/// Average
	/// </code> is an instrument type for analyzing numerical amounts.
	/// Its values are <code>average</code> and <code>deviation</code>,
	/// while its single method is <code>process</code>, which takes
	/// an amount and computes its running average and standard deviation.
	/// </summary>
	public class Average:MultiNumericInstrument, BrileRix.Xmlaccess.Intrinsics.TextCallback
	{

        /// <summary>
        /// Gets the callback.
        /// </summary>
        /// <preliminary/> 
		public override BrileRix.Xmlaccess.Intrinsics.TextCallback GetCallback(System.String name)
		{
			// Each name maps to one callback: "average" is the instrument itself, "deviation" is a
			// single lazily created DeviationGetter, and any other name is resolved by the base
			// class.
			if (name.Equals("average"))
				return this;
			else if (name.Equals("deviation"))
			{
				// Under the lock, concurrent callers build at most one DeviationGetter, so every
				// caller gets the same object.
				lock (this)
				{
					if (DeviationGetterFld == null) DeviationGetterFld = new DeviationGetter(this);
				}
				return DeviationGetterFld;
			}
			else
				return base.GetCallback(name);
		}

        /// <summary>
        /// Returns the text.
        /// </summary>
        /// <preliminary/> 
		public virtual System.String ReturnText()
		{
			// A non-null state string takes the place of the number; otherwise the average, frozen
			// or live, is formatted as text.
			System.String stateStr = StateAsValue(false);
			return (stateStr != null)?stateStr:BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(GetAverage());
		}

		/* @deprecated */
		private const System.String CLASS_LOCAL = "Average";

		/* @deprecated */
		private static readonly System.String CLASS_NAME;
		
		/// <summary>
		/// Created on the first request for the "deviation" callback and reused afterwards.
		/// </summary>
		private Average.DeviationGetter DeviationGetterFld;
		
		/// <summary>
		/// Set by SetFrozenValue and returned by GetAverage while the state is FROZEN.
		/// </summary>
		private double M_frozenAverage;
		
		/// <summary> Returns average.<p>
		/// 
		/// If instrument is <tt>frozen</tt>, the average is <tt>frozen</tt>
		/// <p>
		/// </summary>
		/// <returns> average
		/// </returns>
		/* @preliminary */
		public virtual double GetAverage()
		{
			if (GetStateCode() == BrileRix.Xmlaccess.Intrinsics.XPathInstrument.FROZEN)
				return M_frozenAverage;
			else
				return M_values.GetAverage();
		}
		
		/// <summary> Returns average of named indices. If no such instrument, NaN is returned.
		/// 
		/// </summary>
		/// <param name="indexValues">
		/// </param>
		/// <exception cref="FormatException">
		/// if number of indexValues does not match number of indexNames
		/// </exception>
		/* @preliminary */
		public virtual double GetAverage(InstrumentIndices indexValues)
		{
			// Looks up the instance for these index values and reads its average, with the same
			// frozen rule; the cast assumes indexed instances are Average objects.
			Average inst = (Average) FindInstrument(indexValues);
			return inst.GetAverage();
		}
		
		/// <summary> Returns deviation.<p>
		/// 
		/// If instrument is <tt>frozen</tt>, the deviation is 0. @preliminary
		/// </summary>
		/* @preliminary */
		public virtual double GetDeviation()
		{
			// A frozen instrument stores only one frozen average, so its spread is reported as
			// zero.
			if (GetStateCode() == BrileRix.Xmlaccess.Intrinsics.XPathInstrument.FROZEN)
				return 0;
			else
				return M_values.GetDeviation();
		}
		
		/// <summary> Returns deviation of named indices.<p>
		/// <p>
		/// </summary>
		/// <param name="indexValues">
		/// </param>
		/// <exception cref="FormatException">
		/// if number of indexValues does not match number of indexNames
		/// </exception>
		/* @preliminary */
		public virtual double GetDeviation(InstrumentIndices indexValues)
		{
			Average inst = (Average) FindInstrument(indexValues);
			return inst.GetDeviation();
		}
		
		/* @deprecated replaced by {@link #ProcessAmount(double) ProcessAmount} @preliminary */
        /// <param name="amount">The amount.</param>
        /// <preliminary/> 
		public virtual void  Process(BrileRix.Xmlaccess.Intrinsics.XPathObject amount)
		{
			// Converts the XPath argument to a double and hands it to ProcessAmount.
			ProcessAmount(amount.AsNumber());
		}
		
		/* @deprecated replaced by {@link #ProcessAmount(InstrumentIndices,double) ProcessAmount} @preliminary */
        /// <param name="indexValues">The index values.</param>
        /// <param name="amount">The amount.</param>
        /// <preliminary/> 
		public virtual void  Process(InstrumentIndices indexValues, BrileRix.Xmlaccess.Intrinsics.XPathObject amount)
		{
			ProcessAmount(indexValues, amount.AsNumber());
		}
		
		/// <summary>
		/// Message source for the exception text in SetValues.
		/// </summary>
		private static readonly BrileRix.Util.Text.TextManager Errors = BrileRix.Instruments.Package.Errors;

        /// <summary>
        /// Constructors without a state argument start in the UNKNOWN state.
        /// </summary>
        public Average(String name, String description)
            : this(name, description, BrileRix.Xmlaccess.Intrinsics.XPathInstrument.UNKNOWN)
        {
        }

        public Average(String name, String description, String[] indexNames)
            : this(name, description, BrileRix.Xmlaccess.Intrinsics.XPathInstrument.UNKNOWN, indexNames)
        {
        }

        public Average(String name, String description, InstrumentIndices indices)
            : this(name, description, BrileRix.Xmlaccess.Intrinsics.XPathInstrument.UNKNOWN, new InstrumentIndices[] { indices })
        {
        }

        public Average(String name, String description, InstrumentIndices[] indexValueSet)
            : this(name, description, BrileRix.Xmlaccess.Intrinsics.XPathInstrument.UNKNOWN, indexValueSet)
        {
        }

        /// <summary>
        /// No existing instrument: the base gets null and a fresh AverageValues starts with a NaN
        /// average.
        /// </summary>
        public Average(string name, string description, int state)
            : base(name, description, null)
        {
            M_values = new AverageValues();
            SetInitialState(state);
        }

        public Average(String name, String description, int state, String[] indexNames)
            :this(name, description, state ,new InstrumentIndices(indexNames))
        {
        }

        public Average(String name, String description, int state, InstrumentIndices indices)
            :this(name, description, state, new InstrumentIndices[] {indices})
        {
        }

        public Average(String name, String description, int state, InstrumentIndices[] indexValueSet)
            : this(name, description, state, null, indexValueSet)
        {
        }

        /// <summary>
        /// Passing an existing instrument makes both share one AverageValues object, so statistics
        /// build up in one place; with null a fresh store is made.
        /// </summary>
        public Average(string name, string description, int state, Average existing)
            : base(name, description, existing)
        {
            M_values = existing == null ? new AverageValues() : existing.M_values;
            SetInitialState(state);
        }

        public Average(String name, String description, int state, Average existing, String[] indexNames)
            : this(name, description, state, existing, new InstrumentIndices(indexNames))
        {
        }

        public Average(String name, String description, int state, Average existing, InstrumentIndices indices)
            : base(name, description, existing, indices)
        {
            M_values = existing == null ? new AverageValues() : existing.M_values;
            SetInitialState(state);
        }

        /// <summary>
        /// This multi-index form calls SetAllInitialState instead of SetInitialState.
        /// </summary>
        public Average(String name, String description, int state, Average existing, InstrumentIndices[] indexValueSet)
            : base(name, description, existing, indexValueSet)
        {
            M_values = existing == null ? new AverageValues() : existing.M_values;
            SetAllInitialState(state);
        }

		/* @deprecated */
		private static readonly InstrumentValue[] ValueDefs = new InstrumentValue[]{new InstrumentValue("average", BrileRix.Xmlaccess.Intrinsics.XPathInstrument.NUMBER, true, typeof(Average)), new InstrumentValue("deviation", BrileRix.Xmlaccess.Intrinsics.XPathInstrument.NUMBER, true, typeof(Average))};
		
		/* @deprecated */
		private static readonly int[] ProcessArgs = new int[]{BrileRix.Xmlaccess.Intrinsics.XPathInstrument.NUMBER};
		
		/* @deprecated */
		private static readonly InstrumentMethod[] MethodDefs = new InstrumentMethod[]{new InstrumentMethod("process", 1, ProcessArgs, typeof(Average))};
		
		/// <summary>
		/// Reuses the type already registered for Average; only when none is found is a new one
		/// built from ValueDefs and MethodDefs on top of the base class type.
		/// </summary>
		protected internal override InstrumentType CreateInstrumentType()
		{
			InstrumentType type = Instrument.GetInstrumentType(typeof(Average));
			if (type == null)
			{
				InstrumentType superType = base.CreateInstrumentType();
				type = new InstrumentType(typeof(Average), "average", ValueDefs, "average", MethodDefs, null, null, superType, false);
			}
			return type;
		}
		
		private AverageValues M_values;
		
		override public InstrumentValues GetValues()
		{
			return M_values;
		}
		
		/// <summary>
		/// Rejects any store that is not an AverageValues, since every reading here goes through
		/// that type.
		/// </summary>
		protected internal override void  SetValues(InstrumentValues values)
		{
			if (!(values is AverageValues))
			{
				throw new System.SystemException(Errors.GetText("not-average-value"));
			}
			M_values = (AverageValues) values;
		}
		
		/// <summary>
		/// With an initial value, the store restarts at that value and true is returned; without
		/// one, it is fully cleared and false is returned. If the reset comes from the UNKNOWN
		/// state, an extra BASIC change record is made and InstrumentChanged is called on it.
		/// </summary>
		protected internal override bool DoReset(Instrument.ChangeRecord ctx)
		{
			if (M_hasInitialValue)
			{
				M_values.Reset(M_initialValue);
				if ((ctx != null) && ctx.GetOldState() == BrileRix.Xmlaccess.Intrinsics.XPathInstrument.UNKNOWN)
				{
					Instrument.ChangeRecord sr = new Instrument.ChangeRecord(this, ctx, BrileRix.Xmlaccess.Intrinsics.XPathInstrument.BASIC);
					sr.InstrumentChanged();
				}
				return true;
			}
			else
			{
				M_values.Reset();
				return false;
			}
		}
		
		protected internal virtual void  SetValuesInvalid()
		{
			M_values.SetInvalid();
		}
		
		/// <summary>
		/// Returns an alarm name for the current average. A NaN limit counts as unset, a NaN
		/// average raises nothing, and the maximum is checked first. Example: with MaxLimit 10,
		/// MinLimit NaN and an average of 12, the result is "aboveMaximum".
		/// </summary>
		protected internal override System.String DoCheckAllAlarms()
		{
			double cur = GetAverage();
			if (JDouble.IsNaN(cur)) return "";
			if (!JDouble.IsNaN(MaxLimit) && cur > MaxLimit) return "aboveMaximum";
			if (!JDouble.IsNaN(MinLimit) && cur < MinLimit) return "belowMinimum";
			return "";
		}
		
		/// <summary>
		/// Once the base class accepts the frozen text, the value given by GetFrozenMaximum is kept
		/// as the frozen average.
		/// </summary>
		protected internal override bool SetFrozenValue(System.String value)
		{
			bool ok = base.SetFrozenValue(value);
			if (ok)
			{
				M_frozenAverage = GetFrozenMaximum();
			}
			return ok;
		}
		
		/// <summary>
		/// The indexed form stores the frozen average on the instance found for those index values,
		/// not on this one.
		/// </summary>
		protected internal override bool SetFrozenValue(InstrumentIndices indexValues, System.String value)
		{
			bool ok = base.SetFrozenValue(indexValues, value);
			if (ok)
			{
				((Average) FindInstrument(indexValues)).M_frozenAverage = GetFrozenMaximum(indexValues);
			}
			return ok;
		}
		
		/* @preliminary */
		public virtual void  ProcessAmount(double newAmount)
		{
			Instrument.ChangeRecord cr;
			int state;
			// The change record takes the average before the update, and ValueWasSet gets the
			// average after it, both under the instrument lock so no other amount lands in
			// between. M_values.ProcessAmount passes false for a NaN amount.
			lock(this)
			{
				cr = CreateChangeRecord(BrileRix.Xmlaccess.Intrinsics.XPathInstrument.BASIC, new JDouble(GetAverage()));
				state = this.GetStateCode();
				ValueWasSet(M_values.ProcessAmount(newAmount), state, cr, new JDouble(GetAverage()));
			}
			// Listeners run after the lock is released, and only if CreateChangeRecord returned a
			// record.
			if (cr != null)
				cr.NotifyListeners();
		}
		
		/* @preliminary */
		public virtual void  ProcessAmount(InstrumentIndices indexValues, double newAmount)
		{
			// Routes the amount to the instance for these index values, which then takes its own
			// lock.
			Average inst = (Average) FindInstrument(indexValues);
			inst.ProcessAmount(newAmount);
		}
		
		/* @preliminary */
		public virtual void  ForceSetAverage(System.String ave, System.String std)
		{
			// Parses both strings and overwrites the mean and spread directly; the count is left
			// as it is.
			M_values.ForceSetAverage(ParseDouble(ave), ParseDouble(std));
		}
		static Average()
		{
			// Builds the qualified class name once, when the type is first used.
			CLASS_NAME = "com.brilerix.util.instruments" + "." + BrileRix.Framework.Support.ToString(CLASS_LOCAL);
		}
		
		/// <summary> <code>DeviationGetter</code> is a <code>TextCallback</code>
		/// which returns the current deviation.<p>
		/// 
		/// If instrument is <tt>frozen</tt>, the deviation is <tt>frozen</tt>.<p>
		/// 
		/// This class is internal and may change in future releases.
		/// </summary>
        /// <preliminary/>
        internal class DeviationGetter : BrileRix.Xmlaccess.Intrinsics.TextCallback
        {

            /// <summary>
            /// Returns the text.
            /// </summary>
            /// <preliminary/> 
            public virtual System.String ReturnText()
            {
                // Unlike the average callback, this calls StateAsValue with true; a non-null
                // result replaces the formatted deviation.
                System.String stateStr = _AP_this.StateAsValue(true);
                return (stateStr != null)?stateStr:BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(_AP_this.GetDeviation());
            }
            private Average _AP_this;
            /* @preliminary */
            internal DeviationGetter(Average _AP_this)
            {
                // Keeps the owning instrument, so each call reads its current deviation, frozen
                // rule included.
                this._AP_this = _AP_this;
            }
        }
    }
}
