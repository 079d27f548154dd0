/*
 * Holds the parts of a DIME message and keeps an encoded copy of the whole DIME body alongside
 * them. Lists are built by parsing bytes from a message's content or from a file, or they start
 * empty. Parsing turns each record into a part, in order. Any change to the part sequence drops
 * the cached body, and a part edit sets a changed flag; in both cases the parent is told its part
 * list changed. FlushChanges re-encodes the body only while the list has a parent, and GetBytes
 * flushes before returning it.
 */
using System;
using Microsoft.Web.Services.Dime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Protocol.Mime;
using System.Collections;
using BrileRix.Framework.IO;

namespace BrileRix.Wsutility.Messaging.Packagings.Dime.Wse
{public class WseDimeMessagePartList : DimeMessagePartList
{

	/// <summary>
	/// Parts in DIME record order. Every entry is a WseDimeMessagePart, which the accessors cast
	/// to.
	/// </summary>
	private ArrayList m_parts = new ArrayList();				 
	/// <summary>
	/// Set when a part's content changed, and cleared by each flush that runs while a parent is
	/// attached.
	/// </summary>
	private bool m_partsChanged;		
	private MessagePartListOwner m_parent;	   
	/// <summary>
	/// Encoded DIME body; null means it must be rebuilt from the parts on the next flush.
	/// </summary>
	private byte[] m_dimeBody;		   

	public static bool match(Message msg)
	{
		MimeType type = msg.GetMediaType();
		return match(type);
	}

	public static bool match(MimeType type)
	{
		return MimeType.IsType(type, "application", "dime");
	}

	public static WseDimeMessagePartList Create(Message msg)
	{
		MessageContent content = msg.GetMessageContent();
		if (!content.HasContent())
		{
			// A message without content cannot be unpacked, so this is rejected before any
			// parsing.
			throw new System.ArgumentException("Can't create " + "WseDimeMessagePartList from a message "
							    + "that has no content");
		}
		byte[] bytes = content.GetBytesContent();
		return new WseDimeMessagePartList(bytes);
	}

	public static WseDimeMessagePartList Create(BrileRix.Framework.IO.JFile f)
	{
		string path = f.GetPath();
		System.IO.FileStream fin;
		try
		{
			fin = new System.IO.FileStream(path,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
		}
		catch (System.IO.IOException ex)
		{
			throw new MessageException("Couldn\'t read file " + path, ex);
		}
		catch (UnauthorizedAccessException ex)
		{
			throw new MessageException("Couldn\'t access file " + path, ex);
		}
		try
		{
			// The file stream is closed in every case, after the constructor has copied it into
			// memory.
			return new WseDimeMessagePartList(fin);
		}
		finally
		{
			fin.Close();
		}
	}

	public WseDimeMessagePartList()
	{
	}

	private WseDimeMessagePartList(byte[] bytes)
	{
		System.IO.MemoryStream baos = new System.IO.MemoryStream(bytes);
		DimeReader din = new DimeReader(baos);
		ReadParts(din);
		// The source bytes become the cached body, so a list left unchanged returns them as they
		// were.
		m_dimeBody = bytes;
	}

	private WseDimeMessagePartList(System.IO.Stream stream)
	{
		// Sizes the buffer to the bytes remaining from the current position, and rewinds it after
		// the copy so the reader starts at the beginning.
		long length = stream.Length - stream.Position;
		System.IO.MemoryStream baos = new System.IO.MemoryStream((int) length);
		BrileRix.Util.ByteOutputStream.CopyToStream(new NativeInputStream(stream), new NativeOutputStream(baos));
		baos.Position = 0;
		DimeReader din = new DimeReader(baos);
		ReadParts(din);
		m_dimeBody = baos.ToArray();
	}

	private void ReadParts(DimeReader din)
	{
		for (DimeRecord rec = din.ReadRecord(); rec != null; rec = din.ReadRecord())
		{
			WseDimeMessagePart part = new WseDimeMessagePart(this, rec);
			m_parts.Add(part);
		}
		din.Close();
	}

	public virtual MessagePartListOwner GetParent()
	{
		return m_parent;
	}

	public virtual void SetParent(MessagePartListOwner parent)
	{
		
				
				// Assigning null detaches the list without touching any message. Otherwise the
				// parent's media type is passed through MimeType.ReuseOrDefault with
				// application/dime and set back, and then the body is flushed.
				if ((m_parent = parent) == null)
						return;
				string mimeType = "application/dime";
				MimeType type = m_parent.GetMediaType();
				type = MimeType.ReuseOrDefault(type, mimeType);
				m_parent.SetMediaType(type);

				FlushChanges();
	}
	
	public virtual void FlushChanges()
	{
		if (m_parent != null)
		{
			// Rebuilds only when there is no cached body or a part changed; otherwise the cached
			// bytes are kept.
			if (m_dimeBody == null || m_partsChanged)
			{
				System.IO.MemoryStream baos = new System.IO.MemoryStream();
				DimeWriter dout = new DimeWriter(baos);
				
				// Writes all but the last part as ordinary records. For example, with 3 parts,
				// indices 0 and 1 are written here and index 2 below as the last record. An empty
				// list writes no records.
				for (int i = 0, limit = m_parts.Count - 1; i < limit; i++)
				{
					WseDimeMessagePart part = (WseDimeMessagePart) m_parts[i];
					part.writeTo(dout, false);
				}
				if (m_parts.Count > 0)
				{
					WseDimeMessagePart part = (WseDimeMessagePart) m_parts[m_parts.Count - 1];
					part.writeTo(dout, true);
				}

				dout.Close();
				baos.Close();
				m_dimeBody = baos.ToArray();
			}
			m_partsChanged = false;
		}
	}

	public virtual int Size()
	{
		return m_parts.Count;
	}

	public virtual MessagePart GetPart(int partNumber)
	{
		return (WseDimeMessagePart) m_parts[partNumber];
	}

	public virtual MessagePart GetPartByContentId(string contentId)
	{
		if (contentId == null)
			throw new System.NullReferenceException("contentId");
		// A cid: prefix is stripped, so both "cid:abc" and "abc" match a part whose content id is
		// "abc". The first match wins, and null means none matched.
		if (contentId.StartsWith("cid:"))
		{
			contentId = contentId.Substring(4);
		}
		for (int i = 0, limit = m_parts.Count; i < limit; i++)
		{
			MessagePart part = (MessagePart) m_parts[i];
			string id = part.GetContentId();
			if (contentId.Equals(id))
				return part;
		}
		return null;
	}

	public virtual MessagePart CreatePart()
	{
		return new WseDimeMessagePart(this);
	}

	public virtual void AddPart(MessagePart part)
	{
		InsertPart(Size(), part);
	}

	public virtual void InsertPart(int partNumber, MessagePart part)
	{
		if (part == null)
			throw new System.NullReferenceException("part");
		// Only parts of this DIME type are accepted; any other MessagePart type fails this cast.
		WseDimeMessagePart dimePart = (WseDimeMessagePart) part;
		m_parts.Insert(partNumber, dimePart);
		setParentDirty();
		// Dropping the cached body forces the next flush to re-encode all parts.
		m_dimeBody = null;
	}

	public virtual void SetPart(int partNumber, MessagePart part)
	{
		if (part == null)
			throw new System.NullReferenceException("part");
		WseDimeMessagePart dimePart = (WseDimeMessagePart) part;
		m_parts[partNumber] = dimePart;
		setParentDirty();
		m_dimeBody = null;
	}

	public virtual void RemovePart(int partNumber)
	{
		m_parts.RemoveAt(partNumber);
		setParentDirty();
		m_dimeBody = null;
	}

	public virtual void DumpParts(MessageFormatter fmt)
	{
		for (int i = 0, limit = m_parts.Count; i < limit; i++)
		{
			WseDimeMessagePart part = (WseDimeMessagePart) m_parts[i];
			fmt.Message(part);
		}
	}

	internal virtual void partChanged()
	{
		m_partsChanged = true;
		setParentDirty();
	}

	public virtual void setParentDirty()
	{
		if (m_parent != null)
		{
			m_parent.PartListChanged();
		}
	}

	public virtual byte[] GetBytes()
	{
		FlushChanges();
		return m_dimeBody;
	}

	public virtual PackagingProtocol GetPackagingProtocol()
	{
		// Looks up the protocol registered under the DIME name rather than returning a fixed
		// instance.
		return PackagingFactory.FindProtocolByName("DIME");
	}
}
}
