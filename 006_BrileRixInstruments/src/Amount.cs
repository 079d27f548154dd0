using System;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Instruments {
	
	/// <summary> An instrument that holds a double amount.  There are no special fine tuning
	/// methods on this instrument.  Successfully invoked methods return additional
	/// values:
	/// <pre>
	/// name       type   description
	/// amount     double "The maximum value of this instrument."
	/// maximum    double "The maximum value of this instrument since last reset."
	/// minimum    double "The minimum value of this instrument since last reset."
	/// maxLimit   double "The maximum value of this instrument considered natural."
	/// minLimit   double "The minimum value of this instrument considered natural."
	/// </pre>
	/// The methods, <code>onMaxLimitOut</code> and <code>onMinLimitOut</code>
	/// are used here to represent asynchronous events that can occur.	
	/// <dl>
	/// The success method <code>at</code> has four arguments defined:
	/// <dd>a - This argument specifies which indexed instrument to add 
	/// the event to.  If this instrument not an indexed instrument
	/// then no argument is expected.</dd>
	/// <dt>b - This argument specified the name of the event on which to execute the
	/// content of the <code>at</code> element.
	/// <dd><ul>
	/// <li> maxLimitOut - Executes the at element content when the
	/// instrument's value is above the maximum limit.</li>
	/// <li> minLimitOut - Executes the at element content when the
	/// instrument's value is below the minimum limit.</li>
	/// </ul></dd>
	/// <dt>c - This argument specifies whether the event executed is an interrupt or
	/// queued event.
	/// <dd><ul>
	/// <li> interrupt - Specifies the event to be an asynchronous high priority event
	/// that will interrupt any currently executing event that is at a lower
	/// priority.</li>
	/// <li> queued - Specifies the event to be a standard high priority event that is
	/// executed after its parent event finishes.</li>
	/// </ul></dd>
	/// <dt>d - This argument specifies a predicate expression to execute the at
	/// element content on.  In other words, should be expression evaluate to true,
	/// then execute the associated content.</dd>
	/// </dl>
	/// </summary>
	public class Amount:NumericInstrument, TextCallback {
		/// <summary>
		/// Local class name, kept alongside the qualified CLASS_NAME below.
		/// </summary>
		private const String CLASS_LOCAL = "Amount";
		private static readonly String CLASS_NAME = ("com.brilerix.util.instruments" + 
			"." + ("Amount"));
		private static BrileRix.Util.Text.TextManager Errors;

        /// <summary>
        /// Adds the "amount" value on top of the four values inherited from the numeric type.
        /// </summary>
        private static readonly InstrumentValue[] ValueDefs = new InstrumentValue[] {new InstrumentValue("amount", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof(Amount))};
		
		private static readonly int[] SetArgs = new int[] {InstrumentMethod.ARG_TYPE_NUMBER};
		/// <summary>
		/// Declares the "set" method with a single number argument; Set(XPathObject) receives it.
		/// </summary>
		private static readonly InstrumentMethod[] MethodDefs = new InstrumentMethod[] {new InstrumentMethod("set", 1, SetArgs, typeof(Amount))};
		
		/// <summary> The values held by this amount instrument.</summary>
		private AmountValues M_values;
		
		/// <summary> The amount reported while this instrument is frozen.</summary>
		private double M_frozenAmount;
		
		/// <summary> Constructs a new amount instrument with zero as
		/// the default value and a state of normal.
		/// </summary>
		public Amount(System.String name, System.String description):this(name, description, STATE_NORMAL)
		{
		}
		
		/// <summary> Indexed constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, System.String[] indexNames):this(name, description, new InstrumentIndices(indexNames))
		{
		}
		
		/// <summary> Indexed constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, InstrumentIndices indices):this(name, description, new InstrumentIndices[]{indices})
		{
		}
		
		/// <summary> Indexed constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, InstrumentIndices[] indexValueSet):this(name, description, STATE_NORMAL, indexValueSet)
		{
		}
		
		/// <summary> Constructs a new amount instrument with zero as
		/// the default value and the specified initial state.
		/// </summary>
		public Amount(System.String name, System.String description, int state):base(name, description, null)
		{
			
			// A stand-alone Amount always owns its own values holder.
			M_values = new AmountValues();
			SetInitialState(state);
		}
		
		/// <summary> Indexed constructor.</summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, int state, System.String[] indexNames):this(name, description, state, new InstrumentIndices(indexNames))
		{
		}
		
		/// <summary> Indexed constructor.</summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, int state, InstrumentIndices indices):this(name, description, state, new InstrumentIndices[]{indices})
		{
		}
		
		/// <summary> Indexed constructor.</summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, int state, InstrumentIndices[] indexValueSet):this(name, description, state, null, indexValueSet)
		{
		}
		
		/// <summary> Constructs a new amount instrument with zero as
		/// the default value and the specified initial state, and
		/// which exists as the indexed instruments an existing group
		/// of Amounts.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, int state, Amount existing):base(name, description, existing)
		{
			// With an existing Amount, the holder is shared rather than copied, so both
			// instruments read and change the same amount, maximum and minimum.
			M_values = existing == null?new AmountValues():existing.M_values;
			SetInitialState(state);
		}
		
		/// <summary> Indexed constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, int state, Amount existing, System.String[] indexNames):this(name, description, state, existing, new InstrumentIndices(indexNames))
		{
		}
		
		/// <summary> Indexed constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, int state, Amount existing, InstrumentIndices indices):base(name, description, existing, indices)
		{
			M_values = existing == null?new AmountValues():existing.M_values;
			SetInitialState(state);
		}
		
		/// <summary> Indexed constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public Amount(System.String name, System.String description, int state, Amount existing, InstrumentIndices[] indexValueSet):base(name, description, existing, indexValueSet)
		{
			M_values = existing == null?new AmountValues():existing.M_values;
			// The multi-index form calls SetAllInitialState, while the single-index form above
			// calls SetInitialState.
			SetAllInitialState(state);
		}
		
		/// <summary> Called by Instrument to create the type information.  Must be overriden
		/// by subclasses that implement abstract types.</summary>
		protected internal override InstrumentType CreateInstrumentType()
		{
			InstrumentType type = Instrument.GetInstrumentType(typeof(Amount));
			if (type == null)
			{
				InstrumentType foundation = base.CreateInstrumentType();
				// Registered as a concrete type with "amount" as its value name and the "set"
				// method definitions.
				type = new InstrumentType(typeof(Amount), "amount", ValueDefs, "amount", MethodDefs, null, null, foundation, false);
			}
			
			return type;
		}
		
		/// <summary> Since we have values in amount instruments, we implement the
		/// GetValues method.</summary>
		public override InstrumentValues GetValues()
		{
			return M_values;
		}
		
		/// <summary> Since we have values in amount instruments, we implement the
		/// SetValues method.</summary>
		protected internal override void  SetValues(InstrumentValues values)
		{
			// Only an AmountValues is accepted; any other holder throws SystemException instead of
			// failing later on a cast.
			if (!(values is AmountValues))
			{
				throw new System.SystemException(Errors.GetText("not-amt-value"));
			}
			
			M_values = (AmountValues) values;
		}
		
		/// <summary> Subclasses need to implement this method to reset each of the variables of
		/// their state associated values.</summary>
		protected internal override bool DoReset(Instrument.ChangeRecord ctx)
		{
			// With an initial value, a reset restores it; this also folds it into the tracked max
			// and min and clears the reset flag.
			if (M_hasInitialValue)
			{
				double old = GetAmount();
				M_values.SetAmount(M_initialValue);
				
				// Only propagate that an instrument's value may be changed
				if (ctx != null && ctx.GetOldState() == NumericInstrument.STATE_NORMAL && GetAmount() != old)
				{
					Instrument.ChangeRecord valueRec = new Instrument.ChangeRecord(this, ctx, Instrument.CHANGE_VALUE);
					valueRec.InstrumentChanged();
				}
				
				return true;
			}
			else
			{
				//We don't have an initial value.
				M_values.Reset();
				// Without an initial value, everything goes back to NaN and the result reports
				// that no value was restored.
				return false;
			}
		}
		
		/// <summary> Method called internally by an instrument when one of its values
		/// become invalid.
		/// </summary>
		protected internal virtual void  SetValuesInvalid()
		{
			M_values.SetInvalid();
		}
		
		/// <summary> Sub-classes may optionally implement this method to make a determination
		/// of whether there are any alert states associated with it.</summary>
		protected internal override System.String DoCheckAllAlarms()
		{
			// GetAmount gives the frozen amount while frozen, so alarms are judged on the frozen
			// value.
			double amount = GetAmount();
			if (JDouble.IsNaN(amount))
			{
				// A NaN amount, meaning none set, never raises an alarm; an empty string means no
				// alarm.
				return "";
			}

			// A NaN limit switches off that bound; the comparison is strict, so an amount equal to
			// the limit is not an alarm.
			if (!JDouble.IsNaN(MaxLimit) && (amount > MaxLimit))
			{
				return NumericInstrument.ALARM_ABOVE_MAXIMUM;
			}

			// Above-maximum is checked first, so if the limits cross, that is the state reported.
			if (!JDouble.IsNaN(MinLimit) && (amount < MinLimit))
			{
				return NumericInstrument.ALARM_BELOW_MINIMUM;
			}

			return "";
		}
		
		/// <summary> Sets the value of the amount.
		/// 
		/// </summary>
		/// <param name="newAmount">The new amount.
		/// 
		/// </param>
		public virtual void  SetAmount(double newAmount)
		{
			Instrument.ChangeRecord newRec;
			int oldState;
			// The old amount, the state, the write and the new amount are taken together under the
			// lock so the change record is consistent.
			lock(this)
			{
				newRec = CreateChangeRecord(Instrument.CHANGE_VALUE, new JDouble(GetAmount()));
				oldState = GetStateCode();
				// M_values.SetAmount reports whether the amount changed, and ValueWasSet uses that
				// with the old state.
				ValueWasSet(M_values.SetAmount(newAmount), oldState, newRec, new JDouble(GetAmount()));
			}
			// Listeners are notified outside the lock so a listener cannot deadlock by calling
			// back into this instrument.
			if (newRec != null)
			{
				newRec.NotifyListeners();
			}
		}
		
		/// <summary> Sets the value of the amount on an indexed instrument.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to set the amount on.
		/// </param>
		/// <param name="newAmount">The new amount.
		/// 
		/// </param>
		public virtual void  SetAmount(InstrumentIndices indexValues, double newAmount)
		{
			Amount ind = (Amount) FindInstrument(indexValues);
			ind.SetAmount(newAmount);
		}
		
		/// <summary> Gets the value of the amount.
		/// 
		/// </summary>
		/// <returns> The amount.
		/// 
		/// </returns>
		public virtual double GetAmount()
		{
            // While frozen, the amount is the one set through SetFrozenValue and not the live
            // value.
            if (this.GetStateCode() == STATE_FROZEN)
            {
                return M_frozenAmount;
            }
            return M_values.GetAmount();
		}
		
		/// <summary> Gets the value of the amount on the an indexed instrument.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the amount from.
		/// 
		/// </param>
		/// <returns> The amount.
		/// 
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual double GetAmount(InstrumentIndices indexValues)
		{
			Amount ind = (Amount) FindInstrument(indexValues);
			return ind.GetAmount();
		}
		
		/// <summary> Sets an amount via XPath.
		/// 
		/// </summary>
		/// <param name="amount">A number.
		/// </param>
		public virtual void  Set(XPathObject amount)
		{
			// AsNumber converts the XPath argument; any NaN it yields is stored and the tracked
			// max and min stay unchanged.
			SetAmount(amount.AsNumber());
		}
		
		/// <summary> Sets an amount on an indexed instrument via XPath.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual void  Set(InstrumentIndices indexValues, XPathObject amount)
		{
			SetAmount(indexValues, amount.AsNumber());
		}
		
		/// <summary> Since this instrument is a numeric type, we return back
		/// the maximum, minimum, maxLimit and the minLimit values.
		/// 
		/// </summary>
		/// <param name="name">The name of the element to get text callback for.
		/// </param>
		/// <returns> An object that can return a string for the callback.
		/// </returns>
		public override TextCallback GetCallback(System.String name)
		{
			if (name.Equals("amount"))
			{
				// Amount is its own text callback for "amount", so no extra getter object is
				// created.
				return this;
			}
			
			return base.GetCallback(name);
		}
		
		/// <summary> Invoked when the text of the element is needed.  Returns the
		/// amount normally or the state if the name is not defined.
		/// </summary>
		public virtual System.String ReturnText()
		{
			// StateAsValue is called with false here, whereas the max and min getters pass true.
			System.String state = StateAsValue(false);
			return state == null?XPathFormatter.FormatAsText(GetAmount()):state;
		}
		
		/// <summary> Sets the amount to the instruments frozen amount.
		/// </summary>
		protected internal override bool SetFrozenValue(System.String value)
		{
			bool succeeded = base.SetFrozenValue(value);
			if (succeeded)
			{
				// The numeric base class sets the frozen max and min to the parsed value, so the
				// frozen maximum is that same value.
				M_frozenAmount = GetFrozenMaximum();
			}
			
			return succeeded;
		}
		
		/// <summary> Sets the amount to the instruments frozen amount on the indexed
		/// instrument corresponding to the index values.
		/// </summary>
		/// <param name="indices">The instrument's index values identifying which
		/// indexed instrument to get the value from.
		/// </param>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		protected internal override bool SetFrozenValue(InstrumentIndices indices, System.String value)
		{
			bool succeeded = base.SetFrozenValue(indices, value);
			if (succeeded)
			{
				// Reads the frozen maximum from the indexed member and stores it on that
				// member.
				((Amount) FindInstrument(indices)).M_frozenAmount = GetFrozenMaximum(indices);
			}
			
			return succeeded;
		}
		
		/// <summary> This should only be used to set the amount from XML
		/// configuration or in rare cases from a Java configuration object
		/// through -jmx.
		/// </summary>
		public virtual void  ForceSetAmount(System.String newAmount)
		{
			// Writes straight into the holder, skipping change records and listeners; the max and
			// min are still updated.
			M_values.SetAmount(ParseDouble(newAmount));
		}

        static Amount()
        {
            Errors = Package.Errors;
        }
	}
	/// <summary>
	/// Holds the running maximum and minimum; NaN in both means nothing has been recorded since
	/// creation or reset.
	/// </summary>
	internal abstract class NumericValues:InstrumentValues {
		protected internal double Max;
		protected internal double Min;
		public abstract bool IsReset();
		
		public NumericValues()
		{
			Max = Min = System.Double.NaN;
		}
		
		/// <summary>
		/// Nothing to clear here; AmountValues overrides it to drop its amount.
		/// </summary>
		public virtual void  SetInvalid()
		{
		}
		
		public virtual void  Reset()
		{
			lock(this)
			{
				Max = Min = System.Double.NaN;
			}
		}
		
		public virtual double GetMaximum()
		{
			lock(this)
			{
				return Max;
			}
		}
		
		public virtual double GetMinimum()
		{
			lock(this)
			{
				return Min;
			}
		}
		
		/// <summary>
		/// Overwrites both bounds as given, with no check that newMax is at least newMin.
		/// </summary>
		public virtual void  ForceSetMaxMin(double newMax, double newMin)
		{
			lock(this)
			{
				Max = newMax;
				Min = newMin;
			}
		}
		
		protected internal virtual void  NewValue(double value)
		{
			lock(this)
			{
				// NaN input is ignored, so invalid readings never reach the bounds.
				if (!JDouble.IsNaN(value))
				{
					// The first real value seeds the bound; Math.Min with NaN would return NaN, so
					// the bound must be seeded directly.
					if (JDouble.IsNaN(Min))
					{
						Min = value;
					}
					else
					{
						Min = System.Math.Min(Min, value);
					}
					
					if (JDouble.IsNaN(Max))
					{
						Max = value;
					}
					else
					{
						Max = System.Math.Max(Max, value);
					}
				}
			}
		}
	}
	/// <summary>
	/// One amount plus its running bounds; this can be shared by several Amount instruments built
	/// from an existing one.
	/// </summary>
	internal class AmountValues:NumericValues
	{
		private double Amount;
		// Setting Default to True may kick some jolt under the rump, but it
		// is more correct to indicate a "True" reset as (Max==NaN && Min==NaN) or
		// M_reset == true, which causes in processing loops of Amounts, Events, etc... 
		// to ignore unnecessary lopops.
		private bool M_reset = true;

        public AmountValues()
        {
            this.Amount = System.Double.NaN;
        }
		
		/// <summary>
		/// Clears only the amount; the max, min and reset flag are kept.
		/// </summary>
		public override void  SetInvalid()
		{
			lock(this)
			{
				base.SetInvalid();
				Amount = System.Double.NaN;
			}
		}
		
		public override void  Reset()
		{
			lock(this)
			{
				base.Reset();
				Amount = System.Double.NaN;
				M_reset = true;
			}
		}

		public virtual bool  SetAmount(double newValue)
		{
			lock(this)
			{
				double oldAmount = this.Amount;
				Amount = newValue;
				// NaN is stored as the amount but skipped by NewValue, so the bounds keep their
				// last real values.
				NewValue(newValue);
				M_reset = false;
				
				// NaN never equals itself, so writing NaN over NaN still reports a change.
				return (Amount != oldAmount);
			}
		}
		
		public virtual double GetAmount()
		{
			lock(this)
			{
				return Amount;
			}
		}
		
		public override bool IsReset()
		{
			// Read without the lock, unlike the other accessors.
			return M_reset;
		}
	}
}
