/*
 * Names the MIME header fields shared by packaging and transport code, and reads or writes a
 * message's Content-Length header as an int through the message's own MIME header accessors.
 */
using System;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Packagings.Mime
{
    /// <summary>
    /// Some core constants used in Mime headers by multiple protocols.
    /// </summary>
    public class MimeUtils : MessageUtils
    {
        public const string CONTENT_ID = "Content-Id";
        public const string CONTENT_LENGTH = "Content-Length";
        public const string CONTENT_TE = "Content-Transfer-Encoding";
        public const string CONTENT_TYPE = "Content-Type";
        public const string MIME_VERSION = "MIME-Version";
        public const string VERSION_1 = "1.0";
        public static int GetContentLength(MimeMessage msg)
        {
            // Returns -1 when the header is absent or is not a parseable number; for example "42"
            // gives 42 and "4k" gives -1.
            string s = msg.GetMimeHeader(CONTENT_LENGTH);
            int i;
            if (s == null)
            {
                i = -1;
            }
            else
            {
                try
                {
                    i = JInteger.ParseInt(s);
                }
                catch (FormatException)
                {
                    i = -1;
                }
            }
            return i;
        }

        public static void SetContentLength(MimeMessage msg, int len)
        {
            string s = JInteger.ToString(len);
            // Replaces any existing value with the decimal text, so 512 becomes "512".
            msg.SetMimeHeader(CONTENT_LENGTH, s);
        }
    }
}
