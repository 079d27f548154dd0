using System;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings;
using BrileRix.Framework.Lang;

namespace BrileRix.Wsutility.Messaging.Basic
{public class BasicTransportMessage : TransportMessage, MessagePartListOwner, MessageContentOwner
{
	
	protected internal string M_messageId;
	protected internal MimeType M_mediaType;
	protected internal BasicHeaderBag M_headers = new BasicHeaderBag();
	
	protected internal PackagingProtocol M_partProtocol;
	
	protected internal MessagePartList M_parts;
	
	protected internal MessageContent M_content;
	

	public virtual string GetMessageTypeName()
	{
		return "BasicTransportMessage";
	}

	public virtual void CopyHeadersFrom(TransportMessage other)
	{
		MessageHeaderIterator it = other.GetMessageHeaders();
		while (it.Next())
		{
			AddMessageHeader(it.Name(), it.Value());
		}
	}

	/// <summary>
	/// The part list is moved before the content is set, since SetPartList invalidates this
	/// message's content.
	/// </summary>
	public virtual void CopyBodyFrom(TransportMessage other)
	{
		// if the protocol is known
		if (other.IsMultiPart())
		{
			SetPartList(other.GetPartList());
		}

		SetMessageContent(other.GetMessageContent());
	}

	public virtual MimeType GetMediaType()
	{
		return M_mediaType;
	}

	/// <summary>
	/// Keeps the part list only while the message stays multipart under the same packaging
	/// protocol; any other change drops it.
	/// </summary>
	public virtual void SetMediaType(MimeType type)
	{
		
		
		try
		{
			// if we're changing from not multi-part to multi-part that's ok.
			// if we're changing from multi-part to not multi-part that's OK
			// if we're changing from one multi-part type to another we need to invalidate the parts list.
			bool wasMultiPart = IsMultiPart();

			// save this INSIDE the try block so if we can't load the packaging protocol it'll
			// throw an exception but we'll still have the type set in the object.
			M_mediaType = type;


			PackagingProtocol newProtocol = PackagingFactory.FindProtocol(type);

			// check for the case where we're going to/from multi-part and the packaging protocol is changing.
			if (wasMultiPart)
			{
				if (newProtocol != null && newProtocol == M_partProtocol)
				{
					// keep the part list, nothing to do.
				}
				else
				{
					// zap the list...
					ClearPartList();
				}
			}
			else
			{
				M_parts = null;
				M_partProtocol = null;
			}
		}
		catch (MessageException)
		{
			M_mediaType = type;
			// zap the list...
			ClearPartList();
		}
	}

	public virtual string GetMessageId()
	{
		return M_messageId;
	}

	/// <summary>
	/// Finds the protocol lazily and caches NullPackagingProtocol when none matches, so later calls
	/// skip the factory search.
	/// </summary>
	public virtual bool IsMultiPart()
	{
			if (M_parts != null)
				return true;
			if (M_partProtocol == null)
			{
				// try to find the protocol associated with this message.
				M_partProtocol = PackagingFactory.FindProtocol(this);
				// if we were not able to find the correct protocol in the message we
				// set it to a default "no protocol" protocol so we don't keep trying to
				// find it over and over again.
				if (M_partProtocol == null)
				{
					M_partProtocol = NullPackagingProtocol.INSTANCE;
				}
			}
			return M_partProtocol != NullPackagingProtocol.INSTANCE;
	}

	/// <summary>
	/// Parts are unpacked on first request and cached until the content or media type changes.
	/// </summary>
	public virtual MessagePartList GetPartList()
	{
		// see if the parts should be unpacked
		if (IsMultiPart() && M_parts == null)
		{
			// time to unpack the parts...
			M_parts = M_partProtocol.Unpack(this);
		}
		return M_parts;
	}

	/// <summary>
	/// The old list is detached before the new one is attached. Attaching may re-encode the list,
	/// and the current content is invalidated afterwards.
	/// </summary>
	public virtual void SetPartList(MessagePartList parts)
	{
		// get ride of any existing parts.
		if (M_parts != null)
		{
			M_parts.SetParent(null);
			M_partProtocol = NullPackagingProtocol.INSTANCE;
		}
		// connect the new part list to this one.
		if (parts != null)
		{
			parts.SetParent(this);
			M_partProtocol = parts.GetPackagingProtocol();
		}
		M_parts = parts;
		if (M_content != null)
		{
			M_content.SetInvalid();
		}
	}

	public virtual MessageContent GetMessageContent()
	{
		return M_content;
	}

	public virtual void SetMessageContent(MessageContent content)
	{
		M_content = content;
		
	}

	public virtual object GetNativeMessage()
	{
		return null;
	}

	public virtual string GetMessageHeader(string name)
	{
		return M_headers.GetMessageHeader(name);
	}

	public virtual void AddMessageHeader(string name, string value)
	{
			M_headers.AddMessageHeader(name, value);
	}

	public virtual void SetMessageHeader(string name, string value)
	{
		M_headers.SetMessageHeader(name, value);
	}

	public virtual MessageHeaderIterator GetMessageHeaders()
	{
		return M_headers.GetMessageHeaders();
	}

	public virtual void FlushChanges()
	{
		if (M_parts != null)
		{
			M_parts.FlushChanges();
		}
	}

	/// <summary>
	/// Any content change discards the unpacked parts, which are unpacked again from the new
	/// content on demand.
	/// </summary>
	public virtual void ContentChanged()
	{
		// the content of the message changed. check for multi part invalidation...
		ClearPartList();
	}

	protected internal virtual void ClearPartList()
	{
		if (M_parts != null)
		{
			try
			{
				M_parts.SetParent(null);
			}
			catch (MessageException ex)
			{
				Exception iex = new System.InvalidOperationException("Set parent of message part list " + "to null threw an " + "unexpected exception : " + BrileRix.Framework.Support.ToString(ex.ToString()));
				if (iex == ex)
					throw;
				else throw iex;
			}
		}
		M_parts = null;
		M_partProtocol = null;
	}

	public virtual void PartListChanged()
	{
		if (M_content != null)
		{
			M_content.SetInvalid();
		}
	}

	public virtual void DumpProperties(MessageFormatter fmt)
	{
		MessageUtils.DumpTransportProperties(fmt, this);
	}

	/// <summary>
	/// Valid only when a part list exists; in that case the bytes come from the list encoding.
	/// </summary>
	public virtual byte[] CalculateBytes()
	{
		if (M_parts == null)
		{
			throw new System.InvalidOperationException("calculateBytes called on non " + "multi-part message.");
		}
		return M_parts.GetBytes();
	}
}
}
