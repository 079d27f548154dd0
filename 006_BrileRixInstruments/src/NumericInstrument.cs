using System;
using BrileRix.Xmlaccess;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Instruments;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Instruments 
{
	/// <summary> The base class for the standard set of numeric instruments.  Generally,
	/// these are instruments that use double as their SDE representation.
	/// Successfully invoked methods return additional values:
	/// <pre>
	/// name       type   default  description
	/// maximum    double NaN      The maximum double value of this instrument.
	/// minimum    double NaN      The minimum double value of this instrument.
	/// maxLimit   double NaN      The maximum value of this instrument considered natural.
	/// minLimit   double NaN      The minimum value of this instrument considered natural.
	/// </pre>
	/// When out of bounds occur, the state will return as "aboveMaximum/belowMimimum"
	/// This can only be initially configured or modified at runtime through the
	/// setter/getter properties of this class.
	/// 
	/// </summary>
	public abstract class NumericInstrument : Instrument 
	{
		
		/// <summary> The state that indicates that this instrument's value is above
		/// a configured maximum
		/// </summary>
		public const String ALARM_ABOVE_MAXIMUM = "aboveMaximum";
		
		/// <summary> The state that indicates that this instrument's value is below
		/// a configured minimum
		/// </summary>
		public const String ALARM_BELOW_MINIMUM = "belowMinimum";
		
		/// <summary>
		/// Text callback for the "maximum" element; one instance is created lazily per instrument
		/// by GetCallback and then reused.
		/// </summary>
		private sealed class MaxGetter : BrileRix.Xmlaccess.Intrinsics.TextCallback
		{
			private void  InitBlock(NumericInstrument enclosingInstrument)
			{
				this.enclosingInstrument = enclosingInstrument;
			}

			/// <summary> Invoked when the text of the element is needed.</summary>	
			public String ReturnText()
			{
				// A non-null state text takes the place of the number, so a query never sees a
				// maximum that does not stand for a valid reading.
				String state = enclosingInstrument.StateAsValue(true);
				// GetMaximum already switches to the frozen maximum when the instrument is frozen,
				// so no separate frozen check is needed here.
				return state == null?BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(enclosingInstrument.GetMaximum()):state;
			}

			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			private NumericInstrument enclosingInstrument;
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			internal MaxGetter(NumericInstrument enclosingInstrument)
			{
				InitBlock(enclosingInstrument);
			}
		}
		
		/// <summary>
		/// Text callback for the "minimum" element; it mirrors MaxGetter and is likewise cached by
		/// GetCallback.
		/// </summary>
		private sealed class MinGetter : BrileRix.Xmlaccess.Intrinsics.TextCallback
		{
			private void  InitBlock(NumericInstrument enclosingInstrument)
			{
				this.enclosingInstrument = enclosingInstrument;
			}

			/// <summary> Invoked when the text of the element is needed.</summary>	
			public String ReturnText()
			{
				String state = enclosingInstrument.StateAsValue(true);
				// The state text wins over the number here as well, keeping minimum and maximum
				// consistent in what they report.
				return state == null?BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(enclosingInstrument.GetMinimum()):state;
			}

			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			private NumericInstrument enclosingInstrument;
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			internal MinGetter(NumericInstrument enclosingInstrument)
			{
				InitBlock(enclosingInstrument);
			}
		}
		
		/// <summary>
		/// Text callback for "maxLimit"; a limit is configuration rather than a measurement, so it
		/// is always formatted and never replaced by state text.
		/// </summary>
		private sealed class MaxLimitGetter : BrileRix.Xmlaccess.Intrinsics.TextCallback
		{
			private void  InitBlock(NumericInstrument enclosingInstrument)
			{
				this.enclosingInstrument = enclosingInstrument;
			}

			/// <summary> Invoked when the text of the element is needed.</summary>	
			public String ReturnText()
			{
				// An unset limit is NaN, and that NaN is passed to the formatter as it is.
				return BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(enclosingInstrument.GetMaxLimit());
			}

			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			private NumericInstrument enclosingInstrument;
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			internal MaxLimitGetter(NumericInstrument enclosingInstrument)
			{
				InitBlock(enclosingInstrument);
			}
		}
		
		/// <summary>
		/// Text callback for "minLimit"; like MaxLimitGetter, it always reports the number and
		/// never the state.
		/// </summary>
		private sealed class MinLimitGetter : BrileRix.Xmlaccess.Intrinsics.TextCallback
		{
			private void  InitBlock(NumericInstrument enclosingInstrument)
			{
				this.enclosingInstrument = enclosingInstrument;
			}

			/// <summary> Invoked when the text of the element is needed.</summary>	
			public String ReturnText()
			{
				return BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(enclosingInstrument.GetMinLimit());
			}

			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			private NumericInstrument enclosingInstrument;
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			internal MinLimitGetter(NumericInstrument enclosingInstrument)
			{
				InitBlock(enclosingInstrument);
			}
		}
		/// <summary>
		/// Local class name, kept alongside the qualified CLASS_NAME below.
		/// </summary>
		private const String CLASS_LOCAL = "NumericInstrument";
		private static readonly String CLASS_NAME = ("com.brilerix.util.instruments" + 
			"." + ("NumericInstrument"));
		/// <summary>
		/// Set once in the static constructor from Package.Errors and used to build the log text
		/// when a frozen value fails to parse.
		/// </summary>
		private static BrileRix.Util.Text.TextManager Errors;
		
		/// <summary> The maximum value at which an alarm event should occur.</summary>
		protected internal double MaxLimit;
		
		/// <summary> The minimum value at which an alarm event should occur.</summary>
		protected internal double MinLimit;
		
		/// <summary> An SDE getter for the value of the maximum.</summary>
		private MaxGetter MaxGetterFld = null;
		
		/// <summary> An SDE getter for the value of the minimum.</summary>
		private MinGetter MinGetterFld = null;
		
		/// <summary> An SDE getter for the value of the maximum.</summary>
		private MaxLimitGetter MaxLimitGetterFld = null;
		
		/// <summary> An SDE getter for the value of the minimum.</summary>
		private MinLimitGetter MinLimitGetterFld = null;
		
		/// <summary> Flags whether the initial value has been set.</summary>
		protected internal bool M_hasInitialValue = false;
		
		/// <summary> The initial value of this instrument.</summary>
		protected internal double M_initialValue = 0.0;
		
		/// <summary> The maximum reported while this instrument is frozen.</summary>
		private double M_frozenMaximum;
		
		/// <summary> The minimum reported while this instrument is frozen.</summary>
		private double M_frozenMinimum;
		
		/// <summary>
		/// Value definitions for the "numeric" type: maximum and minimum are passed true and the
		/// two limits false, so the limits are described differently from the measured values.
		/// </summary>
		private static readonly InstrumentValue[] ValueDefs = new InstrumentValue[] {new InstrumentValue("maximum", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof(NumericInstrument)), new InstrumentValue("minimum", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof(NumericInstrument)), new InstrumentValue("maxLimit", InstrumentValue.JAVA_TYPE_DOUBLE, false, typeof(NumericInstrument)), new InstrumentValue("minLimit", InstrumentValue.JAVA_TYPE_DOUBLE, false, typeof(NumericInstrument))};
		
		/// <summary>
		/// The two alarm states registered with this type; DoCheckAllAlarms in subclasses returns
		/// one of them, or an empty string for no alarm.
		/// </summary>
		private static readonly String[] AlarmStates = new String[] {NumericInstrument.ALARM_ABOVE_MAXIMUM, NumericInstrument.ALARM_BELOW_MINIMUM};
		
		/// <summary> Internal use of the "aboveMaximum" state without object creation.</summary>
		protected internal const String AboveMax = NumericInstrument.ALARM_ABOVE_MAXIMUM;
		
		/// <summary> Internal use of the "belowMinimum" state without object creation.</summary>
		protected internal const String BelowMin = NumericInstrument.ALARM_BELOW_MINIMUM;
		
		/// <summary> Object instrument constructor.  See the base instrument class for more details.
		/// </summary>
		/// <exception cref=""> DataException If this instrument cannot be located in the database.
		/// </exception>
		public NumericInstrument(String name, String description, Instrument existing):base(name, description, existing)
		{
            // The limits must start as NaN, meaning no limit, or a new instrument could raise an
            // alarm before any limit has been configured.
            _AP_Init();
        }

		/// <summary> Indexed instrument constructor.  See the base instrument class for more
		/// details.
		/// </summary>
		/// <exception cref=""> NotFoundException If this instrument cannot be located in
		/// the database.
		/// </exception>
		public NumericInstrument(String name, String description, Instrument existing, String[] indexNames):this(name, description, existing, new InstrumentIndices(indexNames))
		{
		}
		
		/// <summary> Indexed details.  See the base instrument class for more details.
		/// </summary>
		/// <exception cref=""> NotFoundException If this instrument cannot be located in
		/// the database.
		/// 
		/// </exception>
		public NumericInstrument(String name, String description, Instrument existing, InstrumentIndices indices):this(name, description, existing, new InstrumentIndices[]{indices})
		{
		}
		
		/// <summary> Multiple indexed instrument constructor.  See the base instrument
		/// class for more details.
		/// </summary>
		/// <exception cref=""> NotFoundException If this instrument cannot be located in
		/// the database.
		/// 
		/// </exception>
		public NumericInstrument(String name, String description, Instrument existing, InstrumentIndices[] indexValueSet):base(name, description, existing, indexValueSet)
		{
            // Runs for the multi-index path as well, so every constructor chain leaves the limits
            // as NaN.
            _AP_Init();
		}
		
		/// <summary> Called by Instrument to create the type information.  Must be overriden
		/// by subclasses that implement abstract types.</summary>
		protected internal override InstrumentType CreateInstrumentType()
		{
			// The type description is built once and shared; later calls return the registered
			// instance instead of building another.
			InstrumentType type = Instrument.GetInstrumentType(typeof(NumericInstrument));
			if (type == null)
			{
				InstrumentType foundation = base.CreateInstrumentType();
				// The trailing true is passed here and in MultiNumericInstrument, but false by the
				// concrete Amount type.
				type = new InstrumentType(typeof(NumericInstrument), "numeric", ValueDefs, null, null, null, AlarmStates, foundation, true);
			}
			
			return type;
		}
		
		/// <summary>
		/// Parses the frozen text once and uses it for both frozen maximum and minimum, so a frozen
		/// instrument reports one value for both.
		/// </summary>
		protected internal override bool SetFrozenValue(String value)
		{
			double numberValue;
			try
			{
				numberValue = ParseDouble(value);
			}
			catch (System.FormatException exception)
			{
				// An unparsable frozen value is logged only at FINE level and reported as false;
				// the previous frozen values stay in place.
				if (Instrument.M_instrumentLogger.IsLoggable(BrileRix.Logging.Level.FINE))
				{
					Instrument.M_instrumentLogger.Log(BrileRix.Logging.Level.FINE, Errors.GetText("error-freezing-inst", GetName(), value));
				}
				
				return false;
			}
			
			// Both are assigned only after a successful parse, so a failure never leaves one
			// updated and the other stale.
			M_frozenMinimum = M_frozenMaximum = numberValue;
			return true;
		}
		
		/// <summary>
		/// Passes the call to the member instrument selected by indices; FindInstrument decides
		/// what happens when no member matches.
		/// </summary>
		protected internal override bool SetFrozenValue(InstrumentIndices indices, String value)
		{
			Instrument inst = FindInstrument(indices);
			return inst.SetFrozenValue(value);
		}
		
		/// <summary> Sub-class hook for setting the initial value in this instrument object.
		/// </summary>
		/// <param name="value">The string setting for this instrument's initial value</param>
		protected internal override bool DoSetInitialValue(String value)
		{
			// Stays true for empty or NaN input; only text that cannot be parsed makes the result
			// false.
			bool wasSet = true;
			
			double doubleValue;
			// An empty string clears the initial value instead of counting as bad input.
			if (value.Length == 0)
			{
				//We don't have an initial value.
				M_hasInitialValue = false;
			}
			else
			{
				try
				{
					doubleValue = ParseDouble(value);
					// "NaN" parses without error but is treated like an empty value: the call
					// succeeds and there is no initial value.
					if (JDouble.IsNaN(doubleValue))
					{
						M_hasInitialValue = false;
					}
					else
					{
						M_hasInitialValue = true;
						M_initialValue = doubleValue;
					}
				}
				catch (System.FormatException fe)
				{
					// On a parse failure both M_hasInitialValue and M_initialValue keep their
					// previous contents.
					wasSet = false;
				}
			}
			
			return wasSet;
		}
		
		/// <summary> This should only be used to set the maximum and minimum from XML
		/// configuration or in rare cases from a Java configuration object
		/// through -jmx.
		/// </summary>
		public virtual void  ForceSetMaxMin(String newMax, String newMin)
		{
			((NumericValues) GetValues()).ForceSetMaxMin(ParseDouble(newMax), ParseDouble(newMin));
		}
		
		/// <summary> Returns the double value of the maximum when frozen.
		/// </summary>
		/// <returns> The frozen maximum value.
		/// </returns>
		protected internal virtual double GetFrozenMaximum()
		{
			// Meaningful only after a successful SetFrozenValue; before that it holds the default
			// of 0.0.
			return M_frozenMaximum;
		}
		
		/// <summary> Returns the double value of the maximum when frozen from the
		/// indexed instrument at the specified set of index values.
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the maximum from.
		/// </param>
		/// <returns> The frozen maximum value.
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		protected internal virtual double GetFrozenMaximum(InstrumentIndices indexValues)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			return ind.GetFrozenMaximum();
		}
		
		/// <summary> Returns the double value of the maximum.
		/// 
		/// </summary>
		/// <returns> The maximum.
		/// </returns>
		public virtual double GetMaximum()
		{
			// While frozen, the configured frozen value takes the place of the tracked maximum.
			if (GetStateCode() == Instrument.STATE_FROZEN)
			{
				return M_frozenMaximum;
			}
			
			// The cast assumes that every subclass's GetValues returns a NumericValues.
			return ((NumericValues) GetValues()).GetMaximum();
		}
		
		/// <summary> Returns the double value of the maximum from the indexed instrument
		/// at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the maximum from.
		/// </param>
		/// <returns> The maximum value.
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual double GetMaximum(InstrumentIndices indexValues)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			return ind.GetMaximum();
		}
		
		/// <summary> Returns the double value of the minimum.
		/// 
		/// </summary>
		/// <returns> The minimum.
		/// </returns>
		public virtual double GetMinimum()
		{
			if (GetStateCode() == Instrument.STATE_FROZEN)
			{
				return M_frozenMinimum;
			}
			
			return ((NumericValues) GetValues()).GetMinimum();
		}
		
		/// <summary> Returns the double value of the minimum from the indexed instrument
		/// at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the minimum from.
		/// </param>
		/// <returns> The minimum value.
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual double GetMinimum(InstrumentIndices indexValues)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			return ind.GetMinimum();
		}
		
		/// <summary> Sets the numerical limits defined for an actual value of a numeric instrument</summary>
		protected internal virtual void  SetConfigurableValue(NumericInstrument inst)
		{
			// Copies this instrument's limits onto inst, for example so that a member of an
			// indexed set inherits the limits of its template.
			base.SetConfigurableValue(inst);
			inst.SetMaxLimit(MaxLimit);
			inst.SetMinLimit(MinLimit);
		}
		
		/// <summary> Sets the maximum "natural" value of this instrument.  Setting the value
		/// to NAN will represent no definitive maximum.</summary>
		/// <param name="limit">The new maximum double limit of this instrument.
		/// </param>
		public virtual void  SetMaxLimit(double limit)
		{
			// The limits are read and written under the instrument lock so that text getters and
			// alarm checks on other threads see whole values.
			lock(this)
			{
				MaxLimit = limit;
			}
		}
		
		/// <summary> Sets the maximum "natural" value of an instrument that belongs to an
		/// indexed set of instruments.
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the maximum limit from.
		/// </param>
		/// <param name="limit">The new maximum double limit.
		/// </param>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual void  SetMaxLimit(InstrumentIndices indexValues, double limit)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			ind.SetMaxLimit(limit);
		}
		
		/// <summary> Handles the getting of the maxLimit property by asking the superclass.</summary>
		public virtual String Get_maxLimit()
		{
			lock(this)
			{
				// NaN, meaning no limit, is turned into text by JDouble's formatting.
				return JDouble.ToString(MaxLimit);
			}
		}
		
		/// <summary> Handles the getting of the maxLimit property by asking the indexed
		/// instrument at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the maximum limit from.
		/// </param>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual String GetmaxLimit(InstrumentIndices indexValues)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			return ind.Get_maxLimit();
		}
		
		/// <summary> Handles the setting of the maxLimit property.</summary>
		public virtual void  Set_maxLimit(String limit)
		{
			// For an indexed instrument with members, the text is pushed to every member first and
			// then applied to this instrument, so the template and its members stay alike.
			if (IsAnIndexedInstrument() && HasMemberInstances())
			{
				SetallmaxLimit(limit);
			}
			
			// ParseDouble throws on text it cannot parse; when members exist they may already have
			// been updated by then.
			SetMaxLimit(ParseDouble(limit));
		}
		
		/// <summary> Handles the setting of maxLimit on all indexed instruments.</summary>
		private void  SetallmaxLimit(String limit)
		{
			// Each member gets Set_maxLimit, which repeats this check for that member's own
			// members.
			if (IsAnIndexedInstrument() && HasMemberInstances())
			{
				for (IJIterator instIter = GetMemberInstances().Values().Iterator(); instIter.HasNext(); )
				{
					NumericInstrument inst = (NumericInstrument) instIter.Next();
					inst.Set_maxLimit(limit);
				}
			}
		}
		
		/// <summary> Handles the setting of the maxLimit property by setting the indexed
		/// instrument at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the maximum limit from.
		/// </param>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual void  SetmaxLimit(InstrumentIndices indexValues, String limit)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			ind.Set_maxLimit(limit);
		}
		
		/// <summary> Returns the double value of the maximum limit.
		/// 
		/// </summary>
		/// <returns> The maximum limit.
		/// </returns>
		public virtual double GetMaxLimit()
		{
			lock(this)
			{
				return MaxLimit;
			}
		}
		
		/// <summary> Returns the double value of the maximum limit from the indexed
		/// instrument at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the maximum limit from.
		/// </param>
		/// <returns> The maximum limit value.
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual double GetMaxLimit(InstrumentIndices indexValues)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			return ind.GetMaxLimit();
		}
		
		/// <summary> Sets the minimum "natural" value of this instrument.</summary>
		/// <param name="limit">The new minimum double limit of this instrument.
		/// </param>
		public virtual void  SetMinLimit(double limit)
		{
			lock(this)
			{
				MinLimit = limit;
			}
		}
		
		/// <summary> Sets the minimum "natural" value of an instrument that belongs to an
		/// indexed set of instruments.
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the minimum limit from.
		/// </param>
		/// <param name="limit">The new minimum double limit.
		/// 
		/// </param>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual void  SetMinLimit(InstrumentIndices indexValues, double limit)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			ind.SetMinLimit(limit);
		}
		
		/// <summary> Handles the getting of the minLimit property by asking the superclass.</summary>
		public virtual String Get_minLimit()
		{
			lock(this)
			{
				return JDouble.ToString(MinLimit);
			}
		}
		
		/// <summary> Handles the getting of the minLimit property by asking the indexed
		/// instrument at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the minimum limit from.
		/// </param>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual String GetminLimit(InstrumentIndices indexValues)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			return ind.Get_minLimit();
		}
		
		/// <summary> Handles the setting of the minLimit property.</summary>
		public virtual void  Set_minLimit(String limit)
		{
			// Same order as Set_maxLimit: members first, then this instrument.
			if (IsAnIndexedInstrument() && HasMemberInstances())
			{
				SetallminLimit(limit);
			}
			
			SetMinLimit(ParseDouble(limit));
		}
		
		/// <summary> Handles the setting of minLimit on all indexed instruments.</summary>
		private void  SetallminLimit(String limit)
		{
			if (IsAnIndexedInstrument() && HasMemberInstances())
			{
				for (IJIterator instIter = GetMemberInstances().Values().Iterator(); instIter.HasNext(); )
				{
					NumericInstrument inst = (NumericInstrument) instIter.Next();
					inst.Set_minLimit(limit);
				}
			}
		}
		
		/// <summary> Handles the setting of the minLimit property by setting the indexed
		/// instrument at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the minimum limit from.
		/// </param>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual void  SetminLimit(InstrumentIndices indexValues, String limit)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			ind.Set_minLimit(limit);
		}
		
		/// <summary> Returns the double value of the minimum limit.
		/// 
		/// </summary>
		/// <returns> The minimum limit.
		/// </returns>
		/// <seealso cref="GetminLimit(InstrumentIndices)">
		/// </seealso>
		public virtual double GetMinLimit()
		{
			lock(this)
			{
				return MinLimit;
			}
		}
		
		/// <summary> Returns the double value of the minimum limit from the indexed
		/// instrument at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the minimum limit from.
		/// 
		/// </param>
		/// <returns> the double value of the minimum limit from the indexed
		/// instrument.
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual double GetMinLimit(InstrumentIndices indexValues)
		{
			NumericInstrument ind = (NumericInstrument) FindInstrument(indexValues);
			return ind.GetMinLimit();
		}
		
		/// <summary> Utility method to convert a string into a non-NaN double.  This method
		/// trims out any white space and can convert "NaN" into the value
		/// DOUBLE.NaN.
		/// </summary>
		/// <exception cref=""> NumberFormatException
		/// </exception>
		public static double ParseDouble(String str)
		{
			//Get rid of any white space.
			str = str.Trim();
			
			// "NaN" is matched exactly after trimming, so " NaN " gives NaN while "nan" is left to
			// JDouble.ParseDouble.
			return "NaN".Equals(str)?System.Double.NaN:JDouble.ParseDouble(str);
		}
		
		/// <summary> Since this instrument is a numeric type, we return back
		/// the maximum, minimum, maxLimit and the minLimit values.</summary>
		/// <param name="name">The name of the element to get text callback for.
		/// </param>
		/// <returns> An object that can return a string for the callback.
		/// </returns>
		public override BrileRix.Xmlaccess.Intrinsics.TextCallback GetCallback(String name)
		{
			// Each name maps to one lazily created callback; names this class does not handle go
			// to the base class.
			if (name.Equals("maxLimit"))
			{
				// Creation happens under the lock so concurrent callers share one getter, and the
				// field is returned after the lock is released.
				lock(this)
				{
					if (MaxLimitGetterFld == null)
					{
						MaxLimitGetterFld = new MaxLimitGetter(this);
					}
				}
				
				return MaxLimitGetterFld;
			}
			else if (name.Equals("minLimit"))
			{
				lock(this)
				{
					if (MinLimitGetterFld == null)
					{
						MinLimitGetterFld = new MinLimitGetter(this);
					}
				}
				
				return MinLimitGetterFld;
			}
			else if (name.Equals("maximum"))
			{
				lock(this)
				{
					if (MaxGetterFld == null)
					{
						MaxGetterFld = new MaxGetter(this);
					}
				}
				
				return MaxGetterFld;
			}
			else if (name.Equals("minimum"))
			{
				lock(this)
				{
					if (MinGetterFld == null)
					{
						MinGetterFld = new MinGetter(this);
					}
				}
				
				return MinGetterFld;
			}
			
			return base.GetCallback(name);
		}

        /// <summary>
        /// Shared setup for the constructors: no limits and no initial value.
        /// </summary>
        private void _AP_Init()
		{			
			MaxLimit = System.Double.NaN;
			MinLimit = System.Double.NaN;
 	        M_hasInitialValue = false;
		}

        /// <summary>
        /// Errors is taken from the package in the static constructor, so it is ready before any
        /// instance can log.
        /// </summary>
        static NumericInstrument()
        {
            Errors = Package.Errors;
        }
	}
}
