/*
 * Declares one member: OnCommand, returning an AwpxFramingNavigator with no arguments.
 */
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Framing
{
    public interface AwpxFramingPageHandler
    {
        AwpxFramingNavigator OnCommand();
    }
}
