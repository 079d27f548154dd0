/*
 * Tests DIME packaging of a two-part message made of a SOAP envelope and a second part. The
 * message is built from a part list, and its byte content is read back into a fresh message that
 * is given only those bytes and the same media type. The same bytes are then served by a local
 * QuoteService as a reply to a SOAP client. The client returns the envelope as the reply document
 * and the second part as its one attachment.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Framework.Net;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings.Dime.Wse;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Xmlaccess;
using Xunit;

namespace BrileRix.Tests.Wsutility {
	public class DimeTests {
		private static readonly string ENVELOPE =
			QuoteService.Envelope("<q:GetQuoteResponse xmlns:q='" + QuoteService.NS + "'><q:price>42.5</q:price></q:GetQuoteResponse>");

		/// <summary>A message of two parts, the envelope and a picture, packaged as DIME.</summary>
		private static BasicHttpResponseMessage DimeMessage() {
			// Modman starts the DIME packaging protocol this way.
			new WseDimePackagingProtocol().Initialize(null);
			// Each part keeps the order it was added in, so the envelope is part 0.
			WseDimeMessagePartList parts = new WseDimeMessagePartList();
			AddPart(parts, "soap", "text/xml", ENVELOPE);
			AddPart(parts, "picture", "image/png", "not really a picture");
			BasicHttpResponseMessage message = new BasicHttpResponseMessage();
			// The content is a byte cache over the message; once the part list is set,
			// GetBytesContent yields the packaged bytes.
			message.SetMessageContent(new BytesMessageContentCache(message));
			message.SetPartList(parts);
			return message;
		}

		private static void AddPart(WseDimeMessagePartList parts, string id, string type, string body) {
			// The list creates each part, which then gets a content id, a media type and a UTF-8
			// body before being added.
			MessagePart part = parts.CreatePart();
			part.SetContentId(id);
			part.SetMediaType(new MimeType(type));
			part.GetMessageContent().SetBytesContent(Encoding.UTF8.GetBytes(body));
			parts.AddPart(part);
		}

		[Fact]
		public void WritesAMultiPartMessageAsDimeAndReadsItBack() {
			BasicHttpResponseMessage written = DimeMessage();
			byte[] wire = written.GetMessageContent().GetBytesContent();

			BasicHttpResponseMessage read = new BasicHttpResponseMessage();
			// Only the raw bytes and the media type are given to the new message; its parts come
			// from parsing them.
			read.SetMessageContent(new BytesMessageContentCache(read, wire));
			read.SetMediaType(new MimeType(written.GetMediaType().ToString()));

			Assert.True(read.IsMultiPart());
			MessagePartList parts = read.GetPartList();
			Assert.Equal(2, parts.Size());
			Assert.Equal(ENVELOPE, Encoding.UTF8.GetString(parts.GetPart(0).GetMessageContent().GetBytesContent()));
			// The part added with the id "picture" is found by the id "cid:picture".
			MessagePart picture = parts.GetPartByContentId("cid:picture");
			Assert.Equal("image/png", picture.GetMediaType().ToString());
			Assert.Equal("not really a picture", Encoding.UTF8.GetString(picture.GetMessageContent().GetBytesContent()));
		}

		[Fact]
		public void ReadsTheAttachmentsOfADimeReply() {
			byte[] wire = DimeMessage().GetMessageContent().GetBytesContent();
			// The local service answers any request with status 200, media type application/dime
			// and the DIME bytes.
			using (QuoteService service = new QuoteService(200, "application/dime", wire)) {
				SOAPClient client = new SOAPClient(new JUrl(service.Url), "urn:test:quote#GetQuote");
				Session session = new HTTPSession();
				XmlDocument reply = client.Call(session, DocumentInstanceFactory.Create(ENVELOPE, false)).GetDOM();

				Assert.Equal("42.5", reply.GetElementsByTagName("price", QuoteService.NS)[0].InnerText);
				// The envelope became the reply document, so only the second part remains as an
				// attachment.
				Attachments attachments = client.GetResponseAttachments(session);
				Assert.Equal(1, attachments.GetAttachmentCount());
				Assert.Equal("not really a picture", attachments.GetBodyString(0));
			}
		}
	}
}
