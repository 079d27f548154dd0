using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Page
{
	/// <summary>A base class for renderers.</summary>
	/// <remarks>
	/// A base class for renderers.
	/// 	<p>
	/// A renderer has the following dependency injection parameters:
	/// 		<ol>
	/// 			<li>
	/// pageHandler.
	/// If specified, this must be a valid page handler and otherwise, an exception
	/// is thrown. If not specified, the -handler argument is interpreted by Awpx.
	/// 				</li>
	/// 			</ol></p></remarks>
	public abstract class AwpxBaseRenderer : AwpxRenderer
	{
	    /// <summary>
	    /// Null until set. Subclasses call GetPageHandler without a null check.
	    /// </summary>
	    private AwpxPageHandler PageHandler;
	    /////////////////////////////////////////////////////////////////////////////
		// METHODS
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Performs the work of render this view portion of the page.</summary>
		/// <remarks>
		/// Performs the work of render this view portion of the page.
		/// 	<p>
		/// This method is not defined in the base class, AwpxBaseRenderer. It is called
		/// from the display tag within an XHTML page. It exists in all renderer
		/// classes.
		/// 		</p></remarks>
		/// <param name="context">The request context.</param>
		/// <exception cref="">ProcessException Processing failure. </exception>
		public abstract void Render(AwpxRequestContext context);

		/// <summary>Creates this base renderer.</summary>
		/// <remarks>
		/// Creates this base renderer.
		/// <p>
		/// <b>Note</b>: This constructor is protected since creating renderers
		/// manually is prohibited. They must come from page handlers that are
		/// configured in <code>AwpxPagesConfig.xml</code>.
		/// </p>
		/// </remarks>
		protected internal AwpxBaseRenderer()
		{
		    this._AP_Init();
		}

		/// <summary>Sets the parent page handler for this view.</summary>
		/// <remarks>
		/// Sets the parent page handler for this view.
		/// 	<p>
		/// This method is not used in Non-injected (Class-defined) elements.
		/// 		</p></remarks>
		/// <param name="pageHandler">The parent page handler.</param>
		public virtual void SetPageHandler(AwpxPageHandler pageHandler)
		{
			this.PageHandler = pageHandler;
		}

		/// <summary>Returns the page handler.</summary>
		/// <remarks>Returns the page handler.</remarks>
		/// <returns>The parent page handler.</returns>
		public virtual AwpxPageHandler GetPageHandler()
		{
			return PageHandler;
		}

        private void _AP_Init()
        {
            // AwpxBaseRenderer
            this.PageHandler = null;
        }
    }

    /// <summary>A renderer that uses XHTML "pagelets" as the view technology.</summary>
	/// <remarks>A renderer that uses XHTML "pagelets" as the view technology.</remarks>
	public class AwpxTaggedPageRenderer : AwpxBaseRenderer
	{
		/////////////////////////////////////////////////////////////////////////////
		// FIELDS
		/////////////////////////////////////////////////////////////////////////////
		private string ContentType;
		private IJMap Headers;
        ///////////////////////////////////////////////////////////////////////////
        // LIFECYCLE
        ///////////////////////////////////////////////////////////////////////////
        /// <summary>Creates this renderer.</summary>
        /// <remarks>Creates this renderer.</remarks>
        public AwpxTaggedPageRenderer()
        {
            this._AP_Init();
        }

        /// <summary>Sets the content type for this page, if this is a root page, not embedded.
        /// 	</summary>
        /// <remarks>Sets the content type for this page, if this is a root page, not embedded.
        /// 	</remarks>
        /// <param name="contentType">The content type.</param>
        public virtual void SetContentType(string contentType)
		{
			this.ContentType = contentType;
		}
		
		/// <returns>The content type.</returns>
		public virtual string GetContentType()
        {
            return ContentType;
        }

		/// <summary>Adds an HTTP header.</summary>
		/// <remarks>Adds an HTTP header.
		/// 	<p>
		/// The name and value are URL-decoded and should <b>not</b> contain "%xx"
		/// escape sequences in them. Instead, these strings should be in their
		/// decoded, raw form.
		/// 		</p></remarks>
		/// <param name="name">The header name.</param>
		/// <param name="value">The header value.</param>
		public virtual void SetHeader(string name, string value)
		{
			// Headers are kept in a map keyed by name, so setting the same name again replaces the
			// earlier value.
			Headers.Put(name, value);
		}

		/// <summary>Gets the value of an HTTP header.</summary>
		/// <remarks>
		/// Gets the value of an HTTP header.
		/// 	<p>
		/// If set with a name that contains URL-escape sequences <code>%xx</code>,
		/// the name is URL-decoded first to get the raw value. When retrieving
		/// the value, give the raw value without any escape-decoding done.
		/// 		</p></remarks>
		/// <param name="name">The header name (raw, decoded).</param>
		/// <returns>The header value (raw, not-decoded).</returns>
		public virtual string GetHeader(string name)
		{
			return (string)Headers.Get(name);
		}
		
		/// <summary>Removes a header from the response being rendered.</summary>
		/// <remarks>Removes a header from the response being rendered.</remarks>
		/// <param name="name">The header name (raw, decoded).</param>
		public virtual void RemoveHeader(string name)
		{
			Headers.Remove(name);
		}

        /// <summary>Returns the URL of this page.</summary>
        /// <remarks>Returns the URL of this page.</remarks>
        /// <returns>The URL.</returns>
        protected internal virtual string GetPageUrl()
        {
            // This needs a page handler, with a definition and page config, to have been set
            // first.
            return GetPageHandler().GetPageHandlerDefinition().GetPageConfig().GetView();
        }

        /// <summary>Returns the tag-lib engine.</summary>
        /// <remarks>Returns the tag-lib engine.</remarks>
        /// <param name="context">The request context.</param>
        /// <returns>Returns the tag-lib engine.</returns>
        protected internal virtual TagEngine GetTagEngine( AwpxRequestContext context)
        {
            // The context must be a RequestContext, or the cast throws.
            return ((RequestContext)context).GetDriver().GetTagEngine();
        }

        /// <summary>Performs the work of render this view portion of the page.</summary>
        /// <remarks>Performs the work of render this view portion of the page.</remarks>
        /// <param name="context">The request context.</param>
        /// <exception cref="">JException Internal error </exception>
        public override void Render( AwpxRequestContext context)
        {
            string url = GetPageUrl();
            // Only a root page writes the content type and headers. Embedded pages are rendered
            // into the parent, and their headers are not used.
            if (GetPageHandler().IsRoot())          // base of the tree
            {
                GetTagEngine(context).ProcessPage(context, url, this.ContentType, Headers);
            }
            else
            {
                GetTagEngine(context).ProcessEmbedded(context, url);
            }
        }

        private void _AP_Init()
        {
            // The default content type is utf-8 HTML. SetContentType replaces it only for root
            // pages.
            this.ContentType = "text/html; charset=utf-8";
            this.Headers = new JHashMap();
        }
    }

    /// <summary>A renderer used for  page layouts.</summary>
	/// <remarks>A renderer used for  page layouts.
	/// <p>
	/// Renderers generally have no style identifier, or styleClass that is
	/// used to identify a set of resources. However, this renderer always
	/// has a default style class, which is the name of the class, unless
	/// a different class is defined by the styleClass attribute of the pageConfig.
	/// 		</p></remarks>
	/// <seealso cref="AwpxBaseRenderer"></seealso>
	/// <seealso cref="AwpxRenderer"></seealso>
	public abstract class AwpxBaseLayoutRenderer : AwpxTaggedPageRenderer
	{
		/////////////////////////////////////////////////////////////////////////////
		// FIELDS
		/////////////////////////////////////////////////////////////////////////////
		private string PageUrl;
		private string StyleClass;
		/////////////////////////////////////////////////////////////////////////////
		// LIFECYCLE
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Creates a new layout renderer.</summary>
		/// <remarks>Creates a new layout renderer.</remarks>
		/// <param name="pageUrl">URL for the content of this view.</param>
		protected internal AwpxBaseLayoutRenderer(string pageUrl)
		{
		    this._AP_Init();
			this.PageUrl = pageUrl;
		}

		/// <summary>Returns the default style class for this renderer.</summary>
		/// <remarks>Returns the default style class for this renderer.</remarks>
		/// <returns>The class name.</returns>
		public virtual string GetDefaultStyleClass()
		{
			// The default style class is the simple class name, for example "AwpxBorderLayout".
			return AwpxReflectionUtil.GetUnqualifiedName(GetType());
		}

		/// <summary>Specifies the style class to use to resolve resources of this page.
		/// 	</summary>
		/// <remarks>Specifies the style class to use to resolve resources of this page.
		/// 	</remarks>
		/// <param name="styleClass">The style class.</param>
		public virtual void SetStyleClass(string styleClass)
		{
			this.StyleClass = styleClass;
		}

		/// <summary>Returns the style class for this renderer.</summary>
		/// <remarks>Returns the style class for this renderer.</remarks>
		/// <returns>The style class (possibly empty).</returns>
		public virtual string GetStyleClass()
		{
			return StyleClass;
		}

        /// <summary>Returns the URL of the page for this layout.</summary>
        /// <remarks>Returns the URL of the page for this layout.</remarks>
        /// <returns>Relative URL.</returns>
        protected internal override string GetPageUrl()
        {
            // Layouts use their fixed page, not the page configured on the handler.
            return this.PageUrl;
        }
		/// <summary>Finds the handler</summary>
		protected internal virtual AwpxPageHandler FindHandler(AwpxPageHandler handler, string backup)
		{
			// A handler set explicitly wins. Otherwise the child named by backup is looked up on
			// the parent handler, which must be set.
			if (handler != null)
			{
				return handler;
			}
			return GetPageHandler().GetChild(backup);
		}

        private void _AP_Init()
        {
            // AwpxBaseLayoutRenderer
            this.PageUrl = null;
            // The style class starts empty rather than null. Callers can check for empty to fall
            // back to GetDefaultStyleClass.
            this.StyleClass = "";
        }
    }
}
