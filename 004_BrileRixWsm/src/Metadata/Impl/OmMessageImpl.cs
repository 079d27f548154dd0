/*
 * Wraps one request or response message whose document is either given ready-made or kept as text.
 * Text is parsed on the first call to GetDocumentInstance, which GetDocumentElement builds on.
 */
using System;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Xmlaccess;

namespace BrileRix.Metadata.Impl
{
    /// <summary>
    /// A request or response message with its size, held as a document instance; a message given
    /// as text is parsed on first use.
    /// </summary>
    [Serializable]
    public class OmMessageImpl : OmMessage
    {
        private string MText;

        /// <summary>
        /// Not serialized, so after deserialization this is null and is rebuilt from the text; a
        /// message made from a DocumentInstance has no text to rebuild from.
        /// </summary>
        [NonSerialized]
        private DocumentInstance MDocument;

        private bool MRequest;

        private long MSize;

        public OmMessageImpl(DocumentInstance di, bool request, long size)
        {
            MDocument = di;
            MRequest = request;
            MSize = size;
        }

        public OmMessageImpl(string document, bool request, long size)
        {
            MText = document;
            MRequest = request;
            MSize = size;
        }

        public virtual bool IsRequest()
        {
            return MRequest;
        }

        public virtual long GetSize()
        {
            return MSize;
        }

        public virtual DocumentInstance GetDocumentInstance()
        {
            if (MDocument == null && MText != null)
            {
                // The parsed result is cached here, so later calls reuse it instead of parsing
                // again.
                MDocument = DocumentInstanceFactory.Create(StringSupport.GetBytes(MText), false);
            }
            return MDocument;
        }

        public virtual XmlElement GetDocumentElement()
        {
            DocumentInstance di = GetDocumentInstance();
            return di == null ? null : di.GetDOM().DocumentElement;
        }
    }
}
