using System;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging;
using BrileRix.Util;
using System.Xml;

namespace BrileRix.Wsutility.Messaging.Messages
{
	public class MessageUtils
	{
		public static MimeType CreateMediaTypeFrom(String contentType)
		{
			if (contentType == null || (contentType.Length == 0))
				return null;

			try
			{
				return new MimeType(contentType);
			}
            catch (MimeTypeFormatException e)
			{
				// Media type parse errors surface as MessageFormatException.
				Exception nex = new MessageFormatException("Could not create media type: " + (e));
                if (nex == e) throw;
                throw nex;
			}
		}

		public static MimeType CreateMediaTypeFrom(String contentType, String encoding)
		{
			MimeType ct = CreateMediaTypeFrom(contentType);
			if (ct != null)
				UpdateExternalEncoding(ct, encoding);
			return ct;
		}

		public static String GetMediaTypeString(Message msg)
		{
			MimeType mt = msg.GetMediaType();
            return (mt == null) ? null : mt.ToString();
		}

		public static bool HasXmlContent(Message msg)
		{
            return MimeHelper.IsXML(msg.GetMediaType());
		}
		
		///
		/// Obtains the value of the character set encoding to be used externally,
		/// as defined by the media type of the MimeType object.
		///
        /// Returns: The character set encoding to be used externally between the
		/// client and the server.
		///
		public static String ReadExternalEncoding(Message msg)
		{
			if (msg == null)
				return null;
			
			MimeType mt = msg.GetMediaType();
			
			return ReadExternalEncoding(mt);
		}
		 
		///
		/// Obtains the value of the character set encoding to be used externally on the content,
		/// as defined by the media type of the MimeType object.
		///
		/// Returns: The character set encoding to be used externally between the
		/// client and the server.
		///
		public static String ReadExternalEncoding(MessageContentOwner msg)
		{
			if (msg == null)
				return null;
			MimeType mt = msg.GetMediaType();
			return ReadExternalEncoding(mt);
		}

		public static String ReadExternalEncoding(MimeType mt)
		{
			if (mt == null)
				return null;

			String enc = mt.GetParam("charset");
			// A text type with no charset is read as US-ASCII, for example "text/plain" gives
			// "US-ASCII" while "application/xml" gives null.
			if (enc == null && mt.IsType("text"))
				enc = "US-ASCII";
			return enc;
		}

		public static void  UpdateExternalEncoding(MimeType mt, String encoding)
		{
			// A null encoding removes the charset rather than storing an empty value.
			if (encoding == null)
				mt.RemoveParam("charset");
			else
				mt.SetParam("charset", encoding);
		}

		public static XmlElement GetElementContent(MessageContent mc)
		{
			// Forces parsing of the content into a document when none is cached.
			return mc.GetDocumentContent().GetDOM().DocumentElement;
		}

		public static void  DumpProperties(MessageFormatter fmt, Message msg)
		{
			fmt.Property("mediaType", msg.GetMediaType());
		}

		public static void  DumpPartProperties(MessageFormatter fmt, MessagePart msg)
		{
			DumpProperties(fmt, msg);
			fmt.Property("contentId", msg.GetContentId());
		}

		public static void  DumpTransportProperties(MessageFormatter fmt, TransportMessage msg)
		{
			DumpProperties(fmt, msg);
			fmt.Property("messageId", msg.GetMessageId());
		}

		public static void  DumpRequestProperties(MessageFormatter fmt, RequestMessage msg)
		{
			DumpTransportProperties(fmt, msg);
			fmt.Property("webMethod", msg.GetWebMethod());
			fmt.Property("soapAction", msg.GetSoapAction());
			fmt.Property("requestPath", msg.GetRequestPath());
			fmt.Property("requestUri", msg.GetRequestUri());
		}

		public static void  DumpResponseProperties(MessageFormatter fmt, ResponseMessage msg)
		{
			DumpTransportProperties(fmt, msg);
			fmt.Property("correlationId", msg.GetCorrelationId());
		}
	}
}
