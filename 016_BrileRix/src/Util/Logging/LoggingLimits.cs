/*
 * Stores three limits (entries, kilobytes and hours) fixed at construction and read back through
 * virtual getters; NO_LIMIT holds zero.
 */
namespace BrileRix.Util.Logging
{
public class LoggingLimits
{
	private int Hours;
	private int Kilobytes;
	private int Entries;
	public static int NO_LIMIT	= 0;

	public LoggingLimits(int entries, int kilobytes, int hours)
	{
		Entries = entries;
		Kilobytes = kilobytes;
		Hours = hours;
	}

	public virtual int GetEntries()
	{
		return Entries;
	}
	public virtual int GetKilobytes()
	{
		return Kilobytes;
	}
	public virtual int GetHours()
	{
		return Hours;
	}
}
}
