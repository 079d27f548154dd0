using System;
using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags {
	/// <summary>Represents a &amp;lt;img&amp;gt; HTML tag.</summary>
	public class AwpxHtmlImgTag : AwpxBaseTag {

		private String Src;
		
		/// <summary>
		/// Gets the source attribute value.
		/// </summary>
		/// <returns>The source attribute value</returns>
		public virtual String GetSrc() {
			return Src;
		}

		/// <summary>
		/// Sets the value to be used for the src.
		/// </summary>
		/// <param name="value">The src attribute value.</param>
		public virtual void SetSrc(String value) {
			Src = value;
		}

		/// <inheritdoc/>
		public override void Execute() {
			Out.Write("<img");

			if (Src != null) {
				Out.Write(" src=\"");
				// Src is always made application-relative, with no absolute-URL check like the one
				// anchors use, and it is written without escaping.
				Out.Write(PageContext.MakeAppRelativeReference(Src));
				Out.Write("\"");
			}
			
			EmitUndefinedAttributes();

			Out.Write(" />");
		}
	}
}
