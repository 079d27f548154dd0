/*
 * Gives read-only access to a bundle directory, reloading the table list whenever the directory's
 * modification time moves past the time of the last load.
 */
using BrileRix.Framework.Util;
using IJFile=BrileRix.Framework.IO.JFile;
namespace BrileRix.Util.Logging {
    internal class StandardLogBundleReader : StandardLogBundleBase,
        LogBundleReader {
        internal StandardLogBundleReader(string name,
            string baseLocation,
            string relativeLocation) : base(name, baseLocation, relativeLocation) {
        }

        protected internal override void DirCheck() {
            if (!Directory.Exists() || !Directory.IsDirectory() || !Directory.CanRead())
                throw new System.IO.IOException("LogBundle directory does not exist or is not readable: " + Directory);
            RefreshBundle();
        }

        protected internal override void RefreshBundle() {
            // LastDirMod is set to the time read before the scan, so a change made during the scan
            // makes the next call reload again. The 10 ms pause comes before the scan, and an
            // interrupt during the pause is ignored.
            long now = Directory.LastModified();
            if (now > LastDirMod) {
                try {
                    System.Threading.Thread.Sleep(10);
                } catch (System.Threading.ThreadInterruptedException) {
                }
                Tables = StandardLogTableReader.AllTables(this);
                LastDirMod = now;
            }
        }

        protected internal override StandardLogTableReader NewLogTable(string baseName) {
            return new StandardLogTableReader(this, baseName);
        }
    }
}
