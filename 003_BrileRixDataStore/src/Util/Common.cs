/*
 * Shared helpers for the data store. They map schema type names to schema resource names, format
 * map keys and lists as parenthesized comma lists, compare strings with null handling, build
 * descendant search tags, and load an XML document from the first resource file found for a class.
 * The static methods share only the logger and the SCHEMAS table.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using System;
using System.Text;

namespace BrileRix.DataStore.Util
{
	public class Common
	{
		public const String EXM_SCHEMA = "com.brilerix.datastore.schemas.exm-schema.xml";
		private static readonly String CLASS_NAME = "com.brilerix.datastore.util"+".Common";
		private static readonly TextManager TxtMgr =
			Package.Errors;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		/// <summary>
		/// Each row pairs a schema type name with its resource name; ListSchemaTypes and
		/// GetSchemaFile both read this table, so a new row makes the type known to both.
		/// </summary>
		public static String[][] SCHEMAS = new String[][] { 
					new String[]{ "ExM", EXM_SCHEMA }
				};
		public static String DATABASE_INFO = "com.brilerix.datastore.DatabasesInfo.xml";
		public static IJList ListSchemaTypes()
		{
			JArrayList ret = new JArrayList();
			for(int i=0;i<SCHEMAS.Length;i++)
			{
				String[] schema = SCHEMAS[i];
				ret.Add( schema[0]);
			}
			return ret;
		}
				
		/// <summary>
		/// Matches the type ignoring case, so "exm" returns EXM_SCHEMA; an unknown type throws
		/// ArgumentException rather than returning null.
		/// </summary>
		public static String GetSchemaFile(String type)
		{
			for(int i=0; i< SCHEMAS.Length; i++)
			{
				String[] desc = SCHEMAS[i];
				if ( StringSupport.EqualsIgnoreCase(type, desc[0]))
					return desc[1];
			}
			throw new ArgumentException("The schema type "+Framework.Support.ToString( type ) +
				" is not known");
		}
		/// <summary>
		/// Writes only the keys, in the map's iteration order: keys a and b give "(a,b)", and an
		/// empty map gives "()".
		/// </summary>
		public static String HashKeysToString(JHashMap map) 
		{
			bool first = true;
			
			StringBuilder sb = new StringBuilder("(");
			for (IJIterator it = map.EntrySet().Iterator(); it.HasNext();) 
			{
				if (!first)
					System_Mappings.StringBuilder.append(sb, ",");

				IJMap_Entry ent = (IJMap_Entry) it.Next();
				StringBufferSupport.Append(sb, ent.GetKey());
				first = false;
			}
			
			System_Mappings.StringBuilder.append(sb, ")");
			return sb.ToString();
		}
		public static String ListToString(IJList list) 
		{
			bool first = true;
			StringBuilder sb = new StringBuilder("(");
			
			for (IJIterator it = list.Iterator(); it.HasNext();) 
			{
				if (!first)
					System_Mappings.StringBuilder.append(sb, ",");
				sb.Append(it.Next().ToString());
				first = false;
			}
			System_Mappings.StringBuilder.append(sb, ")");
			return sb.ToString();
		}
		public static bool IsDefined(String str) 
		{
			return str != null && !str.Equals("");
		}
		/// <summary>
		/// Two nulls are equal and a null never equals a string; otherwise ordinary case-sensitive
		/// equality applies.
		/// </summary>
		public static bool StringEquals(String s1, String s2) 
		{
			if ((s1 == null) || (s2 == null)) 
			{
				return (s1 == s2);
			}
			
			return s1.Equals(s2);
		}
		/// <summary>
		/// For "table" this yields ".//ap:table", a descendant search using the ap prefix.
		/// </summary>
		public static String BuildSearchTag(String tag) 
		{
			return System_Mappings.StringBuilder.append(System_Mappings.StringBuilder.append(System_Mappings.StringBuilder.append(new StringBuilder(".//") , "ap"), ":"), tag).ToString();
		}
		public static String BuildSearchTagNoPrefix(String tag) 
		{
			return System_Mappings.StringBuilder.append(new StringBuilder(".//") , tag).ToString();
		}
		public static String ObjectValue(Object value) 
		{
			if (value == null) 
			{
				return "null";
			}
			return value.ToString();
		}
		/// <summary>
		/// Uses only the first resource returned for the class; failures while locating or parsing
		/// are logged and rethrown as DataStoreException, and finding no resource throws one too.
		/// </summary>
		public static DocumentInstance GetDatabaseResource(
			String resourceFile, System.Type clazz)
		{
			try
			{
				IJEnumerator rr = BrileRix.Util.Resources.GetServicesResources(
					resourceFile, clazz);
				if ( rr != null && rr.HasMoreElements())
				{
					JUrl res = (JUrl)rr.NextElement();
					Logger.Log(Level.FINE, 
						"Looking at resource file "+
						Framework.Support.ToString(res.ToString()));
					JInputStream @in = res.OpenStream();
					DocumentInstance document = DocumentInstanceFactory.Create(@in, false);
					@in.Close();
					return document;
				}
			}
			catch (System.Exception e)
			{
				Logger.Log(Level.SEVERE, "Couldn't locate the resource file "+
					Framework.Support.ToString(resourceFile));
				DataStoreException newEx = new DataStoreException(
					"Cannot locate resource file "+
					Framework.Support.ToString(resourceFile), e);
				throw newEx;
			}
			throw new DataStoreException("Cannot locate resource file "+
				Framework.Support.ToString(resourceFile));  
		}

		public Common()
		{
		}
	}
}
