/*
 * Response message that writes straight to an ASP.NET HttpResponse. Added headers and the status
 * code go to the native response, while the body is buffered in a byte cache and written out only
 * by FlushChanges. A second constructor preloads body bytes and can route output to a separate
 * stream instead of the response's output stream. Header reads return null, since added headers
 * are held only on the native response.
 */
using System.Web;
using BrileRix.Wsutility.Messaging.Messages;
using System.IO;
using BrileRix.Wsutility.Messaging.Service;

namespace BrileRix.Wsutility.Messaging.Transports.Http.Asp
{public class ASPResponseMessage : BasicHttpResponseMessage
	, ListenerResponseMessage
	
{

	private HttpResponse m_resp;
	private MessageListener m_listener;

	private Stream m_outStream;

	public ASPResponseMessage(MessageListener listener, HttpResponse resp): base()
	{
		m_listener = listener;
		m_resp = resp;

		SetMessageContent(new BytesMessageContentCache());

		// The media type is taken from the response's content type only when one is set.
		// SetMediaType then routes back through the Content-Type header to the response's
		// ContentType.
		if (!(resp.ContentType == null || resp.ContentType.Equals("")))
			SetMediaType(MessageUtils.CreateMediaTypeFrom(resp.ContentType));
	}

	public ASPResponseMessage(MessageListener listener, HttpResponse resp, byte[] bytes, Stream outStream): base()
	{
		m_listener = listener;
		m_resp = resp;

		MessageContent mco = new BytesMessageContentCache();
		SetMessageContent(mco);

		mco.SetBytesContent(bytes);
		m_outStream = outStream;

		if (!(resp.ContentType == null || resp.ContentType.Equals("")))
			SetMediaType(MessageUtils.CreateMediaTypeFrom(resp.ContentType));
	}


	public virtual void SetOneWay()
	{
	}

	public override void AddMessageHeader(string name, string value)
	{
		m_resp.AppendHeader(name, value);
	}

	public override string GetMessageHeader(string name)
	{
		return null;
	}

	public override MessageHeaderIterator GetMessageHeaders()
	{
		return null;
	}

	public override string GetMessageTypeName()
	{
		return "ASPResponseMessage";
	}

	public override object GetNativeMessage()
	{
		return m_resp;
	}

	public override int GetHttpStatusCode()
	{
		return m_resp.StatusCode;
	}

	public override void SetHttpStatusCode(int status)
	{
		base.SetHttpStatusCode(status);
		m_resp.StatusCode = status;
	}

	public override void SetMessageHeader(string name, string value)
	{
		// http://support.microsoft.com/kb/812223/
		if (name == "Content-Type")
			m_resp.ContentType = value;
		else
			throw new System.InvalidOperationException("SetMessageHeader is not " + "allowed on ASP.NET.");
	}

	public override void FlushChanges()
	{

		// Prefers the stream given at construction. Content-Length is appended from the buffered
		// body; for example, a 512-byte body gives "Content-Length: 512", and an empty or null
		// body sends 0 with nothing written.
		Stream stream = m_outStream != null ? m_outStream : m_resp.OutputStream;
		if (stream != null) {
			byte[] content_body = GetMessageContent().GetBytesContent();
			if (content_body != null && content_body.Length > 0) {
				m_resp.AppendHeader("Content-Length", (content_body.Length).ToString());
				stream.Write(content_body, 0, content_body.Length);
			} else {
				// should inhibit the server from writing any data at all...
				m_resp.AppendHeader("Content-Length", "0");
			}
		}

		return;
	}
}
}
