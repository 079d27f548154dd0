using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Util
{
	/// <summary>
	/// The <code>Extension</code> class provides access to the runtime
	/// configurable Java-based extensions framework.  The framework
	/// allows services to query the services request header file to
	/// retrieve a collection of implementation classes OR a system
	/// property to retrieve a single string value.  In either case if
	/// the request cannot be filled then the implementation falls back
	/// to retrieving the associated property in the Java applet system
	/// properties if it's defined.
	/// <p/>
	/// Only strings are supported at the moment, but there is no reason the
	/// framework can't be enhanced to support class files and other numeric types.
	/// <p/>
	/// The process by which the implementation locates the resource file is
	/// as follows: <blockquote>
	/// <ol>
	/// <li> Check the system property
	/// <code>com.brilerix.util.Extension.dir</code></li>
	/// <li> Check the Java 2 library directory - of importance when using the
	/// only the JRE.</li>
	/// <li> Use the .NET resource lookup mechanism and assume the file is placed
	/// in the assembly as an embedded resource.</li>
	/// </ol>
	/// </blockquote>
	///
	/// @since 1.0 beta
	/// </summary>
	public class Extension
	{
		/// <summary>
		/// Defines the key used in the system properties to specify the directory to
		/// look for extensions.
		/// </summary>
		public const string PROPERTY_FILE_DIR = "com.brilerix.util.Extension.dir";

		/// <summary>
		/// Holds the implementation properties for use in the absence of a system
		/// properties mechanism (i.e. JDK 1.1)
		/// </summary>
		private static JHashtable Properties;

		/// <summary>
		/// Property to fetch from the extension property loader.
		/// </summary>
		/// <param name="component"> Extension component name.</param>
		/// <param name="key">       Property to use for the lookup.</param>
		/// <returns> A <code>Property</code> value or defaultValue if not found.</returns>
		public static string GetProperty(string component, string key,
			string defaultValue, System.Type cls)
		{

			// The lookup order is local override, host system property, the properties directory,
			// the java.home lib directory, then an embedded resource; the first non-null value
			// wins and defaultValue is returned only when every source misses.
			string qualifiedName = component + "." + key;
			string property;

			// check for local property override
			property = (string) Properties.Get(qualifiedName);
			// A value set through SetProperty beats every other source, so it can override both
			// system properties and files.
			if (property != null)
			{
				return property;
			}
			// look in host system property to respect user late-binding
			try
			{
				// A SecurityException here only skips this source; the lookup continues with the
				// files.
				property = JSystem.GetProperty(qualifiedName);
				if (property != null)
				{
					return property;
				}
			}
			catch (System.Security.SecurityException)
			{
			}

			// don't allow the file to determine its own location, or
			// we'll recurse infinitely.
			if (!qualifiedName.Equals(PROPERTY_FILE_DIR))
			{
				// look in properties file directory (use user's file resolution)
				try
				{
					// The directory named by a system property wins over a local override of the
					// same key.
					string propertiesDir = JSystem.GetProperty(PROPERTY_FILE_DIR);
					if (propertiesDir == null)
					{
						propertiesDir = (string) Properties.Get(PROPERTY_FILE_DIR);
					}
					// If no directory is set, the concatenation turns null into an empty string,
					// so the path starts with the separator; for component "net" and directory
					// "/etc/x" the file is "/etc/x/net.properties".
					string propertyFile = "" + propertiesDir + JFile.Separator + component + ".properties";
					Properties p = new Properties();
					// A missing or unreadable file throws, and the catch below turns that into a
					// fall-through to the next source.
					JFileInputStream fis = new JFileInputStream(propertyFile);
					try
					{
						p.Load(fis);
					}
					finally
					{
						fis.Close();
					}
					property = p.GetProperty(key);
					if (property != null)
					{
						return property;
					}
				}
				catch (System.Threading.ThreadAbortException e)
				{
					// Both variables hold the same exception, so the rethrow branch is always
					// taken and a thread abort is never swallowed by the general catch.
					System.Threading.ThreadAbortException threadDeath = e;
					System.Threading.ThreadAbortException threadDeath2 = e;
					if (threadDeath2 == threadDeath)
					{
						throw;
					}
					else
					{
						throw threadDeath2;
					}
				}
				catch (System.Exception uex)
				{
					// for any other exception, fall through.
				}
			}

			// Java2 - use default Java2 lib directory
			try
			{
				// Same file name as above but looked up under java.home/lib; a missing file falls
				// through.
				string propertyFile = "" + JSystem.GetProperty("java.home") + JFile.Separator + "lib" + JFile.Separator + component + ".properties";
				Properties p = new Properties();
				JFileInputStream fis = new JFileInputStream(propertyFile);
				try
				{
					p.Load(fis);
				}
				finally
				{
					fis.Close();
				}
				property = p.GetProperty(key);
				if (property != null)
				{
					return property;
				}
			}
			catch (System.Threading.ThreadAbortException e)
			{
				System.Threading.ThreadAbortException threadDeath = e;
				System.Threading.ThreadAbortException threadDeath2 = e;
				if (threadDeath2 == threadDeath)
				{
					throw;
				}
				else
				{
					throw threadDeath2;
				}
			}
			catch (System.Exception uex)
			{
				// for any other exception, fall through.
			}

			JInputStream input = null;
			JBufferedReader reader = null;
			try
			{
				// The resource is named by the qualified name, not by the component; the services
				// lookup is tried before the system one.
				input = Resources.GetServicesResourceAsStream(qualifiedName, cls);
				if (input == null)
				{
					input = Resources.GetServicesSystemResourceAsStream(qualifiedName, cls);
				}
				if (input != null)
				{
					reader = new JBufferedReader(new JInputStreamReader(input));
					// Only the first line of the resource is the value; an empty resource yields
					// null and falls through to defaultValue.
					property = reader.ReadLine();
					if (property != null)
					{
						return property;
					}
				}
			}
			catch (System.Threading.ThreadAbortException e)
			{
				System.Threading.ThreadAbortException threadDeath = e;
				System.Threading.ThreadAbortException threadDeath2 = e;
				if (threadDeath2 == threadDeath)
				{
					throw;
				}
				else
				{
					throw threadDeath2;
				}
			}
			catch (System.Exception uex)
			{
				// for any other exception, fall through.
			}
			finally
			{
				try
				{
					// Closing the reader also closes the wrapped stream, so the raw stream is
					// closed only when no reader was made.
					if (reader != null)
					{
						reader.Close();
					}
					else if (input != null)
					{
						input.Close();
					}
				}
				catch (System.IO.IOException ioex)
				{
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Set a custom property, useful for applets.
		/// Component is the Java2 properties file name and key is the fail key.
		/// </summary>
		/// <param name="component"> Extension component name.</param>
		/// <param name="key">       Property to use for the lookup.</param>
		/// <param name="value">     value to set, or null to remove it</param>
		public static void SetProperty(string component, string key, string value)
		{
			SetProperty(component + "." + key, value);
		}

		/// <summary>
		/// Set a custom property, useful for applets.
		/// Property requested is the combination of component and key joined by a
		/// dot.
		/// </summary>
		/// <param name="property"> property to retrieve</param>
		/// <param name="value">    value to set</param>
		public static void SetProperty(string property, string value)
		{
			// A null value removes the override so later lookups fall back to the other sources.
			if (value == null)
			{
				Properties.Remove(property);
			}
			else
			{
				Properties.Put(property, value);
			}
		}

		// class initializer
		static Extension()
		{
			Properties = new JHashtable();
		}

	}
}
