/*
 * Holds the read side shared by log bundles: a directory, a list of tables ordered oldest first,
 * and lookups that span those tables. Subclasses decide how the directory is checked, when Tables
 * is reloaded and which table class NewLogTable creates. Most public lookups call RefreshBundle
 * first so that they see the current table list. A search for a single entry narrows to one table
 * by comparing against each table's oldest or newest entry, and range reads start in the table
 * that owns the start entry and spill into neighbouring tables until enough entries are collected.
 */
using System;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Util.Logging {
    internal abstract class StandardLogBundleBase {
        protected internal string Name;
        protected internal JFile Directory;
        /// <summary>
        /// Zero means the table list has not been loaded; subclasses compare against it to decide
        /// whether to rescan.
        /// </summary>
        protected internal long LastDirMod;
        protected internal IJList Tables;
        protected internal abstract void DirCheck();
        protected internal abstract void RefreshBundle();
        protected internal abstract StandardLogTableReader NewLogTable(string baseName);
        internal StandardLogBundleBase(string name,
            string baseLocation,
            string relativeLocation) {
            Name = name;
            // With no relative location, the base location alone names the directory.
            Directory = (relativeLocation == null) ? new JFile(baseLocation) : new JFile(baseLocation,
                relativeLocation);
            LastDirMod = 0;
            Tables = null;
        }

        public virtual void Open() {
            DirCheck();
        }

        /// <summary>
        /// Accepts ids of the form time-serial, split at the first dash, so "1000-2" gives time
        /// 1000 and serial 2. A missing dash, a dash at position 0 or a part that fails to parse
        /// all end in ArgumentException.
        /// </summary>
        public virtual LogEntryId CreateId(string id) {
            int pos = id.IndexOf('-');
            if (pos > 0) {
                try {
                    long time = JLong.ParseLong(id.Substring(0, pos));
                    int serial = JInteger.ParseInt(id.Substring(pos + 1));
                    return new StandardLogEntryId(time, serial);
                } catch (Exception) {}
            }
            throw new System.ArgumentException("Illegal entry id: " + id);
        }

        public virtual string GetLogName() {
            return Name;
        }

        public virtual JFile GetDirectory() {
            return Directory;
        }

        public virtual string GetDirectoryName() {
            return Directory.GetPath();
        }

        public virtual LogEntry GetLogEntry(string idStr) {
            return GetLogEntry(LogEntryIdFactory.CreateId(idStr));
        }

        /// <summary>
        /// Rejects ids outside the bundle's range by comparing with the first and last entries, and
        /// returns those entries directly on an exact match. Otherwise it asks the first table,
        /// oldest first, whose newest entry is not before the id; that table may still return null
        /// if the id is not in it.
        /// </summary>
        public virtual LogEntry GetLogEntry(LogEntryId id) {
            RefreshBundle();
            if (NoTables())
                return null;
            LogEntry first = FindFirstEntry(null);
            if (first == null) return null;
            int compare = id.CompareTo(first.GetId());
            if (compare < 0) return null;
            if (compare == 0) return first;
            LogEntry last = FindLastEntry(null);
            if (last == null) return null;
            compare = id.CompareTo(last.GetId());
            if (compare > 0) return null;
            if (compare == 0) return last;
            int count = Tables.Size();
            for (int i = 0; i < count; i++) {
                StandardLogTableReader table = (StandardLogTableReader)Tables.Get(i);
                last = table.GetNewestEntry(null);
                if (last != null && id.CompareTo(last.GetId()) <= 0)
                    return table.GetLogEntry(id);
            }
            return null;
        }

        private bool NoTables() {
            return Tables == null || Tables.IsEmpty();
        }

        private LogEntry FindFirstEntry(int[] types) {
            LogEntry entry = null;
            IJListIterator iter = Tables.ListIterator(0);
            while (entry == null && iter.HasNext()) {
                StandardLogTableReader table = (StandardLogTableReader)iter.Next();
                entry = table.GetOldestEntry(types);
            }
            return entry;
        }

        private LogEntry FindLastEntry(int[] types) {
            LogEntry entry = null;
            IJListIterator iter = Tables.ListIterator(Tables.Size());
            while (entry == null && iter.HasPrevious()) {
                StandardLogTableReader table = (StandardLogTableReader)iter.Previous();
                entry = table.GetNewestEntry(types);
            }
            return entry;
        }

        /// <summary>
        /// Returns the first entry at or after time. That is the oldest entry of the first table
        /// that starts at or after time, or the result of the table's own near lookup when time
        /// falls inside that table's span. A table that ends before time is skipped, and so is one
        /// whose near lookup gives null.
        /// </summary>
        public virtual LogEntry GetLogEntryNear(long time, int[] types) {
            RefreshBundle();
            if (NoTables())
                return null;
            int count = Tables.Size();
            for (int i = 0; i < count; i++) {
                StandardLogTableReader table = (StandardLogTableReader)Tables.Get(i);
                LogEntry entry = table.GetOldestEntry(types);
                if (entry == null) continue;
                long entryTime = entry.GetLogTime();
                if (entryTime >= time) return entry;
                LogEntry last = table.GetNewestEntry(types);
                if (last.GetLogTime() >= time) {
                    LogEntry near = table.GetLogEntryNear(time, types);
                    if (near != null) return near;
                }
            }
            return null;
        }

        /// <summary>
        /// A time of 0 means a table has no entries, so tables are scanned from the oldest until
        /// one reports a real time; the method returns 0 if none does.
        /// </summary>
        public virtual long GetOldestEntryTime() {
            RefreshBundle();
            for (int i = 0; i < Tables.Size(); i++) {
                StandardLogTableReader table = (StandardLogTableReader)Tables.Get(i);
                long entryTime = table.GetOldestEntryTime();
                if (entryTime != 0) return entryTime;
            }
            return 0;
        }

        /// <summary>
        /// Same scan as GetOldestEntryTime, but starting at the newest table and moving backward.
        /// </summary>
        public virtual long GetNewestEntryTime() {
            RefreshBundle();
            for (int i = Tables.Size() - 1; i >= 0; i--) {
                StandardLogTableReader table = (StandardLogTableReader)Tables.Get(i);
                long entryTime = table.GetNewestEntryTime();
                if (entryTime != 0) return entryTime;
            }
            return 0;
        }

        public virtual LogEntry GetOldestEntry(int[] types) {
            RefreshBundle();
            for (int i = 0; i < Tables.Size(); i++) {
                StandardLogTableReader table = (StandardLogTableReader)Tables.Get(i);
                LogEntry entry = table.GetOldestEntry(types);
                if (entry != null) return entry;
            }
            return null;
        }

        public virtual LogEntry GetNewestEntry(int[] types) {
            RefreshBundle();
            for (int i = Tables.Size() - 1; i >= 0; i--) {
                StandardLogTableReader table = (StandardLogTableReader)Tables.Get(i);
                LogEntry entry = table.GetNewestEntry(types);
                if (entry != null) return entry;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the start entry's table is not found in Tables. Otherwise it takes up
        /// to maxToGet entries after start from that table, then tops the list up from each later
        /// table in turn until the count is reached or the tables run out.
        /// </summary>
        public virtual IJList GetFollowingEntries(LogEntry start,
            int maxToGet,
            int[] types) {
            RefreshBundle();
            StandardLogTableReader table = (StandardLogTableReader)start.GetParent();
            int pos = Tables.IndexOf(table);
            if (pos == -1) return null;
            table = (StandardLogTableReader)Tables.Get(pos);
            IJList entries = table.GetFollowingEntries(start, maxToGet, types);
            while (entries.Size() < maxToGet && ++pos < Tables.Size()) {
                StandardLogTableReader newTable = (StandardLogTableReader)Tables.Get(pos);
                newTable.AppendInitialEntries(maxToGet, entries, types);
            }
            return entries;
        }

        /// <summary>
        /// Mirrors GetFollowingEntries, topping the list up from earlier tables, newest to oldest.
        /// </summary>
        public virtual IJList GetPrecedingEntries(LogEntry start,
            int maxToGet,
            int[] types) {
            RefreshBundle();
            StandardLogTableReader table = (StandardLogTableReader)start.GetParent();
            int pos = Tables.IndexOf(table);
            if (pos == -1) return null;
            table = (StandardLogTableReader)Tables.Get(pos);
            IJList entries = table.GetPrecedingEntries(start, maxToGet, types);
            while (entries.Size() < maxToGet && --pos >= 0) {
                StandardLogTableReader newTable = (StandardLogTableReader)Tables.Get(pos);
                newTable.AppendEndingEntries(maxToGet, entries, types);
            }
            return entries;
        }

        /// <summary>
        /// Clearing the list and resetting LastDirMod to 0 makes the next RefreshBundle load the
        /// tables again.
        /// </summary>
        public virtual void Close() {
            if (Tables != null)
                Tables.Clear();
            LastDirMod = 0;
        }
    }
}
