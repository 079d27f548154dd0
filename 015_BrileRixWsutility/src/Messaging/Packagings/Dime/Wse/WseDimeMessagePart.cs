/*
 * Represents one DIME record as a message part. It either reads a record's id, type and body bytes
 * into memory, or starts empty for new content. Later it writes itself back out as a record
 * through a DimeWriter supplied by its owning list. The raw DIME type and type format are kept
 * alongside a derived MIME media type, so writing reproduces the record's own type string. Body
 * edits reach the list through ContentChanged, which marks the list for re-encoding. Parts carry
 * no headers and no nested parts.
 */
using Microsoft.Web.Services.Dime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Protocol.Mime;

namespace BrileRix.Wsutility.Messaging.Packagings.Dime.Wse
{public class WseDimeMessagePart : DimeMessagePart
{

	private int m_chunkSize;			   // the maximum size of a data record.
	private string m_contentId;			   
	private TypeFormatEnum m_typeFormat;		   
	/// <summary>
	/// Raw DIME type string as read or set. It is written back verbatim, and as an empty string
	/// when null.
	/// </summary>
	private string m_type;				
	private WseDimeMessagePartList m_list;		   
	private MimeType m_mediaType;		
	private BytesMessageContentCache m_body;   

	/// <summary>
	/// Constructor for new parts: no type format or type yet, and an empty body cache tied to this
	/// part.
	/// </summary>
	internal WseDimeMessagePart(WseDimeMessagePartList list)
	{
		m_list = list;
		m_typeFormat = TypeFormatEnum.None;
		m_type = null;
		m_body = new BytesMessageContentCache(this);
	}

	internal WseDimeMessagePart(WseDimeMessagePartList list, DimeRecord rec)
	{
		m_list = list;
		m_chunkSize = rec.ChunkSize;
		m_contentId = rec.Id;
		AssignMediaType(rec.TypeFormat, rec.Type);
		byte[] bytes;
		// Copies the whole record body into memory in 4096-byte reads, so the stream and record
		// can be closed while the bytes outlive the reader.
		System.IO.MemoryStream baos = new System.IO.MemoryStream();
		System.IO.Stream stream = rec.BodyStream;
		byte[] buffer = new byte[4096];
		int n = stream.Read(buffer, 0, buffer.Length);
		while (n > 0)
		{
			baos.Write(buffer, 0, n);
			n = stream.Read(buffer, 0, buffer.Length);
		}
		stream.Close();
		rec.Close();
		bytes = baos.ToArray();
		m_body = new BytesMessageContentCache(this, bytes);

	}

	private void AssignMediaType(TypeFormatEnum format, string type)
	{
		m_typeFormat = format;
		m_type = type;

		string medType = m_type;
		try
		{
			// MediaType keeps the type string as it is, AbsoluteUri is mapped through DimeUtils,
			// and any other format falls back to application/octet-stream.
			switch (m_typeFormat)
			{

			case TypeFormatEnum.MediaType:
				break;
			case TypeFormatEnum.AbsoluteUri:
				medType = DimeUtils.MapDimeType(medType, null);
				break;
			default:
				medType = "application/octet-stream";
				break;
			}
			// A null type string leaves the media type null rather than failing.
			m_mediaType = (medType == null ? null : new MimeType(medType));
		}
		catch (MimeTypeFormatException ex)
		{
			// A malformed type string becomes a MessageException that names both the derived value
			// and the raw DIME type.
			throw new MessageException("Failed to parse \'" + medType
				+ "\' as a MIME media type (derived from \'" + m_type
				+ "\')", ex);
		}
	}

	internal void writeTo(DimeWriter dout, bool last)
	{
		byte[] data = m_body.GetBytesContent();
		int len = data.Length;
		string type = (m_type == null ? "" : m_type);
		DimeRecord rec;
		// Only the list's final part is written with last set to true and gets LastRecord; every
		// earlier part uses NewRecord.
		if (last)
		{
			rec = dout.LastRecord(m_contentId,
						   type,
						   m_typeFormat,
						   len);
		}
		else
		{
			rec = dout.NewRecord(m_contentId,
					      type,
					      m_typeFormat,
					      len);
		}
		System.IO.Stream stream = rec.BodyStream;
		stream.Write(data,0,len);
		rec.Close();
	}

	public virtual void FlushChanges()
	{
	}

	public virtual MimeType GetMediaType()
	{
		return m_mediaType;
	}

	public virtual void SetMediaType(MimeType type)
	{
		m_mediaType = type;
		// Switches the record to the MediaType format with the type's string form, so a later
		// write emits it directly; passing null throws here.
		m_type = m_mediaType.ToString();
		m_typeFormat = TypeFormatEnum.MediaType;
	}

	public virtual string GetContentId()
	{
		return m_contentId;
	}

	public virtual void SetContentId(string contentId)
	{
		m_contentId = contentId;
	}

	public virtual int GetContentLength()
	{
		// -1 signals that there is no content, which is distinct from an empty body of length 0.
		return (!m_body.HasContent() ? -1 : m_body.GetBytesContent().Length);
	}

	public virtual string GetMessageTypeName()
	{
		return "WseDimeMessagePart";
	}

	public virtual string GetMessageHeader(string name)
	{
		return null;
	}

	public virtual void AddMessageHeader(string name, string value)
	{
	}

	public virtual void SetMessageHeader(string name, string value)
	{
	}

	public virtual MessageHeaderIterator GetMessageHeaders()
	{
		return new HeaderIterator();
	}

	public virtual bool IsMultiPart()
	{
		return false;
	}

	public virtual MessagePartList GetPartList()
	{
		throw Util.ObjectUtil.UnsupportedOperation(this);
	}

	public virtual void SetPartList(MessagePartList parts)
	{
		throw Util.ObjectUtil.UnsupportedOperation(this);
	}

	public virtual MessageContent GetMessageContent()
	{
		return m_body;
	}

	public virtual void DumpProperties(MessageFormatter fmt)
	{
		MessageUtils.DumpPartProperties(fmt, this);
	}

	public virtual void ContentChanged()
	{
		// Marks the owning list as changed and notifies its parent, so the list's next flush
		// re-encodes every part.
		m_list.partChanged();
	}

	public virtual byte[] CalculateBytes()
	{
		throw Util.ObjectUtil.UnsupportedOperation(this);
	}
}

/// <summary>
/// Header iterator that is empty from the start: Next returns false on its first call, since these
/// parts carry no headers.
/// </summary>
class HeaderIterator : MessageHeaderIterator
{
	public virtual bool Next()
	{
		return false;
	}

	public virtual string Name()
	{
		return null;
	}

	public virtual string Value()
	{
		return null;
	}
}
}
