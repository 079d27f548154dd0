using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Protocol;
using BrileRix.Xmlaccess;
using Object = System.Object;

namespace BrileRix.Wsutility.Wsclient
{
	/// <summary>
	/// <tt>ByteMessage</tt> is a an implementation of the 
	/// <tt>WSMessage</tt> interface optimized for messages with
	/// XML and character encodings.
	/// </summary>
	/// 
	/// <seealso cref="WSMessage">
	/// </seealso>
	public class ByteMessage : AbstractMessage
	{
		/// <summary>
		/// Create a <tt>ByteMessage</tt>.
		/// </summary>
		public ByteMessage()
		{
		}

		/// <summary>
		/// Create a <tt>ByteMessage</tt> from a sender.
		/// </summary>
		/// <param name="sender">  the sender </param>
		public ByteMessage(WSSender sender) : base(sender)
		{
		}

		/// <summary>
		/// Create a <tt>ByteMessage</tt> from another <tt>WSMessage</tt>.
		/// </summary>
		/// <param name="request"> the request message </param>
		public ByteMessage(WSMessage request) : base(request)
		{
		}

		public override DocumentInstance GetContentDocument()
		{
			if (M_doc == null)
			{
				// Empty bytes count as no content here, though the node and string getters would
				// try to convert them.
				if (M_bytes == null || M_bytes.Length == 0)
				{
					return null;
				}
				// A parse failure is recorded as the message error and null is returned, not an
				// exception.
				DocFromBytes();
			}
			return M_doc;
		}

		public override XmlNode GetContentNode()
		{
			if (M_node == null)
			{
				if (M_bytes == null)
				{
					return null;
				}
				NodeFromBytes();
			}
			return M_node;
		}

		public override System.String GetContentString()
		{
			if (M_string == null)
			{
				if (M_bytes == null)
				{
					return null;
				}
				StringFromBytes();
			}
			return M_string;
		}

		public override byte[] GetContentBytes(System.String encoding)
		{
			// A null encoding returns the stored bytes in whatever encoding they have.
			if (encoding != null && !BytesExistForEncoding(encoding))
			{
				if (M_bytes == null)
				{
					return null;
				}
				BytesFromBytes(encoding);
			}
			return M_bytes;
		}
  
		public override void SetContentFromAttachments()
		{
			M_doc = null;
			M_node = null;
			M_string = null;
			BytesFromAttachments();
			// Marked as having content even when extraction failed; check GetError for failure.
			M_hasContent = true;
		}
  
		public override void SetContentDocument(DocumentInstance content)
		{
			M_doc = content;
			M_node = null;
			M_string = null;
			// Re-encodes to the document's own encoding, so the bytes come straight from its
			// source.
			BytesFromDoc(content.GetEncoding());
			M_hasContent = true;
		}

		public override void SetContentNode(XmlNode content)
		{
			if (NodeSupport.GetNodeType(content) == NodeSupport.DOCUMENT_NODE)
			{
				content = ((XmlDocument) content).DocumentElement;
			}
			if (NodeSupport.GetNodeType(content) != NodeSupport.ELEMENT_NODE)
			{
				throw new System.ArgumentException("Only ELEMENT nodes may be sent to remote services.");
			}
			M_doc = null;
			M_node = content;
			M_string = null;
			// Serializes at once using the transformer's default encoding, so the byte form is
			// always present.
			BytesFromNode(null);
			M_hasContent = true;
		}

		public override void SetContentBytes(byte[] content, System.String encoding)
		{
			// Bytes are stored as given; other forms are left null and built only when requested.
			M_bytes = content;
			M_doc = null;
			M_encoding = encoding;
			M_node = null;
			M_string = null;
			M_hasContent = true;
		}
		
		public override void SetContentString(System.String content)
		{
			M_doc = null;
			M_node = null;
			M_string = content;
			// Strings are always stored as UTF-8 bytes.
			M_encoding = UTF_8_ENCODING;
			BytesFromString(UTF_8_ENCODING);
			M_hasContent = true;
		}
	}
}
