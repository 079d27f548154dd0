using System;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Page;
using BrileRix.Util;
using BrileRix.Xmlaccess;
using BrileRix.Wsm.Schema;
using APClassLoader = global::BrileRix.Framework.Lang.JClassLoader;
using APJInputStream = global::BrileRix.Framework.IO.JInputStream;
using APSupport = global::BrileRix.Framework.Support;
using APIJMap = global::BrileRix.Framework.Util.IJMap;
using APIJMapEntry = global::BrileRix.Framework.Util.IJMap_Entry;
using APIJIterator = global::BrileRix.Framework.Util.IJIterator;
using APIJList = global::BrileRix.Framework.Util.IJList;
using APIJCollection = global::BrileRix.Framework.Util.IJCollection;
using APJHashMap = global::BrileRix.Framework.Util.JHashMap;
using APJLinkedList = global::BrileRix.Framework.Util.JLinkedList;
using APStringSupport = global::BrileRix.Framework.Lang.StringSupport;
using AP = global::BrileRix.System_Mappings;
using JavaString = global::BrileRix.System_Mappings.String;
using JavaStringBuilder = global::BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Awpx.Framework.Config {

	/// <summary>
	/// Loader for configurations.
	/// </summary>
	public class ConfigLoader {

		/// <summary>
		/// URI of the XML schema for an AWPX XML configuration file, resolved
		/// through the driver context.
		/// </summary>
		public const string SCHEMA_URI = "/awpx/xsd/awpx.xsd";

		// Not instantiable.
		private ConfigLoader() {
		}
		
		/// <summary>
		/// Return an XML configuration resource from the specified URI.
		/// </summary>
		/// <param name="context">Driver context to use when performing resource
		/// translation.</param>
		/// <param name="uri">URI to XML configuration instance file.</param>
		/// <returns>A stream to the configuration resource.</returns>
		private static APJInputStream GetResourceAsStream(AwpxRequestDriverContext context, string uri) {

			try {

				// On .NET the driver context resolves the URI; otherwise it is looked up as an
				// embedded resource next to ConfigLoader.
				if (BrileRix.Util.ObjectUtil.IsDotNet()) {
					return context.GetResourceAsStream(uri);

				} else {

					// 
					// Load the resource using the current assembly. So strip leading '/' if
					// any.
					// 
					if (uri.StartsWith("/")) {
						// Resource names carry no leading slash, e.g. "/awpx/x.xml" becomes
						// "awpx/x.xml".
						uri = uri.Substring(1);

					}

					return Resources.GetResourceAsStream(uri, typeof(ConfigLoader));

				}

			} catch (Exception e) {
				throw AwpxFrameworkUtils.TranslateException(e);

			}

		}
		
		/// <summary>
		/// XML based configuration loader.
		/// </summary>
		/// <param name="context">Driver context to use when loading configuration.</param>
		/// <param name="uri">URI to XML configuration file.</param>
		/// <param name="validate">Should the loaded file be validated
		/// against the schema, <code>true</code> or not, <code>false</code>.</param>
		public static DocumentInstance Load(AwpxRequestDriverContext context, string uri, bool validate) {

			try {
				// 
				// Get the input stream to read.
				// 
				APJInputStream stream = GetResourceAsStream(context, uri);
					
				// A missing resource becomes an error here instead of a null stream failing later
				// inside the parser.
				if (stream == null) {
					throw new SystemException("No configuration file found at URI '" + APSupport.ToString(uri) + "' ");
						
				}

				// 
				// Should we verify the file against the schema? 
				// 
				if (validate) {
					
					// 
					// Validate stream.
					// 
					SchemaMapper.CheckStreamAgainstSchema((string) null, context.GetRealPath(SCHEMA_URI), uri, GetResourceAsStream(context, uri));
					
				}
					
				// 
				// Create document instance from the stream.
				// 
				return DocumentInstanceFactory.Create(stream, false);

			} catch (Exception e) {
				// All failures, including the missing-file case above, leave through this
				// translation.
				throw AwpxFrameworkUtils.TranslateException(e);
				
			}

		}
		
	}

}
