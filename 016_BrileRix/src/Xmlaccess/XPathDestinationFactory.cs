using System;

namespace BrileRix.Xmlaccess
{

	using Xml = System.Xml;
	using Xsl = System.Xml.Xsl;

	/// <summary>
	/// A simple static factory to create XPath destinations
	/// </summary>
	/// <seealso cref="BrileRix.Xmlaccess.XPathDestination" />
	public class XPathDestinationFactory
	{

		public static int MODE_APPEND = 1;
		public static int MODE_REPLACE = 2;

		/// <summary>
		/// The constructor is private, so the class is used only through its static members.
		/// </summary>
		private XPathDestinationFactory()
		{
		}

		/// <summary>
		/// Create an XPath destination for the expression using the append mode.
		/// </summary>
		/// <param name="expression">The XPath expression</param>
		/// <returns>The XPath destination</returns>
		public static XPathDestination Create(string expression, NamespaceResolver resolver)
		{
			// With no mode given, the destination is created in append mode.
			return Create(expression, resolver, MODE_APPEND);
		}

		/// <summary>
		/// Create an XPath destination for the expression using the specified mode
		/// </summary>
		/// <param name="expression">The XPath expression</param>
		/// <param name="mode">The update mode of the destination</param>
		/// <returns>The XPath destination</returns>
		public static XPathDestination Create(string expression, NamespaceResolver resolver, int mode) 
		{
			return new XPathDestinationImpl(expression, resolver, mode);
		}

		/// <summary>
		/// The match is exact and case-sensitive. Null or any other text throws XsltException, and
		/// a null mode is shown as "(null)" in the message.
		/// </summary>
		public static int ParseMode(System.String mode)
		{
			if (mode != null)
			{
				if (mode.Equals("append")) return XPathDestinationFactory.MODE_APPEND;
				if (mode.Equals("replace")) return XPathDestinationFactory.MODE_REPLACE;
			}
			throw new Xsl.XsltException("invalid xpath destination update mode " + Framework.Support.ToString((mode == null?"(null)":mode)) + ": valid modes are \"append\" and \"replace\"", null);
		}
	}
}
