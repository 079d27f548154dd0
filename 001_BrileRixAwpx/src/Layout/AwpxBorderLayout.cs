using BrileRix.Awpx.Page;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Layout
{
	/// <summary>A layout with north, south, east, west and center regions.</summary>
	/// <remarks>A layout with north, south, east, west and center regions.</remarks>
	public class AwpxBorderLayout : AwpxBaseLayoutRenderer
	{
		/////////////////////////////////////////////////////////////////////////////
		// FIELD
		/////////////////////////////////////////////////////////////////////////////
		private const string PAGE_URL = "/awpx/html/pages/layout/AwpxBorderLayout.xhtml";
		/// <summary>
		/// These names are the keys FindHandler uses to look up child handlers when no region
		/// handler was set.
		/// </summary>
		public const string NORTH = "North";

		public const string SOUTH = "South";

		public const string CENTER = "Center";

		public const string WEST = "West";

		public const string EAST = "East";

		private AwpxPageHandler _north;
		private AwpxPageHandler _west;
		private AwpxPageHandler _east;
		private AwpxPageHandler _south;
		private AwpxPageHandler _center;
		/////////////////////////////////////////////////////////////////////////////
		// LIFECYCLE
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Instantiates a border layout.</summary>
		/// <remarks>Instantiates a border layout.</remarks>
		public AwpxBorderLayout()
			: base(PAGE_URL)
		{
		    this._AP_Init();
		}

		/// <summary>Sets the north value.</summary>
		/// <remarks>Sets the north value.</remarks>
		/// <param name="handler">The north value.</param>
		public virtual void SetNorth(AwpxPageHandler handler)
		{
			_north = handler;
		}

		/// <summary>Sets the south value.</summary>
		/// <remarks>Sets the south value.</remarks>
		/// <param name="handler">The south value.</param>
		public virtual void SetSouth(AwpxPageHandler handler)
		{
			_south = handler;
		}

		/// <summary>Sets the center value.</summary>
		/// <remarks>Sets the center value.</remarks>
		/// <param name="handler">The center value.</param>
		public virtual void SetCenter(AwpxPageHandler handler)
		{
			_center = handler;
		}

		/// <summary>Sets the west value.</summary>
		/// <remarks>Sets the west value.</remarks>
		/// <param name="handler">The west value.</param>
		public virtual void SetWest(AwpxPageHandler handler)
		{
			_west = handler;
		}

		/// <summary>Sets the east value.</summary>
		/// <remarks>Sets the east value.</remarks>
		/// <param name="handler">The east value.</param>
		public virtual void SetEast(AwpxPageHandler handler)
		{
			_east = handler;
		}

		/// <summary>Gets the north value.</summary>
		/// <remarks>Gets the north value.</remarks>
		/// <returns>The north value.</returns>
		public virtual AwpxPageHandler GetNorth()
		{
			// An unset region falls back to the page handler's child named "North". The other
			// regions work the same way.
			return FindHandler(_north, NORTH);
		}

		/// <summary>Gets the south value.</summary>
		/// <remarks>Gets the south value.</remarks>
		/// <returns>The south value.</returns>
		public virtual AwpxPageHandler GetSouth()
		{
			return FindHandler(_south, SOUTH);
		}

		/// <summary>Gets the center value.</summary>
		/// <remarks>Gets the center value.</remarks>
		/// <returns>The center value.</returns>
		public virtual AwpxPageHandler GetCenter()
		{
			return FindHandler(_center, CENTER);
		}

		/// <summary>Gets the west value.</summary>
		/// <remarks>Gets the west value.</remarks>
		/// <returns>The west value.</returns>
		public virtual AwpxPageHandler GetWest()
		{
			return FindHandler(_west, WEST);
		}

		/// <summary>Gets the east value.</summary>
		/// <remarks>Gets the east value.</remarks>
		/// <returns>The east value.</returns>
		public virtual AwpxPageHandler GetEast()
		{
			return FindHandler(_east, EAST);
		}

        private void _AP_Init()
        {
            // AwpxBorderLayout
            this._north = null;
            this._west = null;
            this._east = null;
            this._south = null;
            this._center = null;
        }
    }
}
