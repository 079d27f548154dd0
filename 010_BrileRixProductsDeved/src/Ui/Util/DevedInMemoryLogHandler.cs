/*
 * Keeps the most recent log records in memory as a bounded queue so they can be read back later,
 * for example by a log viewer. Publish appends loggable records and drops the oldest once the
 * count exceeds the limit. Get and GetAsString filter a snapshot by minimum level. Every access to
 * the record list is guarded by a lock on the handler instance.
 */
using System;
using System.Text;

using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Products.Deved.Ui.Util
{
    public class DevedInMemoryLogHandler : Handler
    {
        public const int DEFAULT_MAX_RECORDS = 1000;

        private int           _maxRecords = DEFAULT_MAX_RECORDS;
        private JLinkedList   _records = new JLinkedList();
        private Formatter     _formatter = null;


        public DevedInMemoryLogHandler() : this(DEFAULT_MAX_RECORDS) {
        }

        public DevedInMemoryLogHandler(int maxRecords) {
            // Zero or negative limits are rejected with ArgumentException.
            if (! (maxRecords > 0))  throw new ArgumentException();
            _maxRecords = maxRecords;
        }

        public override void Publish(LogRecord record) {
            lock (this) {
                if (! IsLoggable(record))  return;
                
                _records.Add(record);

                // With a limit of 3, publishing a fourth record makes the size 4 and removes the
                // oldest, which keeps records 2 to 4.
                while (_records.Size() > _maxRecords)
                    _records.RemoveFirst();
            }
        }

        public override void Flush() {
        }

        public override void Close() {
            SetLevel(Level.OFF);
        }

        public override void SetFormatter(Formatter formatter) {
            _formatter = formatter;
        }

        public override Formatter GetFormatter() {

            return _formatter;
        }

        public virtual void Clear() {
            lock (this) {
                _records.Clear();
            }
        }

        public virtual IJList /* of LogRecord */ Get(Level level) {
            lock (this) {
                IJList list = new JLinkedList();

                for (IJIterator it = _records.Iterator(); it.HasNext() ; ) {
                    LogRecord record = (LogRecord)it.Next();
                    // Compares numeric level values, so a threshold of INFO keeps INFO records and
                    // those of every higher level.
                    if (record.GetLevel().IntValue() >= level.IntValue())
                        list.Add(record);
                }

                return list;
            }
        }

        public virtual string GetAsString(Level level) {
            lock (this) {
                StringBuilder sb = new StringBuilder();
                // Falls back to a new SimpleFormatter when none was set. Get takes the same lock
                // again, which works because C# monitors are reentrant.
                Formatter fmt = (_formatter != null) ? _formatter : new SimpleFormatter();

                for (IJIterator it = Get(level).Iterator() ; it.HasNext() ; ) {
                    LogRecord record = (LogRecord)it.Next();
                    sb.Append(fmt.Format(record));
                }

                return sb.ToString();
            }
        }
    }
}
