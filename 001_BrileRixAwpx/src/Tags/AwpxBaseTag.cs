using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Tags
{
    /// <summary>
    /// Base of the framework's tags: a tag handler that knows the page handler being rendered and
    /// the module of the request.
    /// </summary>
    public abstract class AwpxBaseTag : TagHandlerImpl
    {
        /// <summary>
        /// The page handler whose page is being rendered, or null.
        /// </summary>
        public virtual AwpxPageHandler GetPageHandler()
        {
            return ((RequestContext) PageContext.GetRequestContext()).GetPageHandlerRendered();
        }

        /// <summary>
        /// The root of the page handler being rendered, or null.
        /// </summary>
        public virtual AwpxPageHandler GetRootPageHandler()
        {
            AwpxPageHandler pageHandler = GetPageHandler();
            return (pageHandler == null) ? null : pageHandler.GetRoot();
        }

        /// <summary>
        /// The module of the page handler being rendered, else the module the request names.
        /// </summary>
        public virtual AwpxModule GetModule()
        {
            AwpxPageHandler pageHandler = GetPageHandler();
            if (pageHandler != null)
            {
                return pageHandler.GetModule();
            }
            AwpxRequestContext context = PageContext.GetRequestContext();
            return (AwpxModule) context.GetApplication().GetModule(context.GetModuleId());
        }
    }
}
