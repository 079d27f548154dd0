/*
 * Writes log entries into a directory of tables, with one active StandardLogTable taking every new
 * entry and a rotation to a fresh table when a per-table limit is reached. Open, through DirCheck,
 * loads the existing tables, prunes them against the bundle-wide limits and appends a new active
 * table. Rotation also appends to the end of Tables and then prunes again, so the code treats
 * index 0 as the oldest table. Log and Rotate lock the bundle, and entry ids pair the current
 * millisecond with a serial number within that millisecond.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

using FileNotFoundException=System.IO.FileNotFoundException;
using IOException=System.IO.IOException;
using BrileRix.System_Mappings;

namespace BrileRix.Util.Logging {
    internal class StandardLogBundle : StandardLogBundleBase,
        LogBundle,
        LogBundleReader {
        private const int DEFAULT_NUMBER_OF_TABLES = 10;
        private const bool CREATE_FILES = true;
        private StandardLogTable Active;
        private int NumTables;
        private long MaxSyncDelay;
        /// <summary>
        /// Bundle-wide limits together with the per-table shares that BundleLimits derives from
        /// them.
        /// </summary>
        private BundleLimits Limits;
        private IJMap FixedProperties;
        private long LastIdTime;
        private int LastIdSerial;
        internal StandardLogBundle(string name,
            string baseLocation,
            string relativeLocation,
            LoggingLimits limits,
            int numTables,
            long maxSyncDelay,
            IJMap fixedProperties,
            FilePropertyPolicy varProperties,
            RotatePolicy rotate,
            ObsoletePolicy obsolete) : base(name, baseLocation, relativeLocation) {
            if (rotate != null)
                throw new System.ArgumentException("Rotate policy is not yet supported");
            if (obsolete != null)
                throw new System.ArgumentException("Obsolete policy is not yet supported");
            if (varProperties != null)
                throw new System.ArgumentException("File Property policy is not yet supported");
            // A count of 0 or less selects the default of 10, since BundleLimits divides the
            // limits by the count.
            NumTables = (numTables > 0) ? numTables : DEFAULT_NUMBER_OF_TABLES;
            Limits = new BundleLimits(limits, NumTables);
            MaxSyncDelay = maxSyncDelay;
            FixedProperties = fixedProperties;
            LastIdTime = 0;
            LastIdSerial = 0;
        }

        /// <summary>
        /// Mkdirs runs first so a missing directory is created, and the checks after it fail only
        /// if the directory still cannot be used. Existing tables are loaded and pruned before the
        /// new active table is added, so pruning never removes the table about to be written.
        /// </summary>
        protected internal override void DirCheck() {
            Directory.Mkdirs();
            if (!Directory.Exists() || !Directory.IsDirectory() || !Directory.CanWrite()) {
                throw new IOException("LogBundle directory does not exist or is not writable: " + Directory + " (" + Directory.GetAbsolutePath() + ")");
            }
            RefreshBundle();
            RemoveObsolete();
            Active = new StandardLogTable(this, MakeTableName(), CREATE_FILES, MaxSyncDelay);
            Tables.Add(Active);
        }

        protected internal override void RefreshBundle() {
            // Loads the table list only while LastDirMod is 0. After that the bundle keeps Tables
            // current itself in DoRotate and DeleteTables, and Close resets LastDirMod so that a
            // later open reloads the list.
            if (LastDirMod == 0) {
                LastDirMod = JSystem.CurrentTimeMillis();
                Tables = StandardLogTableReader.AllTables(this);
            }
        }

        protected internal override StandardLogTableReader NewLogTable(string baseName) {
            return new StandardLogTable(this, baseName);
        }
        /// <summary>
        /// The id is generated inside the lock that writes the entry, so ids follow the write
        /// order into the table.
        /// </summary>
        public virtual LogEntryId Log(int entryType, byte[] entry, IJMap properties) {
            LogEntryId id;
            lock(this) {
                    id = GenerateEntryId();
                    Active.Log(id, entryType, entry, properties);
                    if (NeedsRotation(Active))
                        DoRotate();
            }
            return id;
        }

        public virtual void Rotate() {
            lock(this) {
                DoRotate();
            }
        }

        /// <summary>
        /// Deletes every table's files and then closes, leaving no active table until the bundle is
        /// opened again.
        /// </summary>
        public virtual void DeleteAll() {
            DeleteTables(0, Tables.Size());
            Close();
        }

        /// <summary>
        /// With no active table there is nothing to flush, so it reports success.
        /// </summary>
        public virtual bool Sync() {
            if (Active != null)
                return Active.Sync();
            return true;
        }

        /// <summary>
        /// Walks from the newest table backward, adding up entry counts and sizes, and deletes
        /// every table older than the point where a limit is reached. An expired table is deleted
        /// together with all older ones, while the table whose count or size crosses a limit is
        /// kept. Example: with an entry limit of 100 and four tables of 40 entries, the newest two
        /// give 80 and the third gives 120, so last is 0 and only the oldest table is deleted.
        /// </summary>
        public virtual void RemoveObsolete() {
            if (Tables == null || Tables.IsEmpty())
                return;
            long kbytes = 0;
            int entries = 0;
            int last = -1;
            IJListIterator iter = Tables.ListIterator(Tables.Size());
            while (iter.HasPrevious()) {
                int indx = iter.PreviousIndex();
                StandardLogTable table = (StandardLogTable)iter.Previous();
                long time = table.GetNewestEntryTime();
                // A newest-entry time of 0 stands for a table with no entries, and such a table
                // never counts as expired.
                if (time != 0 && Limits.IsExpired(time)) {
                    last = indx;
                    break;
                }
                if (Limits.Entries != LoggingLimits.NO_LIMIT) {
                    entries += table.GetEntryCount();
                    if (entries >= Limits.Entries) {
                        last = indx - 1;
                        break;
                    }
                }
                if (Limits.Kbytes != LoggingLimits.NO_LIMIT) {
                    kbytes += table.GetTotalSize();
                    // Kbytes is multiplied by 1000 before the comparison, the same scaling
                    // NeedsRotation applies to KbytesPerTable.
                    if (kbytes >= Limits.Kbytes * 1000) {
                        last = indx - 1;
                        break;
                    }
                }
            }
            if (last >= 0) {
                DeleteTables(0, last + 1);
            }
        }

        public override void Close() {
            if (Active != null) {
                Active.SetInactive();
                Active = null;
            }
            base.Close();
        }

        internal virtual IJMap GetFixedProperties() {
            return FixedProperties;
        }

        /// <summary>
        /// Joins the year, the month plus one (Get(MONTH) counts from zero), the week of the month,
        /// a dash and the current millisecond count, with no padding between the parts.
        /// </summary>
        private static string MakeTableName() {
            JCalendar timestamp = JCalendar.GetInstance();
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            StringBuilder.append(buf, timestamp.Get(JCalendar.YEAR));
            StringBuilder.append(buf, timestamp.Get(JCalendar.MONTH) + 1);
            StringBuilder.append(buf, timestamp.Get(JCalendar.WEEK_OF_MONTH));
            StringBuilder.append(buf, '-');
            StringBuilder.append(buf, JSystem.CurrentTimeMillis());
            return buf.ToString();
        }

        /// <summary>
        /// The old table is made inactive before its replacement is created and appended.
        /// LastDirMod is updated because the directory has changed, and pruning runs with the new
        /// table already at the end of the list.
        /// </summary>
        private void DoRotate() {
            Active.SetInactive();
            string name = MakeTableName();
            Active = new StandardLogTable(this,
                name,
                CREATE_FILES,
                MaxSyncDelay);
            LastDirMod = JSystem.CurrentTimeMillis();
            Tables.Add(Active);
            RemoveObsolete();
        }

        /// <summary>
        /// Deletes the files for indexes from first up to, but not including, last, then removes
        /// the same range from Tables so the list matches the directory.
        /// </summary>
        private void DeleteTables(int first, int last) {
            for (int i = first; i < last; i++) {
                ((StandardLogTable)Tables.Get(i)).DeleteFiles();
            }
            LastDirMod = JSystem.CurrentTimeMillis();
            Tables.SubList(first, last).Clear();
        }

        /// <summary>
        /// Checks the table's size, then the age of its oldest entry, then its entry count, and
        /// rotates if any one limit is met. A table started in the current millisecond is never
        /// rotated, since MakeTableName would give its replacement the same name.
        /// </summary>
        private bool NeedsRotation(StandardLogTable table) {
            long now = JSystem.CurrentTimeMillis();
            if (now == table.GetStartTime())
                return false;
            if (Limits.KbytesPerTable != LoggingLimits.NO_LIMIT &&
                table.GetTotalSize() > Limits.KbytesPerTable * 1000)
                return true;
            if (Limits.MillisPerTable != LoggingLimits.NO_LIMIT) {
                LogEntry oldest = table.GetOldestEntry(null);
                if (oldest != null && (now - oldest.GetLogTime()) > Limits.MillisPerTable)
                    return true;
            }
            if (Limits.EntriesPerTable != LoggingLimits.NO_LIMIT &&
                table.GetEntryCount() >= Limits.EntriesPerTable)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the current millisecond with serial 0, or the same millisecond as the last id
        /// with the next serial. Example: three calls at 1000 ms give 1000:0, 1000:1 and 1000:2,
        /// and a call at 1001 ms gives 1001:0. When called from Log, which already holds the lock,
        /// the lock is simply re-entered.
        /// </summary>
        private LogEntryId GenerateEntryId() {
            long time;
            lock(this) {
                    time = JSystem.CurrentTimeMillis();
                    if (time == LastIdTime) {
                        LastIdSerial++;
                    } else {
                        LastIdTime = time;
                        LastIdSerial = 0;
                    }
                    return new StandardLogEntryId(LastIdTime, LastIdSerial);
            }
        }

        internal class BundleLimits {
            internal long Kbytes;
            internal int Entries;
            internal long Millis;
            internal long KbytesPerTable;
            internal int EntriesPerTable;
            internal long MillisPerTable;
            internal BundleLimits(LoggingLimits bundle, int numTables) {
                Kbytes = bundle.GetKilobytes();
                Entries = bundle.GetEntries();
                int hours = bundle.GetHours();
                // Hours become milliseconds at 1000 × 3600 each; the 1000L keeps the product in
                // long, so large hour counts do not overflow int.
                Millis = (hours != LoggingLimits.NO_LIMIT) ? hours * 1000L * 3600L : LoggingLimits.NO_LIMIT;
                // Per-table shares round up: 1000 kilobytes over 10 tables gives 100, and 95
                // entries over 10 gives (95 + 9) / 10 = 10, so all the tables together may hold
                // slightly more than the bundle limit.
                KbytesPerTable = (Kbytes == LoggingLimits.NO_LIMIT) ? LoggingLimits.NO_LIMIT : (Kbytes + numTables - 1) / numTables;
                EntriesPerTable = (Entries == LoggingLimits.NO_LIMIT) ? LoggingLimits.NO_LIMIT : (Entries + numTables - 1) / numTables;
                MillisPerTable = (Millis == LoggingLimits.NO_LIMIT) ? LoggingLimits.NO_LIMIT : (Millis + numTables - 1) / numTables;
            }

            /// <summary>
            /// False when no hour limit is set; otherwise true once the given time is older than
            /// the whole bundle span.
            /// </summary>
            internal virtual bool IsExpired(long time) {
                return Millis != LoggingLimits.NO_LIMIT &&
                    JSystem.CurrentTimeMillis() - time > Millis;
            }
        }
    }
}
