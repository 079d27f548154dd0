/*
 * Static helpers for arrays: null-aware element-by-element equality for int and string arrays,
 * range filling through Array.SetValue, and AsList, which wraps an array in a fixed-size list
 * view. The view reads and writes the array in place, so a change made through either one shows in
 * the other. Calls that would add or remove an element through the view throw
 * NotSupportedException, because FixedArrayList inherits those operations from BaseList unchanged.
 */
using System;

namespace BrileRix.Framework.Util {
	public class Arrays {
		private Arrays() {
		}
		
		public static IJList AsList(Object[] arr) {
			return new FixedArrayList(arr);
		}

		/// <summary>
		/// Two nulls are equal and a single null is not; otherwise the lengths must match and each
		/// pair of ints must be equal.
		/// </summary>
		public static bool IntEquals(int[] left, int[] right) {
			if (right == null) {
				if (left == null) return true;
				return false;
			}
			
			if (left == null) return false;

			if (!(right.Length == left.Length)) return false;
			
			for(int i=0; i<left.Length; i++) {
				if (!(left[i]==right[i])) return false;
			}
			return true;
		}

		public static bool StringEquals(string[] left, string[] right) {
			if (right == null) {
				if (left == null) return true;
				return false;
			}
			
			if (left == null) return false;

			if (!(right.Length == left.Length)) return false;
			
			for(int i=0; i<left.Length; i++) {
				// A null slot matches only a null slot; other slots compare with Equals, so
				// content decides rather than reference.
				if (left[i]==null) {
					if (right[i]==null) continue;
					else return false;
				}
					
				if (!(left[i].Equals(right[i]))) return false;
			}
			return true;
		}

		public static void Fill(Array arr, Object val) {
			Fill(arr, 0, arr.Length, val);
		}
		
		/// <summary>
		/// Fills indices from up to but not including to; SetValue throws if val cannot be stored
		/// in the array's element type.
		/// </summary>
		public static void Fill(Array arr, int from, int to, Object val) {
			for(int i=from; i<to; i++) {
				arr.SetValue(val, i);
			}
		}
	
		private class FixedArrayList : BaseList {
			private Array arr;
			
			internal FixedArrayList(Array arr) {
				this.arr=arr;
			}

			public override Object Get(int i) {
				return arr.GetValue(i);
			}

			public override Object Set(int i, Object elm) {
				Object val = arr.GetValue(i);
				arr.SetValue(elm, i);
				return val;
			}

			public override int Size() {
				return arr.Length;
			}
		}
	}
}
