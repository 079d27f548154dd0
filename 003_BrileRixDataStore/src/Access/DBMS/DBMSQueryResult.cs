/*
 * Wraps an open data reader as a QueryResult, with typed getters by 1-based column position or by
 * column name. Next advances the reader and Release closes it. A database null comes back as 0
 * from the numeric getters and as null from the string and timestamp getters.
 */
using System;
using BrileRix.DataStore.Broker.Query;
using BrileRix.Framework.Util;
using System.Data;

namespace BrileRix.DataStore.Access.DBMS
{
    using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
    public class DBMSQueryResult : QueryResult
    {
        private IDataRecord record;

        public DBMSQueryResult(IDataRecord record)
        {
            this.record = record;
        }

        public virtual bool Next()
        {
            // The record must be an IDataReader, as the one from DBMSChannelUnit.ExecuteQuery is,
            // or this cast throws.
            return ((IDataReader) record).Read();
        }


        public virtual int GetInt(int index)
        {
            // Positions are 1-based for callers: GetInt(1) reads reader column 0.
            index--;
            if (record.IsDBNull(index)) return 0;

            Object value = record.GetValue(index);
            // Some providers return numeric columns as decimal. decimal.ToInt32 drops the
            // fraction, so 12.9 gives 12, and it throws OverflowException outside the int range.
            if (value is decimal)
            {
                return decimal.ToInt32((decimal) value);
            }
            else if(value is int){
                return (int) value;
            }

            // Any other type falls back to GetInt32, which may throw if the provider cannot give
            // the value as an int.
            return record.GetInt32(index);
        }


        public virtual int GetInt(String name)
        {
            Int32 i = record.GetOrdinal(name);
            if (record.IsDBNull(i)) return 0;

            int index = record.GetOrdinal(name);
            Object value = record.GetValue(index);
            if (value is decimal)
            {
                return decimal.ToInt32((decimal) value);
            }
            else if(value is int){
                return (int) value;
            }
            return record.GetInt32(index);
        }


        public virtual long GetLong(int index)
        {
            index--;
            if (record.IsDBNull(index)) return 0;

            Object value = record.GetValue(index);
            if (value is decimal)
            {
                // Same conversion as GetInt but to 64 bits, so a decimal such as 5000000000 fits
                // here though it would overflow in GetInt.
                return decimal.ToInt64((decimal) value);
            }
            else if(value is long){
                return (long) value;
            }

            return record.GetInt64(index);
        }


        public virtual long GetLong(String name)
        {
            Int32 i = record.GetOrdinal(name);
            if (record.IsDBNull(i)) return 0;

            int index = record.GetOrdinal(name);
            Object value = record.GetValue(index);
            if (value is decimal)
            {
                return decimal.ToInt64((decimal) value);
            }
            else if(value is long){
                return (long) value;
            }

            return record.GetInt64(index);
        }


        public virtual JDate GetTimestamp(int index)
        {
            index--;
            if (record.IsDBNull(index)) return null;
            // The DateTime is passed to JDate.CreateDateFromUtc exactly as the reader returns it.
            return JDate.CreateDateFromUtc(record.GetDateTime(index));
        }


        public virtual JDate GetTimestamp(String name)
        {
            Int32 index = record.GetOrdinal(name);
            if (record.IsDBNull(index)) return null;
            return JDate.CreateDateFromUtc(record.GetDateTime(index));
        }


        public virtual String GetString(int index)
        {
            index--;
            if (record.IsDBNull(index)) return null;
            return record.GetString(index);
        }

        public virtual String GetString(String name)
        {
            Int32 index = record.GetOrdinal(name);
            if (record.IsDBNull(index)) return null;
            return record.GetString(index);
        }

        /// <summary>
        /// Closes the underlying reader; the getters cannot be used after this.
        /// </summary>
        public virtual void Release()
        {
            ((IDataReader) record).Close();
        }
    }
}
