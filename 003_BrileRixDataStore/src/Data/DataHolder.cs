/*
 * Abstract base for a record of named values that subclasses read, write and track for changes.
 * The base itself keeps only a persistence flag with one step of undo, a timestamp and a proxy
 * flag. Subclasses supply typed access, repeating elements, change lists and dumping. Persisted
 * ties the two halves together: it sets the flag through SetPersistent and then resets the
 * subclass's change lists through the abstract setters.
 */
namespace BrileRix.DataStore.Data
{
	using System;
	using BrileRix.Framework.Util;

	public abstract class DataHolder
	{
		private bool _isPersistent;
		/// <summary>
		/// Value of _isPersistent just before the latest SetPersistent call, so only one level of
		/// undo is kept.
		/// </summary>
		private bool _wasPersistent;
		private long _timestamp;

		private bool _isProxy;

		/// <summary>
		/// A new holder starts non-persistent with timestamp 0, and _wasPersistent defaults to
		/// false.
		/// </summary>
		public DataHolder(bool isProxy)
		{
			_isProxy = isProxy;
            _isPersistent = false;
			_timestamp = 0L;
		}

		public abstract DataHolderClass GetDataHolderClass();

		public virtual bool IsProxy()
		{
			return _isProxy;
		}

		public virtual bool IsPersistent()
		{
			return _isPersistent;
		}

		public virtual void SetPersistent(bool isPersistent)
		{
            // The old value must be saved before it is overwritten so RevertPersistentState can
            // restore it: false, then SetPersistent(true), then Revert gives false again, and a
            // second Revert also gives false.
            _wasPersistent = _isPersistent;
			_isPersistent = isPersistent;
		}

        public virtual void RevertPersistentState()
        {
            _isPersistent = _wasPersistent;
        }

		public virtual void SetTimestamp(long timestamp)
		{
			_timestamp = timestamp;
		}

		public virtual long GetTimestamp()
		{
			return _timestamp;
		}

		public abstract object Get(string name);

		public abstract string GetString(string name);

		public abstract int GetInt(string name);

		public abstract long GetLong(string name);

		public abstract bool GetBoolean(string name);

		public abstract JDate GetDate(string name);

		public abstract object Get(string name, int index);

		/// <summary>
		/// Conversion is driven by the property's type class, so dhp must not be null.
		/// </summary>
		public static object Convert(DataHolderProperty dhp, object value)
		{
			return DataTypes.Convert(dhp.GetTypeClass(), value);
		}

		public abstract void Set(string name, object value);

		public abstract void Set(string name, int value);

		public abstract void Set(string name, long value);

		public abstract void Set(string name, bool value);

		public abstract void Set(string name, int index, object value);

		/// <summary>
		/// Repeating elements support
		/// </summary>
		public abstract void Add(string name, object value);

		/// <summary>
		/// Bean elements repeating elements support.
		/// </summary>
		public abstract DataHolder AddInstance(string name);

		public abstract DataHolder NewInstance(string name);

		public abstract void Removed(DataHolder o, bool force);

		public abstract void Touched(string name, bool force);

		public abstract bool IsUpToDate();

		public abstract string Dump();

		public virtual void Persisted()
		{
			// Because SetPersistent runs first, RevertPersistentState can undo the flag
			// afterwards, but the change lists cleared on the next line stay cleared.
			SetPersistent(true);
			ClearChangeList();
		}

		public virtual void ClearChangeList()
		{
            // Both lists are reset by passing null rather than empty lists, so subclass getters
            // may return null after this.
            SetRemovedDataHolderProperties(null);
            SetChangedProperties(null);
		}

        public abstract IJList GetRemovedDataHolderProperties();

        public abstract IJList GetRemovedDataHolderForProperty(string propertyTypeName);

        public abstract IJList GetChangedProperties();

        public abstract void SetRemovedDataHolderProperties(IJList value);

        public abstract void SetChangedProperties(IJList value);

		public abstract void SetIgnoreChanges(bool ignoreChanges);

		public abstract bool GetIgnoreChanges();
	}
}
