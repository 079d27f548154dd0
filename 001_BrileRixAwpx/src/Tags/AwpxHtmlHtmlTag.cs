using System;
using BrileRix.Awpx.Framework.Platform;
using BrileRix.Awpx.Framework.View;


namespace BrileRix.Awpx.Tags {
	/// <summary>Represents a &amp;lt;html&amp;gt; HTML tag.</summary>
	/// <remarks>
	/// This tag generates the wrapping &amp;lt;html&amp;gt; tag in a page.
	/// It also holds the name of the top level component class that
	/// implements the rendering of the page.
	/// </remarks>
	public class AwpxHtmlHtmlTag : AwpxBaseTag {
		private String ComponentClassName;

		/// <summary>
		/// Gets the name of the component class
		/// </summary>
		/// <returns>The name of the component class to use.</returns>
		public virtual String GetComponentClassName() {
			return ComponentClassName;
		}

		/// <summary>
		/// Sets the name of the component class to use.
		/// </summary>
		/// <param name="value">The name of the component class to use.</param>
		public virtual void SetComponentClassName(String value) {
			ComponentClassName = value;
		}

		/// <inheritdoc/>
		public override void Execute() {
			Out.Write("<html");
			EmitUndefinedAttributes();
			Out.Write(">");

			// Only the first html tag rendered registers itself, so only the outermost one dumps
			// the page when printing is enabled.
			if (PageContext.GetOutermostHtmlTag() == null) {
				PageContext.SetOutermostHtmlTag(this);
			}

			PageContext.ProcessContent();

			if (PageContext.GetOutermostHtmlTag() == this) {
				if (EnvironmentDump.IsPrint()) {
					PageContext.DumpHTML();
				}
			}

			Out.Write("</html>");
		}
	}
}
