/*
 * An in-memory query result built from metadata rows. A producer calls AddResult for each row and
 * fills the returned map. A reader then steps through the rows with Next and reads values by
 * column name. Only the by-name GetInt and GetString are supported; the other getters throw
 * NotSupportedException.
 */
using System;
using BrileRix.DataStore;
using BrileRix.DataStore.Broker.Query;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Util;

namespace BrileRix.DataStore {
	
	public class MetaDataQueryResult : Broker.Query.QueryResult  {
		
		private void  _AP_Init()
		{
			_results = new BrileRix.Framework.Util.JArrayList();
			// Minus one puts the cursor before the first row, so the first Next lands on row 0.
			_pos     = - 1;
			_current = null;
		}
		private JArrayList _results;
		private int _pos;
		private MetaDataResult _current;
		public MetaDataQueryResult()
		{
			this._AP_Init();
		}
		
		public virtual MetaDataResult AddResult()
		{
			MetaDataResult r = new MetaDataResult();
			_results.Add(r);
			return r;
		}
		
		public virtual bool Next()
		{
			// With two rows, Next returns true, true, then false; after false the position keeps
			// rising and the last row stays current.
			_pos ++;
			if (_results.Size() > _pos)
			{
				_current = (MetaDataResult) _results.Get(_pos);
				return true;
			}
			else
				return false;
		}
		
		public virtual int GetInt(int index)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual int GetInt(System.String name)
		{
			// Requires a prior successful Next, since _current is null before it. A missing or
			// null value reads as 0, a string is parsed, and any other type throws
			// InvalidOperationException.
			System.Object obj = _current.Get(name);
			if (obj != null)
			{
				if (obj is JInteger)
					return ((JInteger) obj).IntValue();
				else if (obj is System.String)
				{
					return JInteger.ParseInt((System.String) obj);
				}
				else
					throw new System.InvalidOperationException("The object " + (BrileRix.Framework.Support.ToString(obj)) + " cannot be read as a integer");
			}
			return 0;
		}
		
		public virtual System.String GetString(int index)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual long GetLong(int index)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual JDate GetTimestamp(int index)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual JDate GetTimestamp(System.String name)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual long GetLong(System.String name)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual System.String GetString(System.String name)
		{
			// A missing value reads as null; other types are converted with ToString.
			System.Object obj = _current.Get(name);
			if (obj != null)
			{
				if (obj is System.String)
					return (System.String) obj;
				else
					return obj.ToString();
			}
			else
				return null;
		}
		
		public virtual void  Release()
		{
			// With the row list gone, AddResult and Next must not be called afterwards.
			_results = null;
		}
	}
}
