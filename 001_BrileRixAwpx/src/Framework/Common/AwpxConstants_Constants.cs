namespace BrileRix.Awpx.Framework.Common {

using System;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;


// <summary><p>Constants used by many classes.</p></summary>
public abstract class AwpxConstants_Constants {

	// <summary><p>Attribute name prefix.</p></summary>

	public const String ATTRIBUTE_PREFIX = "com.brilerix.awpx.";

	// <summary><p>Handler file suffix.</p></summary>

	public const String HANDLER_SUFFIX  =  ".awpx";

	// <summary><p>Tagged page file suffix.</p></summary>
	public const String PAGE_SUFFIX     =  ".xhtml";

	// <summary><p>File path separator variable.</p></summary>
	public static readonly String PATH_SEPARATOR = JSystem.GetProperty ("file.separator");

	// <summary><p>Line separator variable.</p></summary>
	public static readonly String LINE_SEPARATOR = JSystem.GetProperty ("line.separator");

	/// <summary>
	/// Protected so the class serves only as a base whose constants subclasses inherit.
	/// </summary>
	protected AwpxConstants_Constants ()
	{
	}

} // end class
} // end namespace
