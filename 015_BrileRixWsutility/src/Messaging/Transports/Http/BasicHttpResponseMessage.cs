using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Basic;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Transports.Http
{public class BasicHttpResponseMessage : BasicResponseMessage
	, HttpResponseMessage

{

	protected internal int M_statusCode;

	public override string GetMessageTypeName()
	{
		return "BasicHttpResponseMessage";
	}

	/// <summary>
	/// Mirrors the media type into the Content-Type header; a null type passes a null header value.
	/// </summary>
	public override void SetMediaType(MimeType type)
	{
		base.SetMediaType(type);
		// this might seem odd, but it pushed cleanly up the delegation chain, setting the header.
		// setting a null value as ContentType doesn't seem to be breaking anything...
		string value = type == null ? null : type.ToString();
		SetMessageHeader("Content-Type", value);
	}

	public virtual int GetHttpStatusCode()
	{
		return M_statusCode;
	}

	public virtual void SetHttpStatusCode(int code)
	{
		M_statusCode = code;
	}

	public virtual string GetMimeHeader(string name)
	{
		return HttpUtils.GetMimeHeaderValue(this, name);
	}

	public virtual void AddMimeHeader(string name, string value)
	{
		AddMessageHeader(name, value);
	}

	public virtual void SetMimeHeader(string name, string value)
	{
		SetMessageHeader(name, value);
	}

	public virtual MessageHeaderIterator GetMimeHeaders()
	{
		return new HttpMimeHeaderIterator(this);
	}

	public override void DumpProperties(MessageFormatter fmt)
	{
		HttpUtils.DumpHttpResponseProperties(fmt, this);
	}
	// There is a need to have a content length header because of the ASP transport
	// when it tries to set Content-Length right after there are headers
	// sent out.  This causes an exception.
	// Invoking this method causes the ASP transport to compute the length
	// before sending off the headers.
	public virtual int GetContentLength()
	{
		MessageContent content = GetMessageContent();
		if (content != null)
		{
			try
			{
				byte[] content_body = content.GetBytesContent();
				if (content_body == null)
				{
					return 0;
				}
				return content_body.Length;
			}
			catch (MessageException)
			{
				return 0;
			}
		}
		return 0;
	}
}
}
