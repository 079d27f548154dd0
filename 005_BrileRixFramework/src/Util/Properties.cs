using System;
using System.IO;
using System.Text;
using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util
{
	/*
	/// <summary>
	/// The Properties class represents a persistent set of properties.
	/// </summary>
	*/
	public class Properties : JHashtable, ICloneable
    {
		/// <summary>
		/// Prefix of the keys under which properties are stored as AppDomain data.
		/// </summary>
		public const String BRILERIX_DOMAIN_DATA_PREFIX = "BrileRix.SystemProperties.";

		/*
		// A property list that contains default values for any keys not
		// found in this property list.
		*/
		private Properties defaults;

		/*
		/// <summary>
		/// Creates an empty property list with no default values.
		/// </summary>
		*/
		public Properties() 
        {
		}

		/*
		/// <summary>
		/// Creates an empty property list with the specified defaults.
		/// </summary>
		/// <param name="defaults">the defaults.</param>
		*/
		public Properties(Properties defaults) : this()
		{
			// The defaults are held by reference, not copied, so later changes to the defaults
			// list show through this one.
			this.defaults = defaults;
		}

		/*
		/// <summary>
		/// Creates an empty properties object, but bulk copies all properties
		/// from source
		/// </summary>
		/// <param name="defaults">the defaults.</param>
		*/
		public Properties(Properties defaults, JHashtable source): base((IJMap)source)
		{
			this.defaults = defaults;
		}

		/// <summary>
		/// Searches for the property with the specified key in this property list.
		/// If the key is not found in this property list, the default property
		/// list, and its defaults, recursively, are then checked. The method
		/// returns null if the property is not found.
		/// </summary>
		/// <param name="propName">the property key.</param>
		/// <returns>
		/// the value in this property list with the specified key value.
		/// </returns>
		public virtual String GetProperty(String propName)
		{
			// reader should protect this properties object
			// from modifications

			// first check local copy of properties
			String retVal = (String) Get(propName);

			// if not found, check defaults
			if(retVal != null)
				return retVal;

			// Lookup order is: this list, then the defaults chain, then AppDomain data, then the
			// environment. Each defaults list runs its own full lookup, including the AppDomain
			// and environment steps.
			if (defaults != null) retVal = defaults.GetProperty(propName);

			if(retVal != null) 
				return retVal;


			// if still could not find, look in the domain properties
			// stored per appdomain
			String keyInDomain = BRILERIX_DOMAIN_DATA_PREFIX + propName;
			// For property "a.b" the AppDomain slot read is "BrileRix.SystemProperties.a.b". Domain
			// data stored there must be a string, or this cast throws InvalidCastException.
			retVal = (String)AppDomain.CurrentDomain.GetData(keyInDomain);
			if(retVal != null)
				return retVal;
						
			// if still not found, look at Env variables
			return Environment.GetEnvironmentVariable(propName);
		}

		/// <summary>
		/// Searches for the property with the specified key in this property list.
		/// If the key is not found in this property list, the default property, and its
		/// defaults, recursively, are checked
		/// If still not found, the property list specified is returned
		/// </summary>
		/// <param name="propName">the property key.</param>
		/// <param name="defaultVal">the default value</param>
		/// <returns>
		/// the value in this property list with the specified key value or defaultVal
		/// if not found
		/// </returns>
		public virtual String GetProperty(String propName, String defaultVal)
		{
			String val = GetProperty(propName);
			// Only a missing property (null) falls back to defaultVal. A property stored as an
			// empty string is returned as an empty string.
			return (val == null) ? defaultVal : val;
		}

		/// <summary>
		/// Set the property in this Property list
		/// </summary>
		/// <param name="propName">name of the property</param>
		/// <param name="value">value of the property</param>
		/// <returns>previous value of the property</returns>
		public virtual Object SetProperty(String propName, String value)
		{
			// reader should protect this properties object
			// from modifications
			return Put(propName, value);
		}

		/// <summary>
		/// Return an enumeration of all the property names
		/// in this Properties object including the defaults, if any.
		/// </summary>
		/// <returns>Enumeration of all property keys</returns>
		public virtual IJEnumerator PropertyNames()
		{
			// Names cover this list and its defaults chain only. AppDomain data and environment
			// variables are not listed, even though GetProperty can return them.
			return new Util.Utils.EnumerateIterator( getNames().Iterator() );
		}

		/// <summary>
		/// Return an enumeration of all the property values
		/// in this Properties object MAY have duplicates
		/// 
		/// Note: This operation is pretty heavy in that it's a fair amount of
		/// allocation (which might result in GC).
		/// </summary>
		/// <returns>Enumeration of all property values</returns>
		public override IJEnumerator Elements()
		{
			return new Util.Utils.EnumerateIterator( getValues().Iterator() );
		}

		/// <summary>
		/// Returns the unique set of property keys (Strings)
		/// </summary>
		/// <returns>Set(String keys)</returns>
		private IJSet getNames()
		{
			IJSet names = base.KeySet();
			if( defaults != null )
				names.AddAll( defaults.getNames() );
			return names;
		}

		/// <summary>
		/// Returns the unique set of property values
		/// </summary>
		/// <returns>Set(String values)</returns>
		private IJSet getValues()
		{
			// The values are gathered in a new hash set, so the same value found under several
			// keys or levels appears only once.
			JHashSet values = new JHashSet( Values() );
			if( defaults != null )
			{
				values.AddAll( defaults.getValues() );
			}
			return values;
		}

		/// <summary> Reads property list from an input stream.</summary>
		public void Load(IO.JInputStream inStrm)
		{
			StreamReader lineBuff = null;

			// Use this encoding because it doesn't permit any 8 bit wide
			// characters to be mapped to two bytes in the process of changing
			// encodings.  Backwards compatible with MFC and Java
			System.Text.Encoding encoding=Encoding.GetEncoding("ISO-8859-1");

			try
			{
				lineBuff=new StreamReader(
					inStrm.NativeStream,encoding); 

				String buffer;

				// Each physical line is one property. Escapes are decoded before the split on '=',
				// so "a\=b=c" becomes name "a" and value "b=c".
				while ((buffer=lineBuff.ReadLine())!=null)
				{
					// Skip plank lines
					if (buffer.Trim().Length==0) continue;
					string trimmedBuffer=buffer.Trim();
					// The comment check runs after trimming, so a line with leading blanks before
					// '#' or '!' is still a comment.
					if (trimmedBuffer.StartsWith("#") ||
						trimmedBuffer.StartsWith("!"))
					{
						continue;
					}

					// convert unicode escapes eg \u2162 to unicode characters
					buffer=DoUnicodeEscapes(trimmedBuffer);

					// Only the first '=' separates name from value. ':' and whitespace are not
					// separators, so "key value" is stored as name "key value" with an empty
					// value.
					int nSepIdx= buffer.IndexOf("=");
					string propName,propValue;
					// Check if this is property without value
					if ( nSepIdx==-1 )
					{
						// A line without '=' stores the whole line as the name, with an empty
						// value.
						propName= buffer;
						propValue ="";
					}
					else
					{
						propName=  buffer.Substring(0,nSepIdx);
						propValue= buffer.Substring( nSepIdx +1);
					}
					// Trim all spaces around property name and value
					propName=propName.Trim();
					propValue=propValue.Trim();

					// Remove escapes e.g. "app\ dictionary" ->"app dictionary"
					propName=removeEscapes(propName);
					// The value gets quote unescaping, and only the name gets "\ " removal.
					propValue=removeFormatterEscapes(propValue);

					// A key that appears again later in the file overwrites the earlier value.
					SetProperty(propName,propValue);

				} // EOF while
			}
			finally
			{
				// Closing the StreamReader also closes the stream it wraps.
				if (lineBuff!=null) lineBuff.Close();
			}
		}

		/// <summary>
		/// Drops the backslash from each "\ " that is not itself preceded by a backslash. For
		/// example, "app\ dictionary" becomes "app dictionary", and "a\\ b" is left unchanged.
		/// </summary>
		private String removeEscapes(string propName)
		{
			// Search for escape characters:"\ "
			int idx=propName.IndexOf("\\ "); // find the first occurance
			// No Escape 
			if ( idx==-1 )
				return propName;

			StringBuilder sb= new StringBuilder();
			int from=0;
			while (idx!=-1)
			{
				// Check that this back was not escaped itself.
				if ( idx>0 && propName.Substring(idx-1,1).Equals("\\") )
				{  // Back was escaped, procced 
					idx=propName.IndexOf("\\ ",idx+1); // find the next occurance
					continue;
				}
				sb.Append( propName.Substring(from,idx-from) );
				// from skips only the backslash, so the space after it is kept in the result.
				from=idx+1;
				idx=propName.IndexOf("\\ ",idx+1); // find the next occurance
			}
			if (from < propName.Length)
				sb.Append( propName.Substring(from) );
			return sb.ToString();
		}



		// We need this function  to translate translate formatter escapes
		// in the property value.
		// String should be delimited with single quotes
		// C# string delimiter also happens to be single quote
		// however inside of the string we can't have single quote itself,
		// so we are using "''" single quote dublicated twice
		// that is different from Java, where single quote needs to be escaped
		private String removeFormatterEscapes(string propValue)
		{
			// "it''s" becomes "it's", and \" becomes a plain quote.
			string ret=propValue.Replace("''","'");
			ret=ret.Replace("\\\"","\"");
			return ret;
		}

	
		/*
		* Converts encoded &#92;uxxxx to unicode chars
		* and changes special saved chars to their original forms
		*/
		public static string DoUnicodeEscapes( string s )
		{
			StringBuilder sb = new StringBuilder(s.Length);
			int index=0;
			int end = s.Length;
			while (index<end)
			{
				char c = s[index++];
				// Check if it's a '\' start of unicode/escape seq.
				if(c=='\\' && index<end)
				{
					// Skip this char and yank next char too
					char nextC=s[index++];
					if(nextC == 'u') 
					{
						// Read the xxxx
						int value=0;
						for (int i=0;i<4;i++)
						{
							if(index >= end)
							{
								throw new ArgumentException
									(
									"This line from the property file terminates with" +
									" an incomplete unicode escape sequence: " + s);
							}
							char aChar=s[index++];
							switch (aChar)
							{
								case '0':
								case '1':
								case '2':
								case '3':
								case '4':
								case '5':
								case '6':
								case '7':
								case '8':
								case '9':
									// Each digit shifts the total four bits left: "12aF" gives
									// ((1*16+2)*16+10)*16+15 = 4783.
									value = (value << 4) + aChar - '0';
									break;
								case 'a':
								case 'b':
								case 'c':
								case 'd':
								case 'e':
								case 'f':
									value = (value << 4) + 10 + aChar - 'a';
									break;
								case 'A':
								case 'B':
								case 'C':
								case 'D':
								case 'E':
								case 'F':
									value = (value << 4) + 10 + aChar - 'A';
									break;
								default:
									throw new ArgumentException
										(
										"This line from the property file contains "+
										"an illegal unicode escape sequence: " + s);
							}
						}
						// Four hex digits give at most 65535, so the cast to char cannot overflow.
						sb.Append((char)value);
					}
					else 
					{
						// Check escape sequences
						switch (nextC)
						{
							case 't': nextC='\t';break;
							case 'r': nextC='\r';break;
							case 'n': nextC='\n';break;
							case 'f': nextC='\f';break;
							case 's':break; // \s is kept as a plain s
						}
						sb.Append(nextC);
					}
				}
				else
				{
					// It's a ordinary character
					sb.Append(c);
				}
			}
			// Return string
			return sb.ToString();
		}
		
		public override object Clone()
		{
			// The clone shares this list's defaults object and does not copy it.
			return new Properties(	defaults, (JHashtable)this);
		}

		/*
		/// <summary>
		/// Writes this property list (key and element pairs) to the JOutputStream in
		/// the given format (the same as Java).
		/// </summary>
		/// <param name="stream">The JOutputStream.</param>
		/// <param name="header">A description of the property list.</param>
		/// <exception cref="IOException">if the output stream cannot be written to.
		/// </exception>
		*/
		public void Store(BrileRix.Framework.IO.JOutputStream outStream, String header)
		{
			// #header
			if(header != null)
			{
				// The header must be a single line. Any newline in it would start a line that Load
				// parses as a property.
				string commentTag = "#" + header + "\n";
				outStream.Write(StringSupport.GetBytes(commentTag));
			}

			// iterate over all key/value pairs and write them
			IJIterator iter = this.EntrySet().Iterator();
			// Only this list's own entries are written, never the defaults. Keys and values are
			// written without escaping, but Load trims them and decodes backslash and
			// doubled-quote sequences, so such text is not read back unchanged.
			while(iter.HasNext())
			{
				IJMap_Entry entry = (IJMap_Entry) iter.Next();
				string line = entry.GetKey() + "=" +  entry.GetValue() + "\n";
				outStream.Write(StringSupport.GetBytes(line));
			}
			// flush
			outStream.Flush();
		}
	}
}
