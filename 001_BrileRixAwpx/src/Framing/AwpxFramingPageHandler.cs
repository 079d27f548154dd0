using BrileRix.Awpx.Page;
using BrileRix.Framework.Perspective;

namespace BrileRix.Awpx.Framing
{
    /// <summary>
    /// Page handler for a frame that answers a command with a navigator.
    /// </summary>
    public interface AwpxFramingPageHandler
    {
        AwpxFramingNavigator OnCommand();
    }
}
