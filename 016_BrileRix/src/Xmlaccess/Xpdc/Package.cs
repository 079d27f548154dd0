namespace BrileRix.Xmlaccess.Xpdc 
{
	using System;

	using BrileRix.Util.Text;

	using TextManager = BrileRix.Util.Text.TextManager;

	/// <summary>
	/// The base package for implementing a parser for XML Path Destination Expressions.
	/// </summary>
	/// <remarks>
	///		<para>This package implements a parser for the language of path specifications
	///		as described in the XPDC1 specification. This expression language is
	///		similar to XPath 1.0, but allows creation of elements and attributes, rather
	///		than selecting existing ones.</para>
	///		
	///		<para>The expression language for Path Destinations is a subset of XPath 1.0, and 
	///		deliberately resembles it very closely in many cases. The syntax has been further
	///		restricted to acknowledge the intended source of how these path destinations
	///		will be used in the hopes of simplifying implementation.</para>
	///		
	///		<para>There are a few departures from the XPath syntax and semantics:</para>
	///		
	///		<list type="bullet">
	///			<item>There is no / document(/) or . context axis. All path destinations
	///			are either complete or add a path to a exsisting document 
	///			(see discussion on XPDAppend). In addition, the pseudo axis ! is used
	///			to indicate an append this path to whatever document this node was 
	///			selected from.</item>
	///			<item>There is no parent step</item>
	///		</list>
	/// </remarks>
	public class Package 
	{
		/// <summary>
		/// Resource name under which this parser's error texts are looked up.
		/// </summary>
		public const String NAME = "com.brilerix.util.xmlaccess.xpdc";
		public static readonly TextManager Errors;

		static Package() 

		{
			// The parser's error texts fall back to the Xmlaccess package's texts when a key is
			// not found here.
			Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Xmlaccess.Package.Errors, typeof(BrileRix.Xmlaccess.Xpdc.Package));		
		}
	}
}
