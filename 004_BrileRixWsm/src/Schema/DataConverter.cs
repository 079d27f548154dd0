using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;

namespace BrileRix.Wsm.Schema
{
	/// <summary>
	/// Holds two fixed lookup tables, built once in the single shared instance; GetJavaType and
	/// GetSchemaType only read them.
	/// </summary>
	internal class DataConverter
	{
		static DataConverter()
		{
			Instance = null;
		}

		private static DataConverter Instance;

		private IJMap SchemaMappings;

		private IJMap JavaMappings;

		private DataConverter()
		{
			SchemaMappings = GetSchemaMappings();
			JavaMappings = GetJavaMappings();
		}

		/// <summary>
		/// Builds the instance on first call; the second null check inside the lock stops two
		/// threads that both saw null from each building one.
		/// </summary>
		internal static DataConverter GetInstance()
		{
			if (Instance == null)
			{
				lock (typeof(DataConverter))
				{
					if (Instance == null)
					{
						Instance = new DataConverter();
					}
				}
			}
			return Instance;
		}

		internal virtual string GetJavaType(string schemaType)
		{
			// Reads JavaMappings, so both "integer" and "int" give "int".
			return (string) JavaMappings.Get(schemaType);
		}

		internal virtual string GetSchemaType(string javaType)
		{
			// Reads the reverse table, which has no "integer" key: GetSchemaType("int") gives
			// "int", so "integer" does not survive a round trip.
			return (string) SchemaMappings.Get(javaType);
		}

		private IJMap GetSchemaMappings()
		{
			IJMap mappings = new JHashMap();
			// Only "String" changes case between the tables; the other entries map to themselves.
			mappings.Put("String", "string");
			mappings.Put("boolean", "boolean");
			mappings.Put("float", "float");
			mappings.Put("double", "double");
			mappings.Put("long", "long");
			mappings.Put("int", "int");
			mappings.Put("short", "short");
			mappings.Put("byte", "byte");
			return mappings;
		}

		private IJMap GetJavaMappings()
		{
			IJMap mappings = new JHashMap();
			mappings.Put("string", "String");
			mappings.Put("boolean", "boolean");
			mappings.Put("float", "float");
			mappings.Put("double", "double");
			mappings.Put("integer", "int");
			mappings.Put("long", "long");
			mappings.Put("int", "int");
			mappings.Put("short", "short");
			mappings.Put("byte", "byte");
			return mappings;
		}
	}
}
