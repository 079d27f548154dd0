/*
 * Wraps a byte-array output stream as the bytes source of a message content cache, so content can
 * still be written to the stream after the cache is created. While the stream field is non-null,
 * each getter first copies the stream's current bytes into the inherited M_bytes and then lets the
 * base class turn them into string or document form. The size query reads the stream directly. Any
 * setter or SetInvalid drops the stream, after which the base cache behaves as usual.
 */
using System;
using BrileRix.Framework.IO;
using BrileRix.Logging;
using BrileRix.Xmlaccess;

namespace BrileRix.Wsutility.Messaging.Messages
{
    /// <summary>
    /// A message <see cref="MessageContentCache">content cache</see> that handles
    /// Byte Stream message <see cref="MessageContentFacet">facets</see>.<br/>
    /// In addition to the lazy translation between each format on demand as
    /// do all simple <see cref="AbstractMessageContentCache">cache</see>'s,
    /// also laziy convert to/from a
    /// <see cref="JByteArrayOutputStream">byte array output stream</see>.
    /// </summary>
    public class BytesStreamMessageContentCache : BytesMessageContentCache
    {
        /// <summary>
        /// Live bytes source. It is null once content is replaced or invalidated, which turns off
        /// every override below.
        /// </summary>
        internal JByteArrayOutputStream M_stream;

        /// <summary>
        /// The base cache starts with no byte array; bytes come from the stream on the first read.
        /// </summary>
        public BytesStreamMessageContentCache(MessageContentOwner owner, JByteArrayOutputStream stream)
            : base(owner, null)
        {
            M_stream = stream;
        }

        public override bool HasFacet(MessageContentFacet facet)
        {
            if (facet == MessageContentFacet.BYTES)
            {
                if (M_stream != null)
                {
                    return true;
                }
            }
            return base.HasFacet(facet);
        }

        public override byte[] GetBytesContent()
        {
            if (M_stream != null)
            {
                // Re-read on every call so that bytes written to the stream since the last read
                // are included.
                M_bytes = M_stream.ToByteArray();
            }
            return base.GetBytesContent();
        }

        public override void SetInvalid()
        {
            M_stream = null;
            base.SetInvalid();
        }

        public override int GetBytesSize()
        {
            if (M_stream != null)
            {
                // Uses the stream's size without building an array.
                return M_stream.Size();
            }
            return base.GetBytesSize();
        }

        public override void SetBytesContent(byte[] content)
        {
            base.SetBytesContent(content);
            // Cleared after the base set, otherwise the next getter would overwrite the new
            // content with the stream's bytes.
            M_stream = null;
        }

        public override void SetStringContent(string content)
        {
            base.SetStringContent(content);
            M_stream=null;
        }

        public override string GetStringContent()
        {
            if (M_stream != null)
            {
                M_bytes = M_stream.ToByteArray();
            }
            return base.GetStringContent();
        }

        public override void SetDocumentContent(DocumentInstance content)
        {
            base.SetDocumentContent(content);
            M_stream=null;
        }

        public override DocumentInstance GetDocumentContent()
        {
            if (M_stream != null)
            {
                M_bytes = M_stream.ToByteArray();
            }
            return base.GetDocumentContent();
        }
    }
}
