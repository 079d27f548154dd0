/*
 * Content holder that keeps a message body as bytes and derives the string and document forms from
 * those bytes on demand, using the base-class conversions. Each setter stores the new form, clears
 * the other forms, rebuilds the bytes where needed, marks the content modified (notifying the
 * owner) and clears the invalid flag. After SetInvalid, reading the bytes fetches them again from
 * the owner's CalculateBytes.
 */
using System;
using BrileRix.Xmlaccess;
using BrileRix.Framework.IO;
using BrileRix.Util;

namespace BrileRix.Wsutility.Messaging.Messages
{
	public class BytesMessageContentCache : MessageContentCache, MessageContent
	{
		public static BytesMessageContentCache Create(MessageContentOwner owner, JInputStream input, int len)
		{
			byte[] b = BytesMessageUtils.ReadBytes(input, len);
			return new BytesMessageContentCache(owner, b);
		}

		public BytesMessageContentCache()
		{
		}

		public BytesMessageContentCache(byte[] b)
		{
			M_bytes = b;
			M_hasContent = true;
		}

		public BytesMessageContentCache(MessageContentOwner owner)
		{
			M_owner = owner;
		}

		public BytesMessageContentCache(MessageContentOwner owner, byte[] b)
		{
			M_owner = owner;
			M_bytes = b;
			M_hasContent = true;
		}

		//
		// <start implements="wsutility.MessageContent">
		public virtual bool HasContent()
		{
			// An invalid, empty cache tries to pull bytes from its owner before answering; a
			// conversion failure there simply leaves the answer false.
			if ((M_invalid) && (!M_hasContent))
			{
				try 
				{
					GetBytesContent();
				}
				catch (MessageConversionException) {}
			}
			return M_hasContent;
		}

		public virtual bool HasFacet(MessageContentFacet facet)
		{
            // Reports only the forms cached right now, not forms that could be derived; any other
            // facet throws InvalidOperationException.
            if (facet == MessageContentFacet.BYTES)
            {
                return (M_bytes != null);
            }
            else if (facet == MessageContentFacet.STRING)
            {
                return (M_string != null);
            }
            else if (facet == MessageContentFacet.DOCUMENT)
            {
                return (M_doc != null);
            }
            else
            {
                throw new InvalidOperationException();
            }
		}

		public virtual byte[] GetBytesContent()
		{
            if (M_invalid)
            {
                if (M_owner == null)
                {
                    throw new InvalidOperationException("Invalid BytesMessageContentCache " +
                            "does not have an owner.");
                }
                // M_invalid stays set here, so each call asks the owner again until a setter
                // clears it.
                M_bytes = M_owner.CalculateBytes();
                if (M_bytes != null)
                {
                    M_hasContent = true;
                }
            }
            return M_bytes;
		}

		public virtual int GetBytesSize()
		{
				// Gives -1 when no bytes are cached and does not trigger a fetch from the owner.
				return (M_bytes == null)?- 1:M_bytes.Length;
		}

		public virtual void SetBytesContent(byte[] content)
		{
				M_bytes = content;
				M_doc = null;
				M_string = null;
				M_hasContent = true;
				SetModified();
				M_invalid = false;
		}

		public virtual String GetStringContent()
		{
				if (M_string == null)
					SetStringFromBytes();
				return M_string;
		}

		public virtual void SetStringContent(String content)
		{
				// Cleared first, so if SetBytesFromString throws on a null string, the cache
				// reports no content and no document.
				M_hasContent = false;
				M_doc = null;
				M_string = content;
				// Uses the overload without an encoding, not the owner's charset.
				SetBytesFromString();
				M_hasContent = true;
				SetModified();
				M_invalid = false;
		}

		public virtual DocumentInstance GetDocumentContent()
		{
				if (M_doc == null)
					SetDocFromBytes();
				return M_doc;
		}

		public virtual void SetDocumentContent(DocumentInstance content)
		{
				M_hasContent = false;
				M_doc = content;
				M_string = null;
				// Taking bytes from the document also writes the document's encoding into the
				// owner's charset, which may itself mark the content modified.
				SetBytesFromDoc();
				M_hasContent = true;
				SetModified();
				M_invalid = false;
		}
	}
}
