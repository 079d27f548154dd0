using System;
using BrileRix.Xmlaccess;
using BrileRix.Instruments;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Instruments 
{
	/// <summary>
	/// Numeric instrument that also reports a count and a last value, kept in a MultiNumericValues
	/// holder.
	/// </summary>
	public abstract class MultiNumericInstrument:NumericInstrument 
	{
		
		private sealed class CountGetter : BrileRix.Xmlaccess.Intrinsics.TextCallback
		{
			private void  InitBlock(MultiNumericInstrument enclosingInstrument)
			{
				this.enclosingInstrument = enclosingInstrument;
			}

			/// <summary> Invoked when the text of the element is needed.</summary>	
			public String ReturnText()
			{
				// A reset instrument reports a count of "0" before the state is looked at, so the
				// reset state is never shown as text here.
				if (enclosingInstrument.GetStateCode() == Instrument.STATE_RESET)
				{
					return "0";
				}
				String state = enclosingInstrument.StateAsValue(true);
				return state == null?BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(enclosingInstrument.GetCount()):state;
			}
			
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			private MultiNumericInstrument enclosingInstrument;
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			internal CountGetter(MultiNumericInstrument enclosingInstrument)
			{
				InitBlock(enclosingInstrument);
			}
		}
		
		private sealed class LastGetter : BrileRix.Xmlaccess.Intrinsics.TextCallback
		{
			private void  InitBlock(MultiNumericInstrument enclosingInstrument)
			{
				this.enclosingInstrument = enclosingInstrument;
			}

			/// <summary> Invoked when the text of the element is needed.</summary>	
			public String ReturnText()
			{
				String state = null;
				double last = enclosingInstrument.GetLast();
				// State text is used only when the instrument is not reset and last is a real
				// number; otherwise the number, possibly NaN, is formatted.
				if (enclosingInstrument.GetStateCode() != Instrument.STATE_RESET && !JDouble.IsNaN(last))
				{
					state = enclosingInstrument.StateAsValue(true);
				}

				return state == null?BrileRix.Xmlaccess.Intrinsics.XPathFormatter.FormatAsText(last):state;
			}
			
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			private MultiNumericInstrument enclosingInstrument;
			//UPGRADE_NOTE: The initialization of  'enclosingInstrument' was moved to method 'InitBlock'. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1005_cs"'
			internal LastGetter(MultiNumericInstrument enclosingInstrument)
			{
				InitBlock(enclosingInstrument);
			}
		}
		
		/// <summary>
		/// While frozen the count is always 1, matching the single frozen reading.
		/// </summary>
		private static int FROZEN_COUNT = 1;
		/// <summary>
		/// Both count and last are declared as doubles, though GetCount returns an int.
		/// </summary>
		private static readonly InstrumentValue[] ValueDefs = new InstrumentValue[] {new InstrumentValue("count", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof(MultiNumericInstrument)), new InstrumentValue("last", InstrumentValue.JAVA_TYPE_DOUBLE, true, typeof(MultiNumericInstrument))};
		
		/// <summary> An SDE getter for the count value.</summary>
		private CountGetter CountGetterFld = null;
		
		/// <summary> An SDE getter for the last value.</summary>
		private LastGetter LastGetterFld = null;
		
		public MultiNumericInstrument(String name, String description, Instrument existing):base(name, description, existing)
		{
		}
		
		/// <summary> Indexed instrument constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public MultiNumericInstrument(String name, String description, Instrument existing, InstrumentIndices indices):base(name, description, existing, indices)
		{
		}
		
		/// <summary> Indexed instrument constructor.
		/// 
		/// </summary>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public MultiNumericInstrument(String name, String description, Instrument existing, InstrumentIndices[] indexValueSet):base(name, description, existing, indexValueSet)
		{
		}
		
		/// <summary> Called by Instrument to create the type information.  Must be overriden
		/// by subclasses that implement abstract types.</summary>
		protected internal override InstrumentType CreateInstrumentType()
		{
			InstrumentType type = Instrument.GetInstrumentType(typeof(MultiNumericInstrument));
			if (type == null)
			{
				InstrumentType foundation = base.CreateInstrumentType();
				type = new InstrumentType(typeof(MultiNumericInstrument), "multinumeric", ValueDefs, null, null, null, null, foundation, true);
			}
			
			return type;
		}
		
		protected internal override bool SetFrozenValue(String value)
		{
			// Overrides that simply defer to the numeric base class, which sets the frozen max and
			// min.
			return base.SetFrozenValue(value);
		}
		
		protected internal override bool SetFrozenValue(InstrumentIndices indexValues, String value)
		{
			return base.SetFrozenValue(indexValues, value);
		}
		
		/// <summary> Returns the count of the values.
		/// 
		/// </summary>
		/// <returns> The count.
		/// </returns>
		public virtual int GetCount()
		{
			if (GetStateCode() == Instrument.STATE_FROZEN)
			{
				return FROZEN_COUNT;
			}
			
			// The cast assumes that subclasses keep a MultiNumericValues holder.
			return ((MultiNumericValues) GetValues()).GetCount();
		}
		
		/// <summary> Returns the count of the values from the indexed instrument
		/// at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the count from.
		/// </param>
		/// <returns> The count.
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual int GetCount(InstrumentIndices indexValues)
		{
			MultiNumericInstrument ind = (MultiNumericInstrument) FindInstrument(indexValues);
			return ind.GetCount();
		}
		
		/// <summary> Returns the double value of the last measurement taken.
		/// 
		/// </summary>
		/// <returns> The last measurement.
		/// </returns>
		public virtual double GetLast()
		{
			if (GetStateCode() == Instrument.STATE_FROZEN)
			{
				// While frozen, last is the frozen value, which is held as the frozen maximum.
				return GetFrozenMaximum();
			}
			
			return ((MultiNumericValues) GetValues()).GetLast();
		}
		
		/// <summary> Returns the double value of the last measurement taken from the
		/// indexed instrument at the specified set of index values.
		/// 
		/// </summary>
		/// <param name="indexValues">The instrument's index values identifying which
		/// indexed instrument to get the last value from.
		/// </param>
		/// <returns> The last measurement.
		/// </returns>
		/// <seealso cref="InstrumentIndices">
		/// </seealso>
		public virtual double GetLast(InstrumentIndices indexValues)
		{
			MultiNumericInstrument ind = (MultiNumericInstrument) FindInstrument(indexValues);
			return ind.GetLast();
		}
		
		/// <summary> This should only be used to set the count and last value from XML
		/// configuration or in rare cases from a Java configuration object
		/// through -jmx.
		/// </summary>
		public virtual void  ForceSetMultiNumeric(String newCount, String newLast)
		{
			((MultiNumericValues) GetValues()).ForceSetMultiNumeric(JInteger.ParseInt(newCount),
                                                    ParseDouble(newLast));
		}
		
		/// <summary> Since this instrument is a multi-numeric type, we return back
		/// the count and last values.</summary>
		/// <param name="name">The name of the element to get text callback for.
		/// </param>
		/// <returns> An object that can return a string for the callback.
		/// </returns>
		/// <seealso cref="BrileRix.Xmlaccess.Intrinsics.TextCallback">
		/// </seealso>
		public override BrileRix.Xmlaccess.Intrinsics.TextCallback GetCallback(String name)
		{
			// Count and last are served here; all other names fall through to the numeric base
			// class.
			if (name.Equals("count"))
			{
				lock(this)
				{
					if (CountGetterFld == null)
					{
						CountGetterFld = new CountGetter(this);
					}
				}
				
				return CountGetterFld;
			}
			else if (name.Equals("last"))
			{
				lock(this)
				{
					if (LastGetterFld == null)
					{
						LastGetterFld = new LastGetter(this);
					}
				}
				
				return LastGetterFld;
			}
			
			return base.GetCallback(name);
		}
	}
}
