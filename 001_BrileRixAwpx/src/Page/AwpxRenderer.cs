/*
 * A renderer is given its page handler, then renders its part of a page.
 */
namespace BrileRix.Awpx.Page
{
    public interface AwpxRenderer
    {
        void SetPageHandler(AwpxPageHandler pageHandler);
        AwpxPageHandler GetPageHandler();
        /// <summary>
        /// In AwpxTaggedPageRenderer, root handlers render a full page and others are embedded.
        /// </summary>
        void Render(AwpxRequestContext context);
    }
}
