using System;
using BrileRix.DataStore.Util;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Store
{
	/// <summary>
	/// The configuration settings for the Access Manager datastore subsystem.
	///
	/// <para>Implementations of this class define specific storage mechanisms for the datastore
	/// subsystem by specifying channel configuration instances to be used for accessing the
	/// channels providing the datastore service.</para>
	/// </summary>
	public abstract class StoreConfig
	{
		/// <summary>
		/// The class name for the logger and text manager </summary>
		private static readonly string CLASS_NAME = "com.brilerix.datastore.store" + ".StoreConfig";

		/// <summary>
		/// The class-level text manager </summary>
		private static readonly TextManager TxtMgr = Package.Errors;

		/// <summary>
		///the class-level logger </summary>
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// Constant String to be used as a delimiter string </summary>
		public static string DELIMITER = ";";

		/// <summary>
		/// Stores whether the code runs on .NET </summary>
		private bool IsDotNet;


		/// <summary>
		/// Returns the channel configuration for this store configuration.
		/// </summary>
		/// <returns> The channel configuration for this store configuration. </returns>
		public abstract StoreChannelConfig GetChannelConfig();


		/// <summary>
		/// Default constructor. </summary>
		public StoreConfig()
		{
			// Captured once per instance, so the runtime choice in GetConfigurator is fixed for
			// this object's lifetime.
			IsDotNet = ObjectUtil.IsDotNet();
		}

		/// <summary>
		/// Initialize a new <seealso cref="Configurator"/> instance using the specified
		/// Configurator class.
		/// </summary>
		/// <param name="className"> The fully-qualified name of a class implementing
		///                  <code>Configurator</code> to be used for reading the
		///                  configuration file.
		/// </param>
		/// <returns> A new <seealso cref="Configurator"/> instance
		/// </returns>
		/// <exception cref="StoreConfigException">
		///              if a problem arises initializing the given
		///              <code>Configurator</code> </exception>
		private Configurator NewConfigurator(string className)
		{
			try
			{
				if (Logger.IsLoggable(Level.FINER))
				{
					Logger.Log(Level.FINER, className);
				}

				// The class is loaded by name so that only the configurator for the current
				// runtime needs to be present.
				Type @class = ReflectionSupport.ClassForName(className);

				// The configurator must declare a public constructor taking exactly one
				// StoreConfig; it receives this instance so it can read the settings.
				Type[] argTypes = new Type[] {typeof(StoreConfig)};
				System.Reflection.ConstructorInfo constructor = ReflectionSupport.GetConstructor(@class, argTypes);
				object[] args = new object[] {this};
				// Any failure here, including a missing class, a missing constructor or an
				// exception thrown inside the constructor, is caught below and rethrown as
				// StoreConfigException.
				return (Configurator) constructor.Invoke(args);
			}
			catch (Exception e)
			{
				// The original exception is reduced to its message; its type and stack trace are
				// not carried into the new exception.
				string message = TxtMgr.GetText("config-instantiation-failed-err", new object[] {className, e.Message });
				TraceHelper.Error(Logger, message);

				throw new StoreConfigException(message);
			}
		}

		/// <summary>
		/// Return the appropriate <seealso cref="Configurator"/> instance based on
		/// the channel configuration settings.
		/// </summary>
		/// <returns> The <seealso cref="Configurator"/> to be used for setting up a datastore.
		/// </returns>
		/// <exception cref="StoreConfigException">
		///              if a StoreChannelConfig is not specified for this StoreConfig
		///              instance. </exception>
		public virtual Configurator GetConfigurator()
		{
			// Only DBMS channel configs are supported; any other type, including a null result,
			// falls through to the error branch.
			if (GetChannelConfig() is Store.DBMS.DBMSChannelConfig)
			{
				if (IsDotNet)
				{
					return NewConfigurator("BrileRix.DataStore.Access.DBMS.DotNetConfigurator");
				}
				else
				{
					string url = ((Store.DBMS.DBMSChannelConfig) GetChannelConfig()).GetUrl();
					// On the non-.NET path an HSQLDB URL selects the HSQLDB configurator, and any
					// other URL, or no URL, selects the JDBC configurator.
					if (url != null && url.StartsWith(HSQLDB_URL_DRIVER))
					{
						return NewConfigurator("com.brilerix.datastore.access.dbms.HsqlConfigurator");
					}
					else
					{
						return NewConfigurator("com.brilerix.datastore.access.dbms.JDBCConfigurator");
					}
				}
			}
			else
			{
				var channelConfig = GetChannelConfig();
				// A null config is reported as "<null!>" so the message still names what was
				// found.
				var configType = channelConfig == null ? "<null!>" : channelConfig.GetType().FullName;

				var message = TxtMgr.GetText("unsupported-channel-config-type-err", new object[] {this.GetType().FullName, configType});
				TraceHelper.Error(Logger, message);

				throw new StoreConfigException(message);
			}

		}

		/// <summary>
		/// Prefix matched with StartsWith against the channel URL, so "jdbc:hsqldb:mem:x" selects
		/// the HSQLDB configurator.
		/// </summary>
		public static string HSQLDB_URL_DRIVER = "jdbc:hsqldb:";
	}
}
