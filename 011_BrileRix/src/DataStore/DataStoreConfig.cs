/*
 * Holds a data store's user name, password, driver and URL, leaving their storage to subclasses,
 * and picks the Configurator that suits them. GetConfigurator chooses a class name from the
 * runtime and the URL. NewConfigurator then loads that class by reflection and calls its
 * constructor that takes a DataStoreConfig, passing this instance so the configurator reads its
 * settings back through the abstract getters. GetAsString, which ToString returns, flattens the
 * four values into one delimited string.
 */
using System;
using BrileRix.Framework;
using BrileRix.Logging;
using Level = BrileRix.Logging.Level;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
using BrileRix.Util;

namespace BrileRix.DataStore
{
	using Object = System.Object;
	public abstract class DataStoreConfig
	{
			private const string PACKAGE_NAME = "com.brilerix.datastore";
			private static readonly string CLASS_NAME = PACKAGE_NAME + ".DataStoreConfig";
			private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
			/// <summary>
			/// This is public and writable, so changing it changes the separator in every later
			/// GetAsString result.
			/// </summary>
			public static string DELIMITER = ";";
		private JHashMap Properties = null;
		private bool IsDotNet;
		public static string HSQL_URL_DRIVER = "jdbc:hsqldb:";

		public abstract string GetUserName();

		public abstract string GetPassword();

		public abstract string GetDriver();

		public abstract string GetUrl();

		public abstract void SetUrl(string url);

		public DataStoreConfig()
		{
			_AP_Init();
			IsDotNet = ObjectUtil.IsDotNet();
		}

		/// <summary>
		/// Any failure, such as an unknown class, no matching constructor or an exception from the
		/// constructor, is logged as a warning and rethrown as a DataStoreException that carries
		/// the class name and the original error.
		/// </summary>
		private Configurator NewConfigurator(string className)
		{
			try
			{
				if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
					Logger.Log((Level.FINER as Level), className);
				Type c = BrileRix.Framework.Lang.ReflectionSupport.ClassForName(className);
				Type[] pc = new Type[]{typeof(DataStoreConfig)};
				System.Reflection.ConstructorInfo constr = BrileRix.Framework.Lang.ReflectionSupport.GetConstructor(c, pc);
				Object[] initArgs = new Object[]{this};
				return (Configurator) constr.Invoke(initArgs);
			}
			catch (Exception e)
			{
				Logger.Log((Level.WARNING as Level), "configurator instantiation failed" + BrileRix.Framework.Support.ToString(className), e);
				DataStoreException exp = new DataStoreException("Failed to find the constructor " + BrileRix.Framework.Support.ToString(className), e);
				if (exp == e)
					throw ;
				throw exp;
			}
		}

		public virtual Configurator GetConfigurator()
		{
			// On .NET the URL is not consulted at all.
			if (IsDotNet)
				return NewConfigurator("BrileRix.DataStore.DBMS.DotNetConfigurator");
			string url = GetUrl();
			// A URL such as "jdbc:hsqldb:mem:test" selects the HSQL configurator. A null URL, or
			// any other prefix, falls through to the generic JDBC one.
			if (url != null && url.StartsWith((HSQL_URL_DRIVER as string)))
				return NewConfigurator("com.brilerix.datastore.dbms.HsqlConfigurator");
			return NewConfigurator("com.brilerix.datastore.dbms.JDBCConfigurator");
		}

		public virtual string GetAsString()
		{
			System.Text.StringBuilder content = new System.Text.StringBuilder();
			// Each pair ends with the delimiter, giving for example
			// "user=u;password=p;driver=d;url=x;", with a trailing ";".
			StringBuilder.append(content, "user=" + BrileRix.Framework.Support.ToString(GetUserName()) + BrileRix.Framework.Support.ToString(DELIMITER));
			StringBuilder.append(content, "password=" + BrileRix.Framework.Support.ToString(GetPassword()) + BrileRix.Framework.Support.ToString(DELIMITER));
			StringBuilder.append(content, "driver=" + BrileRix.Framework.Support.ToString(GetDriver()) + BrileRix.Framework.Support.ToString(DELIMITER));
			StringBuilder.append(content, "url=" + BrileRix.Framework.Support.ToString(GetUrl()) + BrileRix.Framework.Support.ToString(DELIMITER));
			return content.ToString();
		}

		public override string ToString()
		{
			return GetAsString();
		}

		private void _AP_Init()
		{
			Properties = default;
		}
	}
}
