namespace BrileRix.Awpx.Layout
{
	/// <summary>An HTML fieldset and legend.</summary>
	/// <remarks>
	/// An HTML fieldset and legend.
	/// <p>
	/// Modern browsers allow a single element tag, without content, that uses
	/// this layout and to show the legend as a popup above the field set on
	/// mouse-over.
	/// 		</p></remarks>
	public class AwpxFieldSetLayout : AwpxSingleHandlerLayout
	{
		/////////////////////////////////////////////////////////////////////////////
		// FIELD
		/////////////////////////////////////////////////////////////////////////////
		private const string PAGE_URL = "/awpx/html/pages/layout/AwpxFieldSetLayout.xhtml";

	    /// <summary>
	    /// Null until set. The page decides how a missing legend is shown.
	    /// </summary>
	    private string _legend;
		/////////////////////////////////////////////////////////////////////////////
		// LIFECYCLE
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Instantiates an HTML fieldset and legend.</summary>
		/// <remarks>Instantiates an HTML fieldset and legend.</remarks>
		public AwpxFieldSetLayout(): base(PAGE_URL)
        {
		    this._AP_Init();
		}

		/// <summary>Sets the legend to put on this field set.</summary>
		/// <remarks>Sets the legend to put on this field set.</remarks>
		/// <param name="legend">The legend.</param>
		public virtual void SetLegend(string legend)
		{
			_legend = legend;
		}

		/// <summary>Returns the legend put on this field set.</summary>
		/// <remarks>Returns the legend put on this field set.</remarks>
		/// <returns>The legend.</returns>
		public virtual string GetLegend()
		{
			return _legend;
		}
        private void _AP_Init()
        {
            _legend = null;
        }

    }
}
