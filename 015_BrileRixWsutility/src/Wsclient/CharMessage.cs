/*
 * Keeps message content mainly as a string. Each setter clears the other cached forms and fills
 * M_string from its input, while the getters build the document, node or bytes from that string
 * only on demand, through the conversion helpers of AbstractMessage. Conversion failures are not
 * thrown here but recorded with SetError, which keeps only the first error.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Protocol;
using BrileRix.Xmlaccess;
using Object = System.Object;

namespace BrileRix.Wsutility.Wsclient
{
	/// <summary>
	/// <tt>CharMessage</tt> is a an implementation of the 
	/// <tt>WSMessage</tt> interface optimized for messages with string content.
	/// </summary>
	/// 
	/// <seealso cref="WSMessage">
	/// </seealso>
	public class CharMessage : AbstractMessage
	{
		/// <summary>
		/// Create a <tt>CharMessage</tt>. </summary>
		public CharMessage()
		{
		}

		/// <summary>
		/// Create a <tt>CharMessage</tt> from a sender.
		/// </summary>
		/// <param name="sender">  the sender </param>
		public CharMessage(WSSender sender) : base(sender)
		{
		}

		/// <summary>
		/// Create a <tt>CharMessage</tt> from another <tt>WSMessage</tt>.
		/// </summary>
		/// <param name="request"> the request message </param>
		public CharMessage(WSMessage request) : base(request)
		{
		}

		public override DocumentInstance GetContentDocument()
		{
			if (M_doc == null)
			{
				if (M_string == null)
				{
					return null;
				}
				// If parsing fails the error is recorded and M_doc stays null, so a later call
				// parses again.
				DocFromString();
			}
			return M_doc;
		}

		public override XmlNode GetContentNode()
		{
			if (M_node == null)
			{
				if (M_string == null)
				{
					return null;
				}
				NodeFromString();
			}
			return M_node;
		}

		public override System.String GetContentString()
		{
			return M_string;
		}

		public override byte[] GetContentBytes(System.String encoding)
		{
			// Cached bytes are reused only if their encoding matches, so UTF-8 bytes asked for as
			// ISO-8859-1 are re-encoded from M_string; a null encoding that reaches
			// BytesFromString throws ArgumentException.
			if (!BytesExistForEncoding(encoding))
			{
				if (M_string == null)
				{
					return null;
				}
				BytesFromString(encoding);
			}
			return M_bytes;
		}

		public override void SetContentFromAttachments()
		{
			M_doc = null;
			M_node = null;
			M_string = null;
			BytesFromAttachments();
			// Decodes the root part with its own encoding; M_hasContent is set even if extraction
			// recorded an error.
			StringFromBytes();
			M_hasContent = true;
		}

		public override void SetContentDocument(DocumentInstance content)
		{
			M_doc = content;
			M_node = null;
			// Cleared so stale bytes are not served; StringFromDoc refills them when the document
			// keeps its source.
			M_bytes = null;
			M_encoding = null;
			StringFromDoc();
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
			M_bytes = null;
			M_encoding = null;
			StringFromNode();
			M_hasContent = true;
		}

		public override void SetContentBytes(byte[] content, System.String encoding)
		{
			M_doc = null;
			M_node = null;
			M_bytes = content;
			M_encoding = encoding;
			// A null encoding decodes with the default; an unsupported one records an error.
			StringFromBytes();
			M_hasContent = true;
		}

		public override void SetContentString(System.String content)
		{
			M_doc = null;
			M_node = null;
			M_bytes = null;
			M_encoding = null;
			M_string = content;
			M_hasContent = true;
		}
	}
}
