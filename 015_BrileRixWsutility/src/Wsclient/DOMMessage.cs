using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Protocol;
using BrileRix.Xmlaccess;
using Object = System.Object;

namespace BrileRix.Wsutility.Wsclient
{
	/// <summary>
	/// <tt>DOMMessage</tt> is a an implementation of the 
	/// <tt>WSMessage</tt> interface optimized for messages that use a DOM as
	/// their internal representation.
	/// </summary>
	/// 
	/// <seealso cref="WSMessage">
	/// </seealso>
	public class DOMMessage : AbstractMessage
	{
		/// <summary>
		/// Create a <tt>DOMMessage</tt>.
		/// </summary>
		public DOMMessage()
		{
		}

		/// <summary>
		/// Create a <tt>DOMMessage</tt> from a sender.
		/// </summary>
		/// <param name="sender">  the sender </param>
		public DOMMessage(WSSender sender) : base(sender)
		{
		}

		/// <summary>
		/// Create a <tt>DOMMessage</tt> from another <tt>WSMessage</tt>.
		/// </summary>
		/// <param name="request"> the request message </param>
		public DOMMessage(WSMessage request) : base(request)
		{
		}

		public override DocumentInstance GetContentDocument()
		{
			if (M_doc == null)
			{
				// With no node set, DocFromNode records a "No message is available" error and this
				// returns null.
				DocFromNode();
			}
			return M_doc;
		}

		public override XmlNode GetContentNode()
		{
			// The node is the primary form and is returned as stored, without conversion.
			return M_node;
		}
  
		public override System.String GetContentString()
		{
			if (M_string == null)
			{
				StringFromNode();
			}
			return M_string;
		}

		public override byte[] GetContentBytes(System.String encoding)
		{
			if (!BytesExistForEncoding(encoding))
			{
				// The node is serialized again on every miss, replacing any earlier bytes.
				BytesFromNode(encoding);
			}
			return M_bytes;
		}
  
		public override void SetContentFromAttachments()
		{
			M_bytes = null;
			M_encoding = null;
			M_doc = null;
			M_node = null;
			M_string = null;
			// Attachments are parsed at once into a document and then its root element.
			NodeFromAttachments();
			M_hasContent = true;
		}
  
		public override void SetContentDocument(DocumentInstance content)
		{
			M_bytes = null;
			M_encoding = null;
			M_doc = content;
			M_node = null;
			M_string = null;
			// Only the element is derived; the document is kept too, so GetContentDocument returns
			// it without reserializing.
			NodeFromDoc();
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
			M_bytes = null;
			M_encoding = null;
			M_doc = null;
			M_node = content;
			// No conversion here; other forms are derived from this node when first requested.
			M_string = null;
			M_hasContent = true;
		}
  
		public override void SetContentBytes(byte[] content, System.String encoding)
		{
			M_bytes = content;
			M_encoding = encoding;
			M_doc = null;
			M_node = null;
			M_string = null;
			// Parsing is eager, so malformed bytes show up at once as a recorded error.
			NodeFromBytes();
			M_hasContent = true;
		}
  
		public override void SetContentString(System.String content)
		{
			M_bytes = null;
			M_encoding = null;
			M_doc = null;
			M_node = null;
			M_string = content;
			// Parsing is eager, so malformed text shows up at once as a recorded error.
			NodeFromString();
			M_hasContent = true;
		}
	}
}
