using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using Logger = BrileRix.Logging.Logger;
namespace BrileRix.Instruments
{
	/// <summary> <code>Computed</code> is an instrument type for analyzing, entering,
	/// or computing a numeric value.
	/// Its value is <code>result</code>, while its single method is
	/// <code>set</code>, which sets the result to a given amount.
	/// </summary>
	public class Computed:Instrument, BrileRix.Xmlaccess.Intrinsics.TextCallback
	{
		private static readonly InstrumentValue[] ValueDefs = new InstrumentValue[]{new InstrumentValue("result", BrileRix.Xmlaccess.Intrinsics.XPathInstrument.NUMBER, true, typeof(Computed))};
		
		private static readonly int[] SetArgs = new int[]{BrileRix.Xmlaccess.Intrinsics.XPathInstrument.NUMBER};
		
		private static readonly InstrumentMethod[] MethodDefs = new InstrumentMethod[]{new InstrumentMethod("set", 1, SetArgs, typeof(Computed))};
		/// <summary>
		/// The type is built only once; later calls return the registered one.
		/// </summary>
		protected internal override InstrumentType CreateInstrumentType()
		{
			InstrumentType type = Instrument.GetInstrumentType(typeof(Computed));
			if (type == null)
			{
				InstrumentType superType = base.CreateInstrumentType();
				type = new InstrumentType(typeof(Computed), "computed", Computed.ValueDefs, "result", Computed.MethodDefs, null, null, superType, false);
			}
			return type;
		}
		
		private ComputedValues M_values;

		private double M_frozenResult;

		public Computed(string name, string description)
            : this(name, description, BrileRix.Xmlaccess.Intrinsics.XPathInstrument.UNKNOWN)
		{
		}

		public Computed(string name, string description, string[] indexNames)
            : this(name, description, new InstrumentIndices(indexNames))
		{
		}

		public Computed(string name, string description, InstrumentIndices indices)
            : this(name, description, new InstrumentIndices[]{ indices})
		{
		}

		public Computed(string name, string description, InstrumentIndices[] indexValueSet)
            : this(name, description, BrileRix.Xmlaccess.Intrinsics.XPathInstrument.UNKNOWN, indexValueSet)
		{
		}

		public Computed(string name, string description, int state)
            : base(name, description, null)
		{
			// With no function, GetResult yields the value last passed to SetResult.
			M_values = new ComputedValues(null);
			SetInitialState(state);
		}

		public Computed(string name, string description, int state, string[] indexNames)
            : this(name, description, state, new InstrumentIndices(indexNames))
		{
		}

		public Computed(string name, string description, int state, InstrumentIndices indices)
            : this(name, description, state, new InstrumentIndices[] { indices })
		{
		}

		public Computed(String name, String description, int state, InstrumentIndices[] indexValueSet)
            : this(name, description, state, null, null, indexValueSet)
		{
		}

		public Computed(string name, string description, int state, Computed existing)
            : base(name, description, existing)
		{
			// When an existing instrument is given, its value holder and function are shared with
			// it, not copied.
			M_values = existing == null ? new ComputedValues(null) : existing.M_values;
			SetInitialState(state);
		}

		public Computed(string name, string description, int state, Computed existing, string[] indexNames)
            : this(name, description, state, existing, new InstrumentIndices(indexNames))
		{
		}

		public Computed(string name, string description, int state, Computed existing, InstrumentIndices indices)
            : this(name, description, state, existing, new InstrumentIndices[]{ indices})
		{
		}

		public Computed(string name, string description, int state, Computed existing, InstrumentIndices[] indexValueSet)
            : base(name, description, existing, indexValueSet)
		{
			M_values = existing == null ? new ComputedValues(null) : existing.M_values;
			SetInitialState(state);
		}

		public Computed(string name, string description, int state, Computed existing, ComputedFunction function)
            : base(name, description, existing)
		{
			// The function is used only when no existing instrument supplies the value holder.
			M_values = existing == null ? new ComputedValues(function) : existing.M_values;
			SetInitialState(state);
		}

		public Computed(string name, string description, int state, Computed existing, ComputedFunction function, string[] indexNames)
            : this(name, description, state, existing, function,new InstrumentIndices(indexNames))
		{
		}

		public Computed(string name, string description, int state, Computed existing, ComputedFunction function, InstrumentIndices indices)
			: base(name, description, existing, indices)
		{
			M_values = existing == null ? new ComputedValues(function) : existing.M_values;
			SetInitialState(state);
		}

        public Computed(String name, String description, int state, Computed existing, ComputedFunction function, InstrumentIndices[] indexValueSet)
            : base(name, description, existing, indexValueSet)
		{
			M_values = existing == null ? new ComputedValues(function) : existing.M_values;
			// This overload covers a whole set of index values, so the initial state is applied to
			// all of them.
			SetAllInitialState(state);
		}

		override public InstrumentValues GetValues()
		{
			return M_values;
		}
		
		protected internal override void  SetValues(InstrumentValues values)
		{
			// A value holder of any other kind would break the ComputedValues cast, so it is
			// refused here.
			if (!(values is ComputedValues))
			{
				throw new System.SystemException("Not a ComputedValues");
			}
			M_values = (ComputedValues) values;
		}
		
		protected internal override bool DoReset(Instrument.ChangeRecord ctx)
		{
			M_values.Reset();
			return true;
		}
		
		/// <summary>
		/// The value is ignored and success is always reported.
		/// </summary>
		protected internal override bool DoSetInitialValue(System.String value)
		{
			return true;
		}
		
		protected internal virtual void  SetValuesInvalid()
		{
			M_values.SetInvalid();
		}
		
		protected internal override System.String DoCheckAllAlarms()
		{
			return "";
		}
		
		/* @preliminary */
		public virtual void  SetResult(double newResult)
		{
			int state = this.GetStateCode();
			// ComputedValues.SetResult always returns false, and no change record is passed here.
			ValueWasSet(M_values.SetResult(newResult), state, null);
		}
		
		/* @preliminary */
		public virtual void  SetResult(InstrumentIndices indices, double newResult)
		{
			Computed inst = (Computed) FindInstrument(indices);
			inst.SetResult(newResult);
		}
		
		/// <summary> Returns result.<p>
		/// 
		/// If instrument is <tt>frozen</tt>, the result is <tt>frozen</tt>
		/// <p>
		/// </summary>
		/* @preliminary */
		public virtual double GetResult()
		{
			// A frozen instrument reports the frozen result and never calls the function.
			if (GetStateCode() == BrileRix.Xmlaccess.Intrinsics.XPathInstrument.FROZEN)
				return M_frozenResult;
			else
				return M_values.GetResult();
		}
		
		/// <summary> Returns result of named indices. If no such instrument, NaN is returned.
		/// 
		/// </summary>
		/// <param name="indices">
		/// </param>
		/// <exception cref="FormatException">
		/// if number of indexValues does not match number of indexNames
		/// </exception>
		/* @preliminary */
		public virtual double GetResult(InstrumentIndices indices)
		{
			Computed inst = (Computed) FindInstrument(indices);
			return inst.GetResult();
		}
		
		/* @deprecated replaced by {@link #SetResult} @preliminary */
        /// <param name="value">The value.</param>
        /// <preliminary/> 
		public virtual void  Set(BrileRix.Xmlaccess.Intrinsics.XPathObject value)
		{
			SetResult(value.AsNumber());
		}
		
		/* @deprecated replaced by {@link #SetResult} @preliminary */
        /// <param name="indices">The indices.</param>
        /// <param name="value">The value.</param>
        /// <preliminary/> 
		public virtual void  Set(InstrumentIndices indices, BrileRix.Xmlaccess.Intrinsics.XPathObject value)
		{
			Computed inst = (Computed) FindInstrument(indices);
			// Passes on to the located instrument's single-value Set.
			inst.Set(value);
		}
		
		// ** TEXT METHODS ****
		
		/// <summary> Returns the text callback corresponding to the symbolic name given.
		/// 
		/// </summary>
        /// <param name="name"> name of callback
        /// </param>
        /// <returns> text callback
		/// </returns>
		/* @preliminary */
        public override BrileRix.Xmlaccess.Intrinsics.TextCallback GetCallback(System.String name)
		{
			// Only "result" is served here; any other name goes to the base class.
			if (name.Equals("result"))
				return this;
			else
				return base.GetCallback(name);
		}
		
		/// <summary> Returns the instrument's value as text.<p>
		/// 
		/// </summary>
		/* @preliminary */
		public virtual System.String ReturnText()
		{
			System.String stateStr = StateAsValue(false);
			return (stateStr != null)?stateStr:BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(GetResult());
		}
		
		protected internal override bool SetFrozenValue(System.String value)
		{
			double d;
			try
			{
				// Text that can't be parsed is logged at FINE and reported as failure, and the
				// frozen result stays as it was.
				d = JDouble.ParseDouble(value);
			}
			catch (System.FormatException)
			{
				if (M_instrumentLogger.IsLoggable(BrileRix.Logging.Level.FINE))
					M_instrumentLogger.Log(BrileRix.Logging.Level.FINE, "error freezing instrument {0} at {1}", new System.Object[] {GetName(), value});
				return false;
			}
			M_frozenResult = d;
			return true;
		}
		
		protected internal override bool SetFrozenValue(InstrumentIndices indexValues, System.String value)
		{
			Computed instr = (Computed) FindInstrument(indexValues);
			// The cast assumes every instrument under these indices is a Computed.
			return instr.SetFrozenValue(value);
		}
	}
	
	/*
	* a utility class for holding instrument instance data and performing instrument
	* operations on the instance values.
	*/
	internal class ComputedValues : InstrumentValues
	{
		private double Result;
		
		protected internal ComputedFunction M_function;
		
		public ComputedValues(ComputedFunction function)
		{
			Result = Double.NaN;
			this.M_function = function;
		}
		
		public virtual void  SetInvalid()
		{
			lock (this)
			{
				Result = Double.NaN;
			}
		}
		
		public virtual void  Reset()
		{
			lock (this)
			{
				Result = Double.NaN;
			}
		}

		public virtual bool SetResult(double newValue)
		{
			lock (this)
			{
				// Stored; GetResult returns it when there is no function.
				Result = newValue;
				return false;
			}
		}
		
		/// <summary> Returns result.
		/// 
		/// </summary>
		/* @preliminary */
		public virtual double GetResult()
		{
			lock (this)
			{
				// Each read recomputes the result from the function when there is one; without one,
				// the value last passed to SetResult is returned.
				if (M_function != null)
				{
					Result = M_function.ComputeValue();
				}
				return Result;
			}
		}
		
		public virtual bool IsReset()
		{
			// This holder never reports itself as reset.
			return false;
		}
	}
}
