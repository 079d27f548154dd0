using BrileRix.Awpx.Page;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Layout
{
	/// <summary>A single-handler layout that subclasses must derive from.</summary>
	/// <remarks>
	/// A single-handler layout that subclasses must derive from.
	/// </remarks>
	public class AwpxSingleHandlerLayout : AwpxBaseLayoutRenderer
	{
		/////////////////////////////////////////////////////////////////////////////
		// FIELDS
		/////////////////////////////////////////////////////////////////////////////
		private AwpxPageHandler _handler;
		/////////////////////////////////////////////////////////////////////////////
		// LIFECYCLE
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Instantiates a single-child layout with a given layout.</summary>
		/// <remarks>Instantiates a single-child layout with a given layout.</remarks>
		/// <param name="pageUrl">The page URL relative to a JFW container.</param>
		protected internal AwpxSingleHandlerLayout(string pageUrl)
            : base(pageUrl)
		{
		    this._AP_Init();
		}

		/// <summary>Sets the page handler.</summary>
		/// <param name="handler">The page handler.</param>
		public virtual void SetHandler(AwpxPageHandler handler)
		{
			_handler = handler;
		}

		/// <summary>Returns the page handler, or the first child handler if none was set.</summary>
		/// <returns>The page handler.</returns>
		public virtual AwpxPageHandler GetHandler()
		{
		    if (_handler != null) {
		        return _handler;
		    }
		    // Falls back to the first child of the page handler, and caches it in _handler. With
		    // no children, the result stays null and the lookup repeats on the next call.
		    IJIterator it = GetPageHandler().GetChildren().Iterator();
		    if (it.HasNext())
		    {
		        _handler = (AwpxPageHandler) it.Next();
		    }
		    return _handler;
		}
        private void _AP_Init()
        {
            // AwpxSingleHandlerLayout
            this._handler = null;
        }
    }
}
