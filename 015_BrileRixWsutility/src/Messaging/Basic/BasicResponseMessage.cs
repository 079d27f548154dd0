/*
 * Response message built on the basic transport message. It adds a correlation id and an end time
 * that is stamped on first read when none was set.
 */
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Basic
{public class BasicResponseMessage : BasicTransportMessage
	, ResponseMessage

{

	protected internal string M_correlationId;
	protected internal long M_endTime;

	protected internal BasicResponseMessage()
	{
	}

	public override string GetMessageTypeName()
	{
		return "BasicResponseMessage";
	}

	public virtual string GetCorrelationId()
	{
		return M_correlationId;
	}

	public override void DumpProperties(MessageFormatter fmt)
	{
		MessageUtils.DumpResponseProperties(fmt, this);
	}

	public virtual long GetEndTimeMillis()
	{
		// Zero means unset, so the first call fixes the time and later calls return that same
		// value. Setting zero again makes the next read stamp a new time.
		if (M_endTime == 0)
		{
			M_endTime = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
		}
		return M_endTime;
	}

	protected internal virtual void SetEndTimeMillis(long time)
	{
		M_endTime = time;
	}
}
}
