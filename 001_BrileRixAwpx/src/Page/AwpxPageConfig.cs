using BrileRix.Awpx.Framework.Config;

namespace BrileRix.Awpx.Page
{
    /// <summary>
    /// A page of a module: its handler class, its view (relative to the module) and whether it is
    /// a root page, reachable by URL. It has no locale aliases.
    /// </summary>
    public class AwpxPageConfig : PageConfig
    {
        public AwpxPageConfig(System.Type pageClass, string view) : this(pageClass, view, false)
        {
        }

        public AwpxPageConfig(System.Type pageClass, string view, bool root) : base(pageClass, view, root, null)
        {
        }
    }
}
