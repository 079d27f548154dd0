using System;
using System.Text;
using System.Reflection;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;

namespace BrileRix.Util
{
/*
	<methodSet src="util/StringUtil.java"/>
    <memberSet>
        <m name="CUTSTRING_ABSOLUTE_MAX_LENGTH: int"	type="field" static="true" value="70"/>
        <m name="CUTSTRING_INSERTED_STRING: String"	type="field" static="true" value="\n    "/>
        <m name="CUTSTRING_PREFERRED_MAX_LENGTH: int"	type="field" static="true" value="64"/>
        <m name="CUTSTRING_PREFERRED_MIN_LENGTH: int"	type="field" static="true" value="50"/>
        <m name="CUTSTRING_SEPARATORS: String[]"	type="field" static="true" value={" ", ":", ";", "[", "{",  "(", "]",  "}", ")", "/", "=", ".", ","}/>
        <m name="FALSE: String"	type="field" static="true" value="false"/>
        <m name="NEWLINE: String"	type="field" static="true" redirect="BrileRix.Framework.Lang.JSystem.GetProperty" visibility="public"/>
        <m name="NO: String"	type="field" static="true" value="no"/>
        <m name="OFF: String"	type="field" static="true" value="off"/>
        <m name="ON: String"	type="field" static="true" value="on"/>
        <m name="TRUE: String"	type="field" static="true" value="true"/>
        <m name="YES: String"	type="field" static="true" value="yes"/>
        <m name="cutString(str: String): String"	type="method" static="true"/>
        <m name="capitalize(s: String): String"	type="method" static="true"/>
        <m name="compareArrays(left: String[], right: String[]): boolean"	type="method" static="true"/>
        <m name="compareArrays(left: int[], right: int[]): boolean"	type="method" static="true"/>
        <m name="compareHashMaps(left: HashMap, right: HashMap): boolean"	type="method" static="true"/>
        <m name="compareHashtables(left: Hashtable, right: Hashtable): boolean"	type="method" static="true"/>
        <m name="compareStrings(thisVal: String, otherVal: String): boolean"	type="method" static="true"/>
        <m name="fromBoolean(val: boolean): String"	type="method" static="true"/>
        <m name="getIntProperty(properties: HashMap, name: String, defaultValue: int): int"	type="method" static="true"/>
        <m name="getStackTrace(e: Exception): String"	type="method" static="true"/>
        <m name="makeArray(hash: Hashtable): String[]"	type="method" static="true"/>
        <m name="makeArray(hash: HashMap): String[]"	type="method" static="true"/>
        <m name="makeArray(list: Collection): String[]"	type="method" static="true"/>
        <m name="makeArray(str: String, separator: String): String[]"	type="method" static="true"/>
        <m name="makeBoolean(value: String): boolean"	type="method" static="true"/>
        <m name="makeMap(array: String[]): HashMap"	type="method" static="true"/>
        <m name="makeSet(array: String[]): HashSet"	type="method" static="true"/>
        <m name="makeString(array: String[], separator: String): String"	type="method" static="true"/>
        <m name="makeUrl(str: String): URL"	type="method" static="true"/>
        <m name="replaceString(str: String, toReplace: String, replacement: String): String"	type="method" static="true"/>
        <m name="toBoolean(s: String): boolean"	type="method" static="true"/>
        <m name="toBooleanLoosely(s: String): boolean"	type="method" static="true"/>
        <m name="toBooleanObject(s: String): Boolean"	type="method" static="true"/>
        <m name="toBooleanObjectLoosely(s: String): Boolean"	type="method" static="true"/>
        <m name="trim(str: String): String"	type="method" static="true"/>
        <m name="xmlEscape(buf: StringBuilder, quote: int, what: String): void"	type="method" static="true"/>
        <m name="_AP_objLen: int"	type="field" static="true" redirect="BrileRix.Framework.Lang.ArraySupport.GetLength"/>
    </memberSet>
*/
	/**
	 *
	 * String Utilities
	 *
	 */
	public class StringUtil
	{
		public const string TRUE = "true";
		public const string FALSE = "false";

		public const string ON = "on";
		public const string OFF = "off";

		public const string YES = "yes";
		public const string NO = "no";

		/** @deprecated this is a global property and not a logging utility */
	    public static readonly string NEWLINE = JSystem.GetProperty("line.separator");

		/** @deprecated this is a absolute maximum number of characters in a line for Studio */
	    public const int CUTSTRING_ABSOLUTE_MAX_LENGTH = 70;
		/** @deprecated this is a preferred maximum number of characters in a line for Studio */
	    public const int CUTSTRING_PREFERRED_MAX_LENGTH = 64;
		/** @deprecated this is a preferred minimum number of characters in a line for Studio */
	    public const int CUTSTRING_PREFERRED_MIN_LENGTH = 50;
		/** @deprecated this is the string inserted at each cut of a line */
	    public const string CUTSTRING_INSERTED_STRING = "\\n    ";
	    /// <summary>
	    /// Cut points are tried in this order, so an earlier separator wins even if a later one
	    /// sits closer to the preferred maximum.
	    /// </summary>
	    public static readonly string[] CUTSTRING_SEPARATORS =
	    {" ", ":", ";", "[", "{",
	      "(", "]", "}", ")", "/", "=", ".", ","};

		// PUBLIC CLASS METHODS /////////////////////////////////

		private StringUtil ()
		{}

		///<summary>
		/// Converts a string to a boolean.  Accepts surrounding whitespace, but
		/// is case sensitive.
		///
		/// @param s a string to convert, may be null
		/// @return true if the string contains 'true' and false otherwise.
		///</summary>
		public static bool ToBoolean (string s)
		{
			// Null gives false; only the exact lowercase "true" after trimming gives true.
			if (s == null) return false;
			s = s.Trim ();
			return s.Equals (TRUE);
		}

		///<summary>
		/// Converts a string to a boolean object.  Accepts surrounding whitespace,
		/// but is case sensitive.
		///
		/// @param s a string to convert, may be null
		/// @return null if the string is null, true if the string contains 'true' and false otherwise.
		///</summary>
		public static JBoolean ToBooleanObject (string s)
		{
			// Null stays null here so callers can tell absent from false.
			if (s == null) return null;
			s = s.Trim ();
			return s.Equals (TRUE) ? JBoolean.TRUE : JBoolean.FALSE;
		}

		///<summary>
		/// Loosely converts a string to a boolean.
		///
		/// @param s a string to convert
		/// @return true if the string contains 'true', 'on', or 'yes' and false otherwise.
		///</summary>
		public static bool ToBooleanLoosely (string s)
		{
			if (s == null) return false;
			s = s.Trim ();
			if (s.Length > 0)
			{
				// Switching on the first character avoids the case-insensitive compares for most
				// inputs that cannot match.
				switch (s[0])
				{
					case 'T':
					case 't':
						if (StringSupport.EqualsIgnoreCase(s, TRUE)) return true;
						break;

					case 'O':
					case 'o':
						if (StringSupport.EqualsIgnoreCase(s, ON)) return true;
						break;

					case 'Y':
					case 'y':
						if (StringSupport.EqualsIgnoreCase(s, YES)) return true;
						break;
				}
			}
			// Empty, whitespace-only and unrecognised values all end up false.
			return false;
		}

		///<summary>
		/// Loosely converts a string to a boolean object.
		///
		/// @param s a string to convert
		/// @return null if the string is null, true if the string contains 'true', 'on', or 'yes' and false otherwise
		///</summary>
		public static JBoolean ToBooleanObjectLoosely (string s)
		{
			// Null gives null rather than FALSE, unlike ToBooleanLoosely.
			if (s == null) return null;
			s = s.Trim ();
			if (s.Length > 0)
			{
				switch (s[0])
				{
					case 'T':
					case 't':
						if (StringSupport.EqualsIgnoreCase(s, TRUE)) return JBoolean.TRUE;
						break;

					case 'O':
					case 'o':
						if (StringSupport.EqualsIgnoreCase(s, ON)) return JBoolean.TRUE;
						break;

					case 'Y':
					case 'y':
						if (StringSupport.EqualsIgnoreCase(s, YES)) return JBoolean.TRUE;
						break;
				}
			}
			return JBoolean.FALSE;
		}

		///<summary>
		/// Perform the actual entity replacement for an XML attribute value or content.
		///
		/// @param what value which needs to be escaped
		/// @param buf buffer to place the escaped value
		/// @param quote character when escaping an attribute value, 0 for element content
		///</summary>
		public static void XmlEscape (StringBuilder buf, int quote, string what)
		{
			// beg marks the start of text not yet copied; plain runs are copied in one piece when
			// an entity is needed.
			int beg = 0;
			int pos = 0;
			int end = what.Length;
			while (pos < end)
			{
				char ch = what [pos];
				switch (ch)
				{
					case '\'':
						// A quote is escaped only when it matches the quote argument; with quote 0
						// both quote kinds pass through unchanged.
						if (ch == quote)
						{
							buf.Append (StringSupport.Substring (what, beg, pos));
							buf.Append ("&apos;");
							beg = pos + 1;
						}
						break;
					case '"':
						if (ch == quote)
						{
							buf.Append (StringSupport.Substring (what, beg, pos));
							buf.Append ("&quot;");
							beg = pos + 1;
						}
						break;
					case '<':
						buf.Append (StringSupport.Substring (what, beg, pos));
						buf.Append ("&lt;");
						beg = pos + 1;
						break;
					case '>':
						buf.Append (StringSupport.Substring (what, beg, pos));
						buf.Append ("&gt;");
						beg = pos + 1;
						break;
					case '&':
						buf.Append (StringSupport.Substring (what, beg, pos));
						buf.Append ("&amp;");
						beg = pos + 1;
						break;
				}
				pos++;
			}

			// When nothing was escaped the whole input is appended at once; otherwise the tail
			// after the last entity is added.
			buf.Append ((beg == 0?what:what.Substring(beg)));
		}

		///<summary>
		/// Converts a boolean to one of the strings 'true' or 'false'.
		///
		/// @param val a boolean to convert
		/// @return if 'val' is true, returns 'true', else 'false'.
		///</summary>
		public static string FromBoolean (bool val)
		{
			return (val ? TRUE : FALSE);
		}

		///<summary>
		/// Returns true if a string and its other are equals or if they are both null.
		///
		/// @param thisVal string to be compared
		/// @param otherVal string to reference
		/// @return true if both are same
		///</summary>
		public static bool CompareStrings (string thisVal, string otherVal)
		{
			// Two nulls are equal; null against a non-null string is not.
			if (thisVal == null)
			{
				if (otherVal == null)
				{
					return true;
				}
				return false;
			}
			else
				return thisVal.Equals(otherVal);
		}

		///<summary>
		/// Returns a JHashMap mapping each non-null element of the array to its
		/// position as a string. If the array is null, an empty map is returned.
		///
		/// @param array a String[] value
		/// @return a JHashMap value
		///</summary>
		public static JHashMap MakeMap (string[] array)
		{
			if (array == null)
				return new JHashMap();

			JHashMap list = new JHashMap(array.Length);
			for (int i = 0; i < array.Length; i++)
			{
				// Null entries are skipped; for a duplicate string the last index wins, e.g.
				// {"a","b","a"} maps "a" to "2".
				if (array[i] != null)
					list.Put (array[i], "" + i);
			}
			return list;
		}

		///<summary>
		/// Returns a JHashSet holding the elements of the array. If the array is
		/// null, an empty set is returned.
		///
		/// @param array a String[] value
		/// @return a JHashSet value
		///</summary>
		public static JHashSet MakeSet (string[] array)
		{
			if (array == null)
				return new JHashSet();

			JHashSet list = new JHashSet(array.Length);
			for (int i = 0; i < array.Length; i++)
			{
				// Duplicates collapse, so the set may hold fewer elements than the array.
				list.Add(array[i]);
			}
			return list;
		}

		///<summary>
		/// Method to compare two string[] values
		///
		/// @param left string[] left value
		/// @param right string[] right value
		/// @return boolean result compare.
		///</summary>
		public static bool CompareArrays (string[] left, string[] right)
		{
			// this depends on MakeMap's actually comparing the strings, not
			// the number themselves

			if (right == null)
				if (left == null)
					return true;
				else
					return false;

			// Only right is null-checked above; a null left with a non-null right ends up false
			// here.
			if (left == null)
				return false;

			// Only lengths are matched, not counts; {"a","a","b"} and {"a","b","b"} compare true
			// because only the sets of distinct keys are compared.
			if (right.Length != left.Length)
				return false;

			// Only key sets are compared, so order and the stored positions do not matter.
			IJSet rightkeys = MakeMap (right).KeySet();
			IJSet leftkeys = MakeMap (left).KeySet();
			if (rightkeys.Size() != leftkeys.Size())
				return false;
			IJIterator keys = rightkeys.Iterator();
			while (keys.HasNext())
			{
				string key = (string) keys.Next();
				if (!leftkeys.Contains (key))
					return false;
			}
			return true;
		}

		///<summary>
		/// Method to compare two int[] values
		///
		/// @param left first set of values
		/// @param right second set of values
		/// @return true if both are same
		///</summary>
		public static bool CompareArrays (int[] left, int[] right)
		{
			return Arrays.IntEquals(left, right);
		}

		///<summary>
		/// Performs a hashing function over the comparison
		///
		/// @param left Hashtable
		/// @param right Hashtable
		/// @return true if both are the same
		///</summary>
		public static bool CompareHashtables (JHashtable left, JHashtable right)
		{
			// The same reference, including both null, counts as equal.
			if (left == right)
				return true;
			if (left == null || right == null)
				return false;

			// Equal sizes plus every left key found in right means the key sets match.
			if (left.Size() != right.Size())
				return false;

			IJEnumerator keys = left.Keys();
			while (keys.HasMoreElements())
			{
				Object key = keys.NextElement();
				if (!right.ContainsKey(key))
					return false;

				Object leftObj = left.Get(key);
				Object rightObj = right.Get(key);

				// Strings compare by content; all other values, numbers included, must be the same
				// reference.
				if (leftObj is string && rightObj is string)
				{
					if (!rightObj.Equals(leftObj))
						return false;
				}
				else if (leftObj != rightObj) // by reference
					return false;
			}
			return true;
		}

		///<summary>
		/// Performs a hashing function over the HashMap comparison
		///
		/// @param left HashMap
		/// @param right HashMap
		/// @return true if both are the same
		///</summary>
		public static bool CompareHashMaps (JHashMap left, JHashMap right)
		{
			// The same reference, including both null, counts as equal.
			if (left == right)
				return true;
			if (left == null || right == null)
				return false;

			if (left.Size() != right.Size())
				return false;

			IJIterator keys = left.KeySet().Iterator();
			while (keys.HasNext())
			{
				Object key = keys.Next();
				if (!right.ContainsKey(key))
					return false;

				Object leftObj = left.Get(key);
				Object rightObj = right.Get(key);

				// Strings compare by content; all other values, numbers included, must be the same
				// reference.
				if (leftObj is string && rightObj is string)
				{
					if (!rightObj.Equals(leftObj))
						return false;
				}
				else if (leftObj != rightObj) // by reference
					return false;
			}
			return true;
		}

		///<summary>
		/// Replaces an occurrence with another value.
		///
		/// @param str string to manipulate
		/// @param toReplace a manipulate string to search
		/// @param replacement replacement string
		/// @return a new string value with the replacements in place
		///</summary>
		public static string ReplaceString (string str, string toReplace, string replacement)
		{
			// An empty search string returns the input unchanged instead of matching at every
			// position.
			if (str == null || toReplace == null || toReplace.Length == 0)
				return str;

			int pos = str.IndexOf(toReplace);
			if (pos == -1)
				return str;

			int plen = toReplace.Length;
			StringBuilder ret = new StringBuilder();
			int seg = 0;

			while (pos != -1)
			{
				ret.Append (StringSupport.Substring (str, seg, pos));
				// A null replacement deletes each match.
				if (replacement != null)
					ret.Append (replacement);
				// Searching resumes after the match, so overlapping matches are not replaced;
				// "aaa" with "aa" to "b" gives "ba".
				pos += plen;
				seg = pos;
				pos = str.IndexOf (toReplace, pos);
			}

			// seg never goes past the length, so the remaining tail, possibly empty, is always
			// appended.
			if (seg <= str.Length)
				ret.Append (str.Substring (seg));

			return ret.ToString ();
		}

		///<summary>
		/// Given an array, return a string of the elements with the given
		/// separator string between elements.
		///
		/// If separator is null, an empty separator is used.
		/// If array is null, an empty string is returned.
		///
		/// @param array array to convert to a string
		/// @param separator separator string to separate multiple content
		/// @return string representation of an array of strings
		///</summary>
		public static string MakeString (string[] array, string separator)
		{
			if (array == null)
				return "";
			if (separator == null)
				separator = "";

			StringBuilder ret = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				// Null entries are skipped, but the separator check uses the index, so a null
				// first entry followed by "b" gives a leading separator.
				if (array[i] != null)
				{
					// The separator goes before each non-null element except at index 0.
					if (i > 0)
						ret.Append (separator);
					ret.Append (array[i]);
				}
			}
			return ret.ToString();
		}

		///<summary>
		/// trims a string, returning null if no meaningful characters within
		/// the string remain.
		///
		/// @param str string to trim
		/// @return trimmed string, null if no characters remain.
		///</summary>
		public static string Trim (string str)
		{
			if (str != null)
			{
				// Whitespace-only input becomes null, so callers test only for null.
				str = str.Trim ();
				if (str.Length == 0)
					str = null;
			}
			return str;
		}

		///<summary>
		/// Given a string and a separator, return an array of strings
		/// with the contents. Any whitespace will be trimmed off before
		/// and after (otherwise, " a: b: c " wouldn't split properly
		/// with a ":" separator, ending up with " b" and " c " instead of
		/// "b" and "c").
		///
		/// If the separator is null, returns string as an one-element
		/// array. If the string is null, returns an empty array ("array
		/// containing no elements.").
		///
		/// @param str string to split into a string array
		/// @param separator string to separate elements within a string
		/// @return array of strings generated from the separated string
		///</summary>
		public static string[] MakeArray (string str, string separator)
		{
			if (str == null)
				return new string[0];
			if (separator == null)
				return new string[] {str};

			// Each character in separator is a delimiter of its own, not the whole string.
			JStringTokenizer tok = new JStringTokenizer(str, separator);
			// Sized by token count before trimming; tokens that are blank after trimming are
			// dropped and the array is cut to the tokens kept.
			string[] arr = new string[tok.CountTokens()];
			int inx = 0;
			while (tok.HasMoreElements())
			{
				string value = tok.NextToken().Trim();
				if (value.Length > 0)
					arr[inx++] = value;
			}
			Array.Resize(ref arr, inx);
			return arr;
		}

		///<summary>
		/// Given a JHashtable, returns an array (in the same order) with all
		/// of the keys in the hash as its contents.
		///
		/// @param hash hashtable containing keys to convert into array
		/// @return array of strings generated from the separated string
		///</summary>
		public static string[] MakeArray (JHashtable hash)
		{
			if (hash == null || hash.Size () == 0)
				return new string[0];

			// The order follows the table's key enumeration; keys are cast to string, so a
			// non-string key throws.
			string[] arr = new string[hash.Size()];
			int inx = 0;
			IJEnumerator keys = hash.Keys();
			while (keys.HasMoreElements())
			{
				arr[inx++] = (string) keys.NextElement();
			}
			return arr;
		}

		///<summary>
		/// Given a JHashMap, returns an array (in the same order) with all
		/// of the keys in the hash as its contents.
		///
		/// @param hash hash containing hashmap to convert into array
		/// @return array of strings generated from the separated string
		///</summary>
		public static string[] MakeArray (JHashMap hash)
		{
			string[] arr = new string[0];
			if (hash == null || hash.Size () == 0)
				return arr;
			// Passing a zero-length array lets ToArray allocate a string array of the right size.
			return (string[]) hash.KeySet().ToArray(arr);
		}

		///<summary>
		/// Given a JCollection, returns an array (in the same order) with all
		/// of its contents.
		///
		/// @param list collection to convert into an array
		/// @return array of strings generated from the array
		///</summary>
		public static string[] MakeArray (IJCollection list)
		{
			string[] arr = new string[0];
			if (list == null || list.Size () == 0)
				return arr;
			// Elements must be strings for the cast to hold.
			return (string[]) list.ToArray(arr);
		}

		///<summary>
		/// Gets a full stack trace from an exception and makes it a String.
		///
		/// This needs to open a new JPrintWriter and JStringWriter each time
		/// because there's no way to just pull an exception's stack trace
		/// and sling it through a filter.
		///
		/// @param e exception to trace
		/// @return stack trace as a string.
		///</summary>
		public static string GetStackTrace (System.Exception e)
		{
			JStringWriter tsr = new JStringWriter();
			JPrintWriter tsw = new JPrintWriter (tsr);

			string ret = null;

			// Null gives an empty string and no trace.
			if (e == null)
			{
				// do nothing at all, we can't make an empty stack trace
				return "";
			}
			else
			{
				try
				{
					ThrowableSupport.printStackTraceToWriter(e, tsw);

					ret = tsr.ToString();
					// The text is read before the writers are closed.
					tsr.Close();
					tsw.Close();
				}
				catch (System.IO.IOException ioe)
				{
					// An IO failure turns into a message string instead of an exception.
					ret = "Error creating String from exception: " + BrileRix.Framework.Support.ToString (ioe);
				};
			}
			return ret;
		}

		///<summary>
		/// Makes a URL and returns null if it doesn't exist
		///
		/// @param str url to produce a url object from
		/// @return JURL object
		///</summary>
		public static JUrl MakeUrl (String str)
		{
			JUrl url;
			try
			{
				url = new JUrl(str);
			}
			catch (Exception)
			{
				// Any failure while constructing, including a null or malformed string, gives
				// null.
				url = null;
			}
			return url;
		}

		/** @deprecated do not rely on this, we're moving functionality out of here */
		public static string CutString (string str)
		{
			return CutString(str, CUTSTRING_SEPARATORS, CUTSTRING_ABSOLUTE_MAX_LENGTH,
							 CUTSTRING_PREFERRED_MAX_LENGTH,
							 CUTSTRING_PREFERRED_MIN_LENGTH,
							 CUTSTRING_INSERTED_STRING);
		}

		/** @deprecated this will be pulled out of here soon */
		public static string CutString (string str, string[] cutElements,
										int absoluteMaxLength, int preferredMaxLength,
										int preferredMinLength, string insertedString)
		{
			// Null and empty inputs both come back as an empty string.
			if (str == null || str.Length == 0)
				return "";

			if (str.Length > absoluteMaxLength)
			{
				StringBuilder sb = new StringBuilder();
				// Each pass cuts once, so a line longer than the absolute maximum is cut
				// repeatedly until the rest fits.
				while (str.Length > absoluteMaxLength)
				{
					bool foundOne = false;
					for (int i=0; i < cutElements.Length; i++)
					{
						// A separator counts only when it sits between the preferred minimum and
						// maximum; with the defaults that is index 50 to 63.
						int index = str.IndexOf (cutElements[i], preferredMinLength);
						if (index != -1 && index < preferredMaxLength)
						{
							sb.Append (str.Substring (0, index));
							sb.Append (insertedString);
							// The separator stays at the start of the rest, so it begins the next
							// line.
							str = str.Substring (index);
							foundOne = true;
							break;
						}
					}
					if (!foundOne)
					{
						// With no separator in range, a hard cut is made at the preferred maximum,
						// 64 by default.
						sb.Append (str.Substring (0, preferredMaxLength));
						sb.Append (insertedString);
						str = str.Substring (preferredMaxLength);
					}
				}
				sb.Append (str);
				return sb.ToString();
			}
			else
				return str;
		}
		#region "camelback methods"

		///<summary>
		///  capitalizes the first character in a string and returns the results.
		///  ex: 'my test string' becomes 'My test string'
		///
		///@param s string to capitalize the first letter on
		///@return capitalized string.
		///</summary>
		public static string Capitalize(string s)
		{
			if ((s == null) || (s.Length == 0))
				return s;
			else
			{
				char[] ch = s.ToCharArray();
				// Only the first character changes; the rest keep their case.
				ch[0] = Char.ToUpper(ch[0]);
				return new string (ch);
			}
		}

		///<summary>
		/// Getting values from files, an awkward situation to land in.
		///
		/// @return Boolean TRUE or FALSE
		/// @param string value
		///</summary>
		public static bool MakeBoolean(string value)
		{
			// Null gives false; other strings go through JBoolean.ValueOf.
			if (value != null)
				return JBoolean.ValueOf(value).BooleanValue();
			return false;
		}

		///<summary>
		/// Help method for exteacting property value from HashMap and converting
		/// it into int value.
		/// Since properties could contain values that are not convertable into
		/// int values, extra catch block was added to handle such cases.
		/// This method returns default value in cases when there is no property
		/// value that matches the name of property we are looking for or when it
		/// is not convertable into the int value.
		///
		/// @param properties HashMap of string names and string values
		/// @param name property name
		/// @param default value to return in teh case that property name doesn't exists
		/// @return property value or default value
		///</summary>
		public static int GetIntProperty(JHashMap properties, string name, int defaultValue)
		{
			if (properties == null)
				return defaultValue;
			// A missing name gives null, and the result depends on how ParseInt treats null; only
			// FormatException falls back to the default.
			string value = (string)properties.Get(name);
			try
			{
				return JInteger.ParseInt(value);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}

		///<summary>
		/// Help method for exteacting property value from Properties collection
		/// and converting it into int value.
		/// Since properties could contain values that are not convertable into
		/// int values, extra catch block was added to handle such cases.
		/// This method returns default value in cases when there is no property
		/// value that matches the name of property we are looking for or when it
		/// is not convertable into the int value.
		///
		/// @param properties Properties Collection
		/// @param name property name
		/// @param default value to return in teh case that property name doesn't exists
		/// @return property value or default value
		///</summary>
		public static int GetIntProperty(BrileRix.Framework.Util.Properties properties, string name, int defaultValue)
		{
			if (properties == null)
				return defaultValue;
			string value = (string)properties.Get(name);
			try
			{
				return JInteger.ParseInt(value);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}

		///<summary>
		/// Returns the 'get' method used to retrieve dynamic properties off of the
		/// specified object.
		///
		/// @param beanObject object to get the 'get' method for
		///</summary>
		public static MethodInfo GetDynamicPropertyGetMethod (object beanObject)
		{
			// The lookup ignores case and covers static and instance public methods named get that
			// take one string.
			return ReflectionSupport.GetMethod( beanObject.GetType(), "get",
												   BindingFlags.IgnoreCase |
												   BindingFlags.Instance |
												   BindingFlags.Static |
												   BindingFlags.Public,
												   null,
												   CallingConventions.Standard |
												   CallingConventions.VarArgs,
												   new Type[] { typeof( string ) },
												   null );
		}

		///<summary>
		/// Retrieves the specified dynamic property from the specified object.
		///
		/// @param beanObject object to get the dynamic property from
		/// @param propertyName the name of the property to retrieve
		///</summary>
		public static object GetDynamicProperty (object beanObject, MethodInfo getMethod, string propertyName)
		{
			return ReflectionSupport.Invoke( getMethod, beanObject, new object[] { propertyName } );
		}

		///<summary>
		/// Retrieves the specified dynamic property from the specified object.
		///
		/// @param beanObject object to get the dynamic property from
		/// @param propertyName the name of the property to retrieve
		///</summary>
		public static object GetDynamicProperty (object beanObject, string propertyName)
		{
			return GetDynamicProperty(beanObject,
									  GetDynamicPropertyGetMethod (beanObject),
									  propertyName);
		}

		///<summary>
		/// Returns the 'set' method used to adjust dynamic properties off of the
		/// specified object.
		///
		/// @param beanObject object to get the 'set' method for
		///</summary>
		public static MethodInfo GetDynamicPropertySetMethod (object beanObject, Type objectType)
		{
			// The second parameter type must match objectType for the lookup to find the setter.
			return ReflectionSupport.GetMethod(beanObject.GetType(), "set",
												  BindingFlags.IgnoreCase |
												  BindingFlags.Instance |
												  BindingFlags.Static |
												  BindingFlags.Public,
												  null,
												  CallingConventions.Standard |
												  CallingConventions.VarArgs,
												  new Type[] { typeof( string ), objectType },
												  null);
		}

		///<summary>
		/// Sets the specified dynamic property on the specified object to the
		/// specified value.
		///
		/// @param beanObject object to set the dynamic property on
		/// @param propertyName the name of the property to be set
		/// @param value the value that is to be set
		///</summary>
		public static void SetDynamicProperty (object beanObject, MethodInfo setMethod, string propertyName, object value)
		{
			ReflectionSupport.Invoke( setMethod, beanObject, new object[] { propertyName, value } );
		}

		///<summary>
		/// Sets the specified dynamic property on the specified object to the
		/// specified value.
		///
		/// @param beanObject object to set the dynamic property on
		/// @param propertyName the name of the property to be set
		/// @param value the value that is to be set
		///</summary>
		public static void SetDynamicProperty(object beanObject, string propertyName, object value)
		{
			// A null value throws here, because its type is needed to choose the setter.
			Type objectType = beanObject.GetType();
			MethodInfo setMethod = ReflectionSupport.GetMethod(objectType, "set",
													    BindingFlags.IgnoreCase |
													    BindingFlags.Instance |
													    BindingFlags.Static |
													    BindingFlags.Public,
													    null,
													    CallingConventions.Standard |
													    CallingConventions.VarArgs,
													    new Type[] { typeof( string ), value.GetType() },
													    null);
			SetDynamicProperty (beanObject, setMethod, propertyName, value);
		}

		///<summary>
		/// Returns the UTF-8 byte representation of the given string.
		///
		/// This is a convenience method for converting a string to request
		/// domain input, so it handles the exception caused by using the JDK 1.2
		/// String.getBytes (String encoding) method to UTF-8, which we ALWAYS
		/// want to use for the server.
		///
		/// @param s a string
		/// @return bytes that comprise that unicode string encoded as UTF-8
		///</summary>
		public static byte[] GetUTF8Bytes(String s)
		{
			try
			{
				return StringSupport.GetBytes(s, "UTF-8");
			}
			catch (BrileRix.Framework.IO.JUnsupportedEncodingException e)
			{
				Exception asSystemException = new SystemException (e.Message);
				// The new exception is never the caught one, so the wrapping throw is what runs.
				if (asSystemException == e) throw;
				throw asSystemException;
			}
		}
		#endregion
	}
}
