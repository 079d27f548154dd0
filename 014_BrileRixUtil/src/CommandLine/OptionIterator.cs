/*
 * Declares paired has/next methods for stepping through options and through arguments.
 */
namespace BrileRix.Util.CommandLine
{
	public interface OptionIterator
	{
		bool             HasNextOption();
		Option           NextOption();
		bool             HasNextArgument();
		string           NextArgument();
	}
}
