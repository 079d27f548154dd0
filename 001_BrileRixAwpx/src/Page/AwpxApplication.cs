using BrileRix.Awpx.Framework.Controller;

namespace BrileRix.Awpx.Page
{
    /// <summary>
    /// The application made when app.config names no class of its own.
    /// </summary>
    public class AwpxApplication : ApplicationBase
    {
        public AwpxApplication()
        {
        }
    }
}
