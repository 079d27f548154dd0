/*
 * Holds one log entry: an action name, its creation time in milliseconds, and the message bytes in
 * a primary encoding. SetBytes must run before any byte or string getter, or CheckForBytes throws
 * InvalidOperationException. The message string is decoded from the primary bytes on first request
 * and then cached. Requests for the bytes in another encoding decode the primary bytes, re-encode
 * them, and keep the result, so later requests for that encoding return the stored array.
 */
using System;
using System.Runtime.CompilerServices;
using BrileRix.AgentNS;
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;
using System.Xml;
namespace BrileRix.AgentNS.Log
{
    public class LogRecordImpl : LogRecord
    {

        public const string DEFAULT_ENCODING = "UTF-8";

        //
        // FIELDS
        //

        private string Action;

        /// <summary>
        /// Set once in the constructor from JSystem.CurrentTimeMillis and never changed afterwards.
        /// </summary>
        private long Millis;

        private XmlNode Node;

        /// <summary>
        /// Cached decoding of the primary bytes. It is null until GetMessageString runs, and
        /// SetBytes resets it to null.
        /// </summary>
        private string String;

        private string SourceDocumentName;

        /// <summary>
        /// Parallel arrays: Encodings[i] names the encoding of Bytes[i]. Slot 0 is the primary
        /// data, and only the first NumTranscodings slots are valid.
        /// </summary>
        private string[] Encodings = new string[5];
        private byte[][] Bytes = new byte[5][];
        private int NumTranscodings = 0;

        //
        // CONSTRUCTOR
        //

        internal LogRecordImpl(string action) : this(action, null)
        {
        }

        internal LogRecordImpl(string action, string sourceDoc)
        {
            this.Action = action;
            this.Millis = JSystem.CurrentTimeMillis();
            this.SourceDocumentName = sourceDoc;
        }

        //
        // ACCESSORS
        //

        public virtual string GetSourceDocumentName()
        {
            return SourceDocumentName;
        }

        //
        // LogRecord
        //

        public virtual string GetAction()
        {
            return this.Action;
        }

        public virtual long GetMillis()
        {
            return Millis;
        }

        public virtual void SetNode(XmlNode node)
        {
            Node = node;
        }

        /// <summary>
        /// Replaces the primary data. Resetting the count to 1 leaves any earlier transcodings
        /// unreachable, so they are rebuilt from the new bytes when next requested.
        /// </summary>
        public virtual void SetBytes(byte[] bytes, string encoding)
        {
            Bytes[0] = bytes;
            Encodings[0] = encoding;
            String = null;
            NumTranscodings = 1;
        }

        public virtual string GetPrimaryEncoding()
        {
            CheckForBytes();
            return Encodings[0];
        }

        public virtual string GetMessageString()
        {
            CheckForBytes();
            // Decoding happens only on the first call after SetBytes; later calls return the same
            // string.
            if (String == null)
            {
                try
                {
                    String = StringSupport.CreateString(Bytes[0], Encodings[0]);
                }
                catch (JUnsupportedEncodingException e)
                {
                    throw new System.InvalidOperationException("Encoding " + Encodings[0] + " isn't recognized by the system");
                }
            }
            return String;
        }

        public virtual byte[] GetMessageBytes()
        {
            CheckForBytes();
            return Bytes[0];
        }

        public virtual byte[] GetMessageBytes(string encoding)
        {
            CheckForBytes();

            // Names must match exactly, including case. Index 0 is searched too, so asking for the
            // primary encoding returns the original array without transcoding.
            for (int i = 0; i < NumTranscodings; i++)
            {
                if (Encodings[i].Equals(encoding))
                {
                    return Bytes[i];
                }
            }

            // Try transcoding
            string ns = null;
            byte[] nb = null;
            try
            {
                // Each new transcoding decodes the primary bytes again rather than using the
                // cached String.
                ns = StringSupport.CreateString(Bytes[0], Encodings[0]);
            }
            catch (JUnsupportedEncodingException e)
            {
                throw new System.InvalidOperationException("Encoding " + Encodings[0] + " isn't recognized by the system");
            }
            try
            {
                nb = StringSupport.GetBytes(ns, encoding);
            }
            catch (JUnsupportedEncodingException e)
            {
                throw new System.InvalidOperationException("Encoding " + encoding + " isn't recognized by the system");
            }

            // Enlarge arrays if necessary
            if (NumTranscodings == Encodings.Length)
            {
                // For example, when all 5 starting slots are used, adding a sixth encoding grows
                // both arrays to 10.
                int newSize = NumTranscodings * 2;
                byte[][] tmpBytes = new byte[newSize][];
                string[] tmpEncodings = new string[newSize];
                for (int i = 0; i < NumTranscodings; i++)
                {
                    tmpBytes[i] = Bytes[i];
                }
                for (int i = 0; i < NumTranscodings; i++)
                {
                    tmpEncodings[i] = Encodings[i];
                }
                Bytes = tmpBytes;
                Encodings = tmpEncodings;
            }

            Bytes[NumTranscodings] = nb;
            // The post-increment fills the same slot that Bytes used on the line above, then
            // advances the count.
            Encodings[NumTranscodings++] = encoding;

            return nb;
        }

        private void CheckForBytes()
        {
            // The count stays 0 from construction until SetBytes runs.
            if (NumTranscodings < 1)
            {
                throw new System.InvalidOperationException("No bytes are present in the log record.");
            }
        }
    }
}
