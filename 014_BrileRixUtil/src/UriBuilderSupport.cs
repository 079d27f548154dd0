using System;

namespace BrileRix.Util
{
	/// <summary>
	/// Utility methods for bridge between .NET's UriBuilder and BrileRix's JUriBuilder
	/// </summary>
	public class UriBuilderSupport {

		/// <summary>
		/// Conversion routine from a CLR C#/VB;NET Uri to
		/// a JUri
		/// </summary>
		public static BrileRix.Framework.Net.JUri MakeJUri(Uri uri) {
			// A null uri throws. Uri.ToString gives the unescaped form, not AbsoluteUri.
			return new BrileRix.Framework.Net.JUri(uri.ToString());
		}

		/// <summary>
		/// Conversion routine from a CLR C#/VB;NET UriBuilder to
		/// a JUri
		/// </summary>
		/// <param name="builder">.NET Uri Builder</param>
		/// <returns>BrileRix URI</returns>
		public static BrileRix.Framework.Net.JUri GetJUri(System.UriBuilder builder) {
			return MakeJUri(builder.Uri);
		}

		/// <summary>
		/// Returns encoded uri.
		/// </summary>
		public static BrileRix.Framework.Net.JUri EncodeJUri(String uriStr) {
			// This differs from NewJUri only in the flag passed to JUri: false here, true there.
			return new BrileRix.Framework.Net.JUri(uriStr, false);
		}
      
		/// <summary>
		/// Returns encoded uri.
		/// </summary>
		/// <param name="url">url</param>
		public static BrileRix.Framework.Net.JUri NewJUri(BrileRix.Framework.Net.JUrl url) {
			return new BrileRix.Framework.Net.JUri(url.ToString(), true);
		}     
	}
}
