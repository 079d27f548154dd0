/*
 * Keeps per-instance statistics. MultiNumericValues counts non-NaN values and remembers the last
 * one; AverageValues adds a running mean and a sum of squares for a population deviation. Updates
 * take the object's lock.
 */
using System;
using BrileRix.Framework.Lang;

namespace BrileRix.Instruments
{
	internal class MultiNumericValues : AmountValues
	{
		/// <summary>
		/// Counts only non-NaN values; volatile so that GetCount can read it without the lock.
		/// </summary>
		protected internal volatile int Count;

		protected internal double Last;

		public MultiNumericValues()
		{
			Count = 0;
			Last = double.NaN;
		}

		public override void SetInvalid()
		{
			lock (this)
			{
				base.SetInvalid();
				Count = 0;
				Last = double.NaN;
			}
		}

		public override void Reset()
		{
			// Count is cleared but Last keeps its value.
			base.Reset();
			Count = 0;
		}

		protected internal override void NewValue(double value)
		{
			lock (this)
			{
				base.NewValue(value);
				if (!JDouble.IsNaN(value))
					Count++;
				// Last records every value, NaN included, while Count skips NaN.
				Last = value;
			}
		}

		/// <summary> Returns count.</summary>
		/* @preliminary */
		public virtual int GetCount()
		{
			return Count;
		}

		/* @preliminary */
		public virtual double GetLast()
		{
			lock (this)
			{
				return Last;
			}
		}

		/* @preliminary */
		public virtual void ForceSetMultiNumeric(int newCount, double newLast)
		{
			lock (this)
			{
				Count = newCount;
				Last = newLast;
			}
		}
	}

	internal class AverageValues : MultiNumericValues
	{
		private double Average;

		private double SumSquares;

		/// <summary>
		/// True after construction or Reset; false once an amount is processed or a value is set.
		/// </summary>
		private bool M_reset;

		public AverageValues()
		{
			Average = double.NaN;
			SumSquares = 0;
			M_reset = true;
		}

		public override void SetInvalid()
		{
			lock (this)
			{
				base.SetInvalid();
				Average = double.NaN;
				SumSquares = 0;
			}
		}

		public override void Reset()
		{
			lock (this)
			{
				base.Reset();
				Average = double.NaN;
				SumSquares = 0;
				M_reset = true;
			}
		}

		public virtual void Reset(double initVal)
		{
			lock (this)
			{
				// The first processed amount then replaces initVal, because Count is 1 and (amount
				// - initVal)/1 lands exactly on amount.
				Reset();
				Average = initVal;
				M_reset = false;
			}
		}

		public virtual bool ProcessAmount(double amount)
		{
			lock (this)
			{
				// NewValue runs first, so Count already includes this amount when the mean is
				// adjusted.
				NewValue(amount);
				M_reset = false;
				if (!JDouble.IsNaN(amount))
				{
					if (JDouble.IsNaN(Average))
					{
						Average = 0;
					}
					// Incremental mean: amounts 2 then 4 give Average 2, then 2 + (4 - 2)/2 = 3,
					// while SumSquares goes 4 then 20.
					Average += (amount - Average) / Count;
					SumSquares += (amount * amount);
					return true;
				}
				return false;
			}
		}

		/// <summary> Returns average.</summary>
		/* @preliminary */
		public virtual double GetAverage()
		{
			lock (this)
			{
				return Average;
			}
		}

		/// <summary> Returns deviation.</summary>
		/* @preliminary */
		public virtual double GetDeviation()
		{
			lock (this)
			{
				// Population deviation from the sums: for 2 and 4, sqrt(20/2 - 3*3) = 1; with
				// Count and SumSquares both 0 the result is NaN.
				return System.Math.Sqrt(SumSquares / Count - Average * Average);
			}
		}

		/* @preliminary */
		public virtual void ForceSetAverage(double ave, double std)
		{
			lock (this)
			{
				Average = ave;
				// Chosen so that GetDeviation returns std: SumSquares/Count - ave*ave = std*std
				// whenever the count is not zero.
				SumSquares = GetCount() * (ave * ave + std * std);
				M_reset = false;
			}
		}

		public override bool IsReset()
		{
			return M_reset;
		}
	}
}
