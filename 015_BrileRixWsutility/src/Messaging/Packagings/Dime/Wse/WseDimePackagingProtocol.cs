/*
 * Plugs DIME packaging into the packaging factory. When the module system initializes it, the
 * protocol registers itself. It then matches messages or media types of application/dime and
 * unpacks matching message content into a WseDimeMessagePartList.
 */
using BrileRix.Modman;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Protocol.Mime;

namespace BrileRix.Wsutility.Messaging.Packagings.Dime.Wse
{public class WseDimePackagingProtocol : PackagingProtocol
	, ModmanModule
{

	public const  string NAME = "DIME";

	public WseDimePackagingProtocol()
	{
	}

	public virtual string GetName()
	{
		return NAME;
	}

	public virtual PackagingProtocol Match(Message message)
	{
		// Returns this instance on a match and null otherwise, so callers can test the result for
		// null.
		return (WseDimeMessagePartList.match(message) ? this : null);
	}

	public virtual PackagingProtocol Match(MimeType type)
	{
		return (WseDimeMessagePartList.match(type) ? this : null);
	}

	public virtual MessagePartList Unpack(Message message)
	{
		return WseDimeMessagePartList.Create(message);
	}

	public static MessagePartList Create(BrileRix.Framework.IO.JFile f)
	{
			return WseDimeMessagePartList.Create(f);
	}

	public virtual void Initialize(ModmanBackplane bp)
	{
		PackagingFactory.Register(this);
	}

	public virtual void InitializationComplete(ModmanBackplane bp)
	{
	}

	public virtual void Destroy(ModmanBackplane bp)
	{
	}
}
}
