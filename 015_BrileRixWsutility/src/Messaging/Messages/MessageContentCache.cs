/*
 * Base class holding one message body in up to three forms (bytes, string and parsed document)
 * plus modified and invalid flags and an optional owner. The owner's media type carries a charset
 * parameter that serves as the external encoding: GetEncoding reads it, and SetEncoding rewrites
 * it, marking the content modified when it changes. The Set...From... methods fill one cached form
 * from another and throw InvalidOperationException when the source form is null. The Build...
 * methods return bytes in a requested encoding, converting through the string or the document when
 * the stored charset differs. Conversion failures surface as MessageConversionException carrying
 * the source data.
 */
using System;
using BrileRix.Protocol.Mime;
using BrileRix.Xmlaccess;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;
using BrileRix.Util;

namespace BrileRix.Wsutility.Messaging.Messages
{
	public class MessageContentCache
	{
		public virtual bool IsModified()
		{
        return M_modified;
		}

		protected internal virtual void  SetModified()
		{
			// The owner, if set, is told of every change through ContentChanged.
			M_modified = true;
			if (M_owner != null)
				M_owner.ContentChanged();
		}

		public virtual void  SetInvalid()
		{
			// Bytes are kept; subclasses treat the invalid flag as the signal to fetch fresh bytes
			// from the owner.
			M_string = null;
			M_doc = null;
			M_invalid = true;
		}

		public virtual void  ClearModified()
		{
			M_modified = false;
		}

		public virtual void  SetOwner(MessageContentOwner owner)
		{
			M_owner = owner;
		}

		protected internal virtual String GetEncoding()
		{
			// This is the charset parameter, or "US-ASCII" for a text type with no charset, or
			// null when there is no owner or media type.
			return MessageUtils.ReadExternalEncoding(M_owner);
		}

		protected internal virtual void  SetEncoding(String encoding)
		{
			// With no owner or no media type, there is nowhere to store the encoding, so nothing
			// changes.
			if (M_owner == null)
				return ;
			MimeType mt = M_owner.GetMediaType();
			if (mt == null)
				return ;
			// Three cases: no charset yet and a non-null encoding adds it, a null encoding removes
			// an existing one, and a different name replaces it; "utf-8" against "UTF-8" counts as
			// equal and changes nothing.
			String oldEncoding = mt.GetParam(MessageContentCache.CHARSET);
			if (oldEncoding == null)
			{
				if (encoding != null)
				{
					mt.SetParam(MessageContentCache.CHARSET, encoding);
					SetModified();
				}
			}
			else if (encoding == null)
			{
				mt.RemoveParam(MessageContentCache.CHARSET);
				SetModified();
			}
			else if (!StringSupport.EqualsIgnoreCase(oldEncoding, encoding))
			{
				mt.SetParam(MessageContentCache.CHARSET, encoding);
				SetModified();
			}
		}

		public virtual bool BytesExistForEncoding(String encoding)
		{
			// True only when bytes are cached and GetEncoding() matches the requested name
			// according to ObjectUtil.Equals2.
			if (M_bytes != null)
				return ObjectUtil.Equals2(GetEncoding(), encoding);
				
			return false;
		}

		protected internal byte[] BuildBytesFromBytes(String encoding)
		{
			if (M_bytes == null)
				throw new System.InvalidOperationException("no message content is available");
			if (encoding == null)
				throw new System.NullReferenceException("encoding == null in buildBytesFromBytes");
			
			// For example, a stored "UTF-8" with a request for "UTF-8" returns the cached array,
			// while a request for "ISO-8859-1" decodes to a string and encodes again.
			String externalEncoding = GetEncoding();
			
			// With no declared charset, parsing the document is used to find one; the parsed
			// document's charset is then stored on the owner.
			if (externalEncoding == null)
			{
				SetDocFromBytes(); // generate M_doc from M_bytes
				// Writes the parsed document's encoding into the owner's charset as a side effect,
				// which marks the content modified.
				SetEncoding(M_doc.GetEncoding());
				// Without this check, BuildBytesFromDoc would call back into this method and reach
				// this branch again endlessly.
				if (GetEncoding() == null)
					throw new System.InvalidOperationException("Failed to determine the encoding of a document by " + "parsing it.");
				return BuildBytesFromDoc(encoding);
			}
			else if (externalEncoding.Equals(encoding))
			{
				return M_bytes;
			}
			else
			{
				// A cached string is reused rather than decoded again.
				if (M_string == null)
					SetStringFromBytes(); // generate M_string from M_bytes
				return BuildBytesFromString(encoding);
			}
		}

		protected internal byte[] BuildBytesFromString(String encoding)
		{
			
			if (M_string == null)
				throw new System.InvalidOperationException("no message content is available");

			if (encoding == null)
				throw new System.ArgumentException("encoding == null in buildBytesFromString");
			

			try
			{
				return StringSupport.GetBytes(M_string, encoding);
			}
            catch (JUnsupportedEncodingException e)
			{
				Exception npe =  new MessageConversionException("Encoding failed to convert from a string to bytes " + "because '" + (encoding) + "' is an unsupported encoding").SetSource(M_string);
                if (npe == e) throw;
                throw npe;
			}
		}

		protected internal byte[] BuildBytesFromDoc(String encoding)
		{

			if (encoding == null)
				throw new System.NullReferenceException("encoding == null in setBytesFromDoc");

			// Overwrites M_bytes with the document's source and sets the charset, so the call that
			// follows finds an encoding.
			SetBytesFromDoc(); // generate M_bytes from M_doc with original encoding
			return BuildBytesFromBytes(encoding); // set M_bytes with new encoding
		}

		protected internal void SetBytesFromBytes(String encoding)
		{
			M_bytes = BuildBytesFromBytes(encoding);
			// Records the new encoding so later decoding of M_bytes uses it.
			SetEncoding(encoding);
		}

		protected internal void SetBytesFromString()
		{
			if (M_string == null)
				throw new System.InvalidOperationException("no message content is available");
				
			// The overload without an encoding ignores the owner's charset.
			M_bytes = StringSupport.GetBytes(M_string);
		}

		protected internal void  SetBytesFromString(String encoding)
		{
			if (M_string == null)
				throw new System.InvalidOperationException("no message content is available");

			if (encoding == null)
				throw new System.ArgumentException("encoding == null in setBytesFromString");
			
			try
			{
				M_bytes = StringSupport.GetBytes(M_string, encoding);
			}
            catch (JUnsupportedEncodingException e)
			{
				Exception npe =  new MessageConversionException("Encoding failed to convert from a string to bytes " + "because '" + (encoding) + "' is an unsupported encoding").SetSource(M_string);
                if (npe == e) throw;
                throw npe;
			}
		}

		protected internal void  SetBytesFromDoc()
		{
			if (M_doc == null)
				throw new System.InvalidOperationException("no message content is available");
			M_bytes = M_doc.GetSource();
			SetEncoding(M_doc.GetEncoding());
		}

		protected internal void SetBytesFromDoc(String encoding)
		{

			if (encoding == null)
				throw new System.NullReferenceException("encoding == null in setBytesFromDoc");

			SetBytesFromDoc(); // generate M_bytes from M_doc with original encoding
			SetBytesFromBytes(encoding); // set M_bytes with new encoding
		}

		protected internal void  SetStringFromBytes()
		{
			if (M_bytes == null)
				throw new System.InvalidOperationException("no message content is available");

			// With no charset, the bytes are decoded by the overload without an encoding.
			String encoding = GetEncoding();
			if (encoding == null)
				M_string =  StringSupport.CreateString(M_bytes);
			else
			{
				try
				{
					M_string = StringSupport.CreateString(M_bytes, encoding);
				}
                catch (JUnsupportedEncodingException e)
				{
					Exception npe =  new MessageConversionException("Decoding failed to convert from bytes to a string " + "because '" + (encoding) + "' is an unsupported encoding").SetSource(M_bytes, encoding);
                    if (npe == e) throw;
                    throw npe;
				}
			}
		}

		protected internal void  SetStringFromDoc()
		{
			if (M_doc == null)
				throw new System.InvalidOperationException("no message content is available");

            // A document that kept its source bytes is decoded from them and its encoding is
            // adopted. Otherwise the DOM is serialized through an identity transform, which sets
            // only M_string.
            if (M_doc.HasSource())
            {
                M_bytes = M_doc.GetSource();
                SetEncoding(M_doc.GetEncoding());
                SetStringFromBytes();
            }
            else
            {
                try
                {
                    System.Xml.XmlElement el = M_doc.GetDOM().DocumentElement;
                    IdentityTransformer transformer = XSLTFactory.NewIdentityTransformer();
                    M_string = transformer.TransformToString(el);
                }
                catch (System.Xml.Xsl.XsltException e)
                {
                    Exception npe = new MessageConversionException(
                            "Identity transform failed to convert from a DOM element to a string", e);
                    if (npe == e) throw;
                    throw npe;
                }
            }
		}

		protected internal void  SetDocFromBytes()
		{
			if (M_bytes == null)
				throw new System.InvalidOperationException("no message content is available");

			String encoding = GetEncoding();
			try
			{
				// The external encoding may be null here and is passed to the parser as is.
				M_doc = DocumentInstanceFactory.Create(M_bytes, encoding, false, ParserFeatures.AP_INCREMENTAL);
			}
            catch (Exception e)
			{
				Exception npe = new MessageConversionException("XML parse failed to build a document from bytes", e).SetSource(M_bytes, encoding);
                if (npe == e) throw;
                throw npe;
			}
		}

		protected internal void  SetDocFromString()
		{
			if (M_string == null)
				throw new System.InvalidOperationException("no message content is available");
			
			try
			{
				M_doc = DocumentInstanceFactory.Create(M_string, false, ParserFeatures.AP_INCREMENTAL);
			}
            catch (Exception e)
			{
				Exception npe = new MessageConversionException("XML parse failed to build a document from a string", e).SetSource(M_string);
                if (npe == e) throw;
                throw npe;
			}
		}


		/// <summary>
		/// Set by SetModified and cleared only by ClearModified.
		/// </summary>
		protected internal bool M_modified;
        /// <summary>
        /// When true, M_bytes is stale and subclasses fetch bytes from the owner.
        /// </summary>
        protected internal bool M_invalid;
        protected internal MessageContentOwner M_owner;

        /// <summary>
        /// Maintained by subclasses; this class never reads or writes it.
        /// </summary>
        protected internal bool M_hasContent;
        protected internal byte[] M_bytes;
        protected internal String M_string;
        protected internal DocumentInstance M_doc;

        private const String CHARSET = "charset";
	}
}
