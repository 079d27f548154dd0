/*
 * Prepares log records kept by the in-memory handler for display in a page. GetLogRecordHolders
 * takes the records at INFO or above, wraps each in a LogRecordHolder, and reverses the list so
 * the newest record comes first. Each holder works out its HTML-escaped message, exception anchor
 * and stack trace once, when it is constructed, through the static helpers.
 */
using System;
using System.Text;

using BrileRix.Awpx.Utils;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Util
{
    public class DevedLogViewerPageHandler : DevedPageHandler
    {
        private const bool                   DEBUG = false;
        private static readonly Level        RENDER_LOG_LEVEL = Level.INFO;

        public DevedLogViewerPageHandler() { }

        public virtual IJList /* of DevedLogViewerPageHandler.LogRecordHolder */ GetLogRecordHolders() {
            IJList /* of DevedLogViewerPageHandler.LogRecordHolder */ holders = new JLinkedList();

            DevedInMemoryLogHandler memoryLogHandler = DevedLogger.GetMemoryLogHandler();
            // With no in-memory handler attached to the logger, the result is simply an empty
            // list.
            if (null != memoryLogHandler) {
                for (IJIterator it = memoryLogHandler.Get(RENDER_LOG_LEVEL).Iterator() ; it.HasNext() ; )
                    holders.Add(new LogRecordHolder((LogRecord)it.Next()));
            }

            // The handler stores records oldest first, so reversing puts the latest entry at the
            // top.
            JCollections.Reverse(holders);

            return holders;
        }

        /**
        * Escapes the log message into HTML format.
        */
        protected internal static string FormatMessage(LogRecord record) {
            StringBuilder message_sb = new StringBuilder();
            try {
                // Substitutes the record's parameters into its message pattern. A pattern that
                // JMessageFormat rejects with ArgumentException falls back to the raw message
                // followed by each parameter after a space.
                message_sb.Append(JMessageFormat.Format(record.GetMessage(), record.GetParameters()));
            } catch (ArgumentException) {
                // No good... just append what we have.
                message_sb.Append(record.GetMessage());
                object[] parameters = record.GetParameters();
                if (null != parameters) {
                    for ( int i = 0; i < parameters.Length; i++ ) {
                        message_sb.Append(' ').Append(parameters[i]);
                    }
                }
                // Do not propagate...
            }
            // Trimming happens before escaping, so a trailing newline is dropped instead of
            // becoming a trailing <br/>.
            return Escape(message_sb.ToString().Trim());
        }

        protected internal static string Escape(string value) {
            // Turns < and > into entities and each newline into <br/>, leaving every other
            // character as it is; "a<b\nc" becomes "a&lt;b<br/>c".
            StringBuilder escaped = new StringBuilder(value.Length);
            for (int i=0; i < value.Length; i++) {
                char c = value[i];
                switch (c) {
                    case '<':	escaped.Append("&lt;"); break;
                    case '>':	escaped.Append("&gt;"); break;
                    case '\n':	escaped.Append("<br/>"); break;
                    default:	escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        protected internal static string ExtractAnchor(LogRecord record) {
            Exception thrown = record.GetThrown();
            // Only exceptions of type AwpxAnchoredException supply an anchor; any other exception,
            // or none, yields null, which HasAnchor reports as false.
            if (null != thrown && thrown is AwpxAnchoredException)
                return ((AwpxAnchoredException)thrown).GetAnchor();
            return null;
        }

        protected internal static string ExtractTrace(LogRecord record) {
            Exception thrown = record.GetThrown();
            // Null when the record carries no exception, which HasTrace reports as false.
            if (null != thrown)
                return AwpxException.GetStackTraceAsString(thrown);
            return null;
        }

        // ------------ Inner Classes -------------

        public class LogRecordHolder
        {
            private LogRecord    _record;
            private string       _message;
            private string       _anchor;
            private string       _trace;

            public LogRecordHolder(LogRecord record) {
                _record = record;
                _message = FormatMessage(record);
                _anchor = ExtractAnchor(record);
                _trace = ExtractTrace(record);
            }

            public virtual LogRecord GetRecord() { return _record; }
            /// <summary>
            /// Builds a new JDate from the record's milliseconds on every call.
            /// </summary>
            public virtual JDate GetTimestamp()  { return new JDate(_record.GetMillis()); }
            public virtual string GetMessage()   { return _message; }
            public virtual bool HasAnchor()      { return null != _anchor; }
            public virtual string GetAnchor()    { return _anchor; }
            public virtual bool HasTrace()       { return null != _trace; }
            public virtual string GetTrace()     { return _trace; }
        }
    }
}
