/*
 * Versions here are four non-negative integer parts (major, minor, tiny, patch), compared part by
 * part from major down. They are built directly from numbers or parsed from dotted text, either a
 * plain string or an XML "version" attribute, with parse problems sent to an ErrorList instead of
 * thrown. Matches treats a pair of versions as a range with an inclusive low and exclusive high
 * bound, and ToString drops trailing zero parts beyond minor.
 */
namespace BrileRix.Modman.Model {

using System;
using BrileRix.Modman.Model;
using System.Text;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Util;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

public class Version 
	: IComparable
{
	public static Version CreateFromXML(XmlElement el, ErrorList errs) {
		Version ver = new Version();
		string
			s = DOM.GetTrimmed(DOM.GetAttr(el, null, "version"));
		if (s != null)
			ver.ReadXML(s, el, errs);
		return ver;
	}
	public static Version CreateFromString(string ver, ErrorList errs) {
		Version vers = new Version();
		vers.ReadString(ver, errs);
		return vers;
	}

	public Version()
		: this(1, 0, 0, 0) {}
	public Version(int major, int minor)
		: this(major, minor, 0, 0) {}
	public Version(int major, int minor, int tiny)
		: this(major, minor, tiny, 0) {}
	public Version(int major, int minor, int tiny, int patch) {
		_Init();
		this.M_ver[0] = major;
		this.M_ver[1] = minor;
		this.M_ver[2] = tiny;
		this.M_ver[3] = patch;
	}
	public override bool Equals(object other) {
		if (other != null && other is Version) {
			Version
				v = (Version) other;
			for (int i = 0; i < NUM_PARTS; ++i) {
				if (this.M_ver[i] != v.M_ver[i])
					return false;
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// Parts are folded in order, so equal versions hash alike, matching Equals.
	/// </summary>
	public override int GetHashCode() {
		int
			i = 0;
		for (int j = 0; j < NUM_PARTS; ++j)
			i = ObjectUtil.HashCode(this.M_ver[j], i);
		return i;
	}
	/// <summary>
	/// A non-Version argument fails on the cast rather than returning a result.
	/// </summary>
	public virtual int CompareTo(object other) {
		Version v = (Version) other;
		for (int i = 0; i < NUM_PARTS; ++i) {
			if (this.M_ver[i] > v.M_ver[i])
				return 1;
			else if (this.M_ver[i] < v.M_ver[i])
				return -1;
		}
		return 0;
	}
	public virtual bool IsLessThan(Version v) {
		for (int i = 0; i < NUM_PARTS; ++i) {
			if (this.M_ver[i] > v.M_ver[i])
				return false;
			else if (this.M_ver[i] < v.M_ver[i])
				return true;
		}
		return false;
	}
	/// <summary>
	/// Identical to IsLessThan except that equal versions give true.
	/// </summary>
	public virtual bool IsLessThanOrEqual(Version v) {
		for (int i = 0; i < NUM_PARTS; ++i) {
			if (this.M_ver[i] > v.M_ver[i])
				return false;
			else if (this.M_ver[i] < v.M_ver[i])
				return true;
		}
		return true;
	}
	public override string ToString() {
		StringBuilder
			sb = new StringBuilder();
		sb.Append(this.M_ver[0]).Append('.').Append(this.M_ver[1]);
		// omit unimportant trailing .0's
		int
			firstUseful = 1;
		for (int i = 2; i < NUM_PARTS; ++i) {
			if (this.M_ver[i] > 0)
				firstUseful = i;
		}
		for (int i = 2; i <= firstUseful; ++i)
			sb.Append('.').Append(this.M_ver[i]);
		return sb.ToString();
	}
 
	public virtual bool Matches(Version low, Version high) {
		return Matches(this, low, high);
	}
	/// <summary>
	/// A null bound leaves that side open; for example 1.2 matches [1.0, 2.0) but 2.0 does not.
	/// </summary>
	public static bool Matches(Version v, Version low, Version high) {
		if (v == null)
			throw new ArgumentException("Version comparison against a null version");
		if (low != null && !low.IsLessThanOrEqual(v))
			return false;
		if (high != null && !v.IsLessThan(high))
			return false;
		return true;
	}

	public virtual void ReadString(string ver, ErrorList errs) {
		ParseString(ver, null, errs);
	}
	public virtual void ReadXML(string ver, XmlElement el, ErrorList errs) {
		if (ver == null) {
			DOMError.MissingAttr(el, "version", errs);
			return;
		}
		else if (ver.Equals(""))
			DOMError.EmptyAttr(el, "version", errs);
		ParseString(ver, el, errs);
	}
	private void ParseString(string ver, XmlElement el, ErrorList errs) {
		int
			i;
		// Parts are cleared first, so parts the text leaves out, or that fail to parse, stay 0.
		for (i = 0; i < NUM_PARTS; ++i)
			this.M_ver[i] = 0;
		int[]
			indx = new int[NUM_PARTS+1];
		indx[0] = -1;
		// indx holds dot offsets, starting at -1; for "2.5" the parts are "2" and "5". Text beyond
		// a fourth part is ignored.
		for (i = 1; i <= NUM_PARTS && indx[i-1] < ver.Length; ++i) {
			indx[i] = ver.IndexOf('.', indx[i-1] + 1);
			if (indx[i] < 0)
				indx[i] = ver.Length;
			string
				part = StringSupport.Substring(ver, indx[i-1] + 1, indx[i]);
			try {
				this.M_ver[i-1] = JInteger.ParseInt(part);
			} catch (FormatException) {
				errs.ReportError(ErrorList.ERROR, el, null,
					"Invalid version number \"{0}\": the {1} part is not a non-negative integer", ver, PART_NAMES[i-1]);
			}
		}
	}

	private void _Init() {
		this.M_ver = new int[NUM_PARTS];
	}

	private const int
		NUM_PARTS = 4;
	private static readonly string[]
		PART_NAMES = {"major", "minor", "tiny", "patch"};
	private int[]
		M_ver;
}

}
