/*
 * A list that accepts only DataHolder elements and reports each element that leaves it to the
 * owning holder through Removed(element, false). Every add path type-checks its elements first; a
 * rejected element is logged with a text naming the property, the owner's class, and the value's
 * type and text, then thrown as DataHolderException. Removal paths notify the owner for each
 * element dropped, and RemoveAll and RetainAll are refused outright. The owner and property used
 * for these calls come from the two-argument constructor.
 */
using System;
using BrileRix.Util.Text;
using BrileRix.DataStore.Util;
using BrileRix.Logging;

namespace BrileRix.DataStore.Data {
	[Serializable()]
	public class DataHoldersImpl : BrileRix.Framework.Util.JArrayList {
		#region 1.4 Fields
		private static readonly String
			CLASS_NAME = Data.Package.NAME + ".DataHoldersImpl";
		private static readonly TextManager
			TxtMgr = Data.Package.Errors;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		#endregion

		#region State
		/// <summary>
		/// Holder that owns this list; it is notified of removed elements and named in error texts.
		/// </summary>
		private DataHolder _arrayHolder;
		/// <summary>
		/// Property under which the owner stores this list; used only to name it in error texts.
		/// </summary>
		private DataHolderProperty _holderProperty;
		#endregion
		#region Construction & Initialization
		public DataHoldersImpl(int initialCapacity) : base(initialCapacity) {
		}
		//<init>()
		public DataHoldersImpl() : base() {
		}
		//<init>(IJCollection)
		public DataHoldersImpl(BrileRix.Framework.Util.IJCollection c) : base(c) {
		}
		//<init>(DataHolder, DataHolderProperty)
		public DataHoldersImpl(DataHolder dh, DataHolderProperty dhp) {
			_arrayHolder = dh;
			_holderProperty = dhp;
		}
		#endregion


		#region java.util.ArrayList implementation
		public override void TrimToSize() {
			base.TrimToSize();
		}

		public override object Set(int index, object element) {
			object old = Get(index);
			// A null old element causes no notification; a non-null one must be a DataHolder or
			// the check throws.
			if (old != null) _arrayHolder.Removed(CheckObjectType(old), false);
			CheckObjectType(element);
			return base.Set(index, element);
		}

		public override bool Add(object o) {
			CheckObjectType(o);
			return base.Add(o);
		}

		public override void Add(int index, object element) {
			CheckObjectType(element);
			base.Add(index, element);
		}

		public override Object Remove(int index) {
  			DataHolder element = GetDataHolder(index);
			// The owner is notified before the element is taken out of the list.
			_arrayHolder.Removed(element, false);
			return base.Remove(index);
		}

		public override bool Remove(object o) {
			bool ret = base.Remove(o);
			// Only a successful removal notifies the owner, so removing an absent object does
			// nothing.
			if (ret) _arrayHolder.Removed(CheckObjectType(o), false);
			return ret;
		}

		public override bool RemoveAll(BrileRix.Framework.Util.IJCollection c) {
			// Bulk removal by collection is refused, leaving Remove, Clear and RemoveRange as the
			// removal paths.
			throw new System.NotSupportedException();
		}

		public override bool RetainAll(BrileRix.Framework.Util.IJCollection c) {
			throw new System.NotSupportedException();
		}

		private DataHolder GetDataHolder(int index) {
			return CheckObjectType(Get(index));
		}
		/// <summary>
		/// Returns o cast to DataHolder; null passes through unchanged, and any other type is
		/// logged and rejected with DataHolderException.
		/// </summary>
		private DataHolder CheckObjectType(object o) {
			if (o != null && ! (o is DataHolder)) {
				string cl = o != null ? o.GetType().FullName : "null";
				string str = o != null ? o.ToString() : "null";
				String err =
					TxtMgr.GetText(
						       "not-a-data-holder-err",
						       _holderProperty.GetName(),
						       _arrayHolder.GetDataHolderClass().GetName(),
						       cl,
						       str);
				TraceHelper.Error(Logger, err);
				throw new DataHolderException(err);
			}
			return (DataHolder) o;
		}
		public override void Clear() {
			// Each element is reported before base.Clear empties the list; a null element is
			// passed on as null.
			for (int i = 0; i < Size(); i++) {
				_arrayHolder.Removed(GetDataHolder(i), false);
			}
			base.Clear();
		}

		public override bool AddAll(BrileRix.Framework.Util.IJCollection c) {
			// Every element is checked before any is added, so one bad element rejects the whole
			// batch and leaves the list unchanged.
			BrileRix.Framework.Util.IJIterator it = c.Iterator();
			while (it.HasNext()) {
				CheckObjectType(it.Next());
			}
			return base.AddAll(c);
		}

		public override bool AddAll(int index, BrileRix.Framework.Util.IJCollection c) {
			BrileRix.Framework.Util.IJIterator it = c.Iterator();
			while (it.HasNext()) {
				CheckObjectType(it.Next());
			}
			return base.AddAll(index, c);
		}

		protected override void RemoveRange(int fromIndex, int toIndex) {
			// Elements in [fromIndex, toIndex) are reported before the range is dropped; for
			// example, 1 and 3 report indexes 1 and 2.
			for (int i = fromIndex; i < toIndex; i++) {
				_arrayHolder.Removed(GetDataHolder(i), false);
			}
			base.RemoveRange(fromIndex, toIndex);
		}

		#endregion
	}
}
