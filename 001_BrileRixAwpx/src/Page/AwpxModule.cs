/*
 * Base type for modules such as AwpxHandlerLibrary; it adds nothing to ModuleBase.
 */
using BrileRix.Awpx.Framework.Controller;

namespace BrileRix.Awpx.Page
{
    public class AwpxModule : ModuleBase
    {
        public AwpxModule()
        {
        }
    }
}
