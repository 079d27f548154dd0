/*
 * Holds one property as a path and value pair, storing the path as the config id. ToString writes
 * it as a single property element with path and value attributes.
 */
using System;
using System.Text;
using BrileRix.Framework;

namespace BrileRix.Awpx.Framework.Config {

/// <note>
/// Not localized; uses fixed locale.
/// </note>
public class PropertyConfig : ConfigBase {

	public const string XML_TAG_PROPERTY = "property";
	public const string XML_ATTR_PATH = "path";
	public const string XML_ATTR_VALUE = "value";

	private Object Value;

	/// <summary>
	/// The path becomes the id, so GetPath returns it and AppendAttr writes it.
	/// </summary>
	public PropertyConfig(String path, Object value) : base() {
		SetId(path);
		Value = value;
	}

	public virtual String GetPath() {
		return GetId();
	}

	public virtual Object GetValue() {
		return Value;
	}

	public override String ToString(String indent) {
		StringBuilder sb = new StringBuilder(128);
		       sb.Append(indent);
		       sb.Append('<'); // do not translate
		       sb.Append(XML_TAG_PROPERTY); // do not translate
		       sb.Append(' ');
		       sb.Append(AppendAttr(XML_ATTR_PATH, GetPath()));
		       sb.Append(' ');
		       // GetValue().ToString() is called here, so the value must be non-null when this
		       // config is written out.
		       sb.Append(AppendAttr(XML_ATTR_VALUE, GetValue().ToString()));
		       sb.Append(' ');
		       sb.Append('>');
		return sb.ToString();
	}

}
}
