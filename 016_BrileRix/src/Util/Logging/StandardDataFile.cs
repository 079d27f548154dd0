/*
 * Writes a log table's data file as a logHeader XML element, then a logEntry element for each
 * entry with the entry's raw bytes between newlines, then a logTrailer element. WriteHeader opens
 * the stream and leaves it open, and later entry and trailer writes reuse its UTF-8 Writer.
 * WriteEntry returns the offset where the raw bytes start, and that offset with the data length is
 * what GetData needs to read them back.
 */
using System;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Xml;
using String = System.String;
using BrileRix.System_Mappings;

using Exception = System.Exception;
namespace BrileRix.Util.Logging {
    internal class StandardDataFile : AbstractLogFile {
        private const string EXTENSION = ".log";
        private const string NS_AMF = "http://namespace.brilerix.com/amf";
        private JOutputStreamWriter Writer;
        private static readonly Logger Logger;
        internal StandardDataFile(bool isActive, string simpleName, StandardLogTableReader parent) : base(isActive, simpleName + EXTENSION, parent) {
        }
        static StandardDataFile() {
            Logger = Logger.GetLogger("com.brilerix.util.logging.StandardDataFile");
        }

        /// <summary>
        /// Seeks to offset and fills a buffer of exactly length bytes; the file is closed in the
        /// finally whether or not the read succeeds.
        /// </summary>
        internal virtual byte[] GetData(long offset, int length) {
            Open();
            try {
                byte[] buf = new byte[length];
                SeekableInputStream input = Stream.GetInputStream();
                input.Seek(offset);
                JDataInputStream data = new JDataInputStream(input);
                data.ReadFully(buf);
                return buf;
            } finally {
                Close();
            }
        }

        internal virtual void WriteHeader() {
            Open();
            try {
                Writer = new JOutputStreamWriter(Stream, "UTF-8");
            }
            catch (JUnsupportedEncodingException e) {
                // The stream opened above is closed before the error is rethrown, since no header
                // will be written.
                Close();
                throw new SystemException(e.Message);
            }
            XMLCreator xml = new XMLCreator(false);
            xml.BeginElement("logHeader", NS_AMF);
            xml.AddAttr("logName", Parent.GetLogName());
            xml.AddAttr("startTime", JLong.ToString(Parent.GetStartTime()));
            Utilities.WriteProperties(xml, Parent.GetProperties());
            Writer.Write(xml.ToString());
            Writer.Write('\n');
            Writer.Flush();
            Sync();
            WroteHeader = true;
        }

        internal virtual long WriteEntry(LogEntryId id,
            int entryType,
            IJMap properties,
            byte[] data) {
            // The first entry writes the header, which is also what creates Writer.
            if (!WroteHeader)
                WriteHeader();
            XMLCreator xml = new XMLCreator(false);
            xml.BeginElement("logEntry", NS_AMF);
            xml.AddAttr("entryId", id.ToString());
            xml.AddAttr("entryType", JInteger.ToString(entryType));
            xml.AddAttr("dataSize", JInteger.ToString(data.Length));
            Utilities.WriteProperties(xml, properties);
            Writer.Write(xml.ToString());
            // Writer is flushed before the raw writes to Stream; otherwise its buffered XML text
            // could land after the data.
            Writer.Flush();

            Stream.Write('\n');
            // Taken after the newline, so it points at the first data byte: if the pointer is 200
            // here, the method returns 200 and GetData(200, data.Length) reads the same bytes
            // back.
            long offset = Stream.GetFilePointer();
            Stream.Write(data);
            Stream.Write('\n');
            Stream.Flush();
            return offset;
        }

        /// <summary>
        /// Writer is assigned only in WriteHeader, so a header must have been written before this
        /// runs.
        /// </summary>
        protected internal override void WriteTrailer() {
            XMLCreator xml = new XMLCreator(false);
            xml.BeginElement("logTrailer", NS_AMF);
            xml.AddAttr("endTime", JLong.ToString(Parent.GetLastEntryTime()));
            Writer.Write(xml.ToString());
            Writer.Write('\n');
            Writer.Flush();
        }

        internal virtual long GetSize() {
            try {
                Open();
                try {
                    return Stream.Size();
                }
                finally {
                    Close();
                }
            }
            catch (System.IO.IOException e) {
                Logger.Log(Level.FINE, "Exception gettings size of file " + FullName, e);
                return 0;
            }
        }
    }
}
