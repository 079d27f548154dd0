using System;
using System.Text;
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Utils;
using BrileRix.Xmlaccess;
using APClassLoader = global::BrileRix.Framework.Lang.JClassLoader;
using APSupport = global::BrileRix.Framework.Support;
using APIJIterator = global::BrileRix.Framework.Util.IJIterator;
using APIJList = global::BrileRix.Framework.Util.IJList;
using APIJMap = global::BrileRix.Framework.Util.IJMap;
using APIJMap_Entry = global::BrileRix.Framework.Util.IJMap_Entry;
using APIJCollection = global::BrileRix.Framework.Util.IJCollection;
using APJHashMap = global::BrileRix.Framework.Util.JHashMap;
using APJLinkedList = global::BrileRix.Framework.Util.JLinkedList;
using APStringSupport = global::BrileRix.Framework.Lang.StringSupport;
using AP = global::BrileRix.System_Mappings;
using JavaString = global::BrileRix.System_Mappings.String;
using JavaStringBuilder = global::BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Awpx.Framework.Config {
	/// <summary>
	/// Format configuration. This class specifies all configuration
	/// parameters for a given formatter.
	/// </summary>
	public class FormatterConfig : ConfigBaseWithClass {

		/// <summary>
		/// Constant for a formatter element name.
		/// </summary>
		public const string XML_TAG_FORMATTER = "formatter";


		// Instance Variables.

		/// <summary>
		/// Properties for this configuration.
		/// </summary>
		private APIJList PropConfigs;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">Id for this configuration</param>
		/// <param name="formatterClass">Class that implements the
		/// '<code>AwpxFormatter</code>'-interface.</param>
		public FormatterConfig(string id, Type formatterClass) : this(id, formatterClass, null) {

		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">Id for this configuration</param>
		/// <param name="formatterClass">Class that implements the
		/// '<code>AwpxFormatter</code>'-interface.</param>
		/// <param name="propConfigs">Properties to pass along to instance of <code>AwpxFormatter</code>.</param>
		public FormatterConfig(string id, Type formatterClass, PropertyConfig[] propConfigs) {
			// No XML element is involved; the base default constructor ran, so the id, tag check
			// and log configs come only from these arguments.
			_AP_Init();

			SetId(id);

			
			// 
			// Set implementing class.
			// 
			SetImplClass(formatterClass);

			// 
			// Perform check that the formatter class implements the formatter interface.
			// 
			if (!(typeof(AwpxFormatter).IsAssignableFrom(formatterClass))) {
				// Runs after SetImplClass, so the class is already stored when this throws; a null
				// formatterClass makes IsAssignableFrom return false and formatterClass.FullName
				// throw.
				throw new ArgumentException("Formatter class '" + APSupport.ToString(formatterClass.FullName) + "' does not implement '" + APSupport.ToString(typeof(AwpxFormatter).FullName) + "'");

			}

				
			// 
			// Add property configurations.
			// 
			if (propConfigs != null && propConfigs.Length > 0) {
				
				for (int i = 0; i < propConfigs.Length; i++) {
					// Properties keep array order, which sets the order in which defaults are
					// applied in Instance.
					PropConfigs.Add(propConfigs[i]);

				}
					
			}

		}

	
		/// <summary>
		/// Get the properties for this formatter.
		/// </summary>
		/// <returns>Property configurations for this instance.</returns>
		public virtual PropertyConfig[] GetPropertyConfigs() {
			return (PropertyConfig[]) PropConfigs.ToArray(new PropertyConfig[] { });

		}
		
		
		/// <summary>
		/// Return an instance of a formatter based on formatter configuration
		/// attributes.
		/// </summary>
		/// <returns>Formatter instance based on
		/// configuration.</returns>
		public virtual AwpxFormatter Instance() {
			return Instance(null);

		}

		/// <summary>
		/// Return an instance of a formatter based on configuration
		/// attributes and additional properties <code>additionalProperties</code>.
		/// </summary>
		/// <param name="additionalProperties">Mapping from property path
		/// to value in addition to configuration properties.</param>
		/// <returns>Formatter instance based on
		/// configuration and additional properties.</returns>
		public virtual AwpxFormatter Instance(APIJMap additionalProperties) {

			try {

				// Needs a constructor the class loader can call without arguments; any failure is
				// translated below.
				AwpxFormatter profile = (AwpxFormatter) APClassLoader.NewInstance(GetImplClass());

				// 
				// Set default properties.
				// 
				for (APIJIterator pi = PropConfigs.Iterator(); pi.HasNext(); ) {
					PropertyConfig pc = (PropertyConfig) pi.Next();
					
					// Skip defaults that the additional properties override.
					if (additionalProperties == null || !additionalProperties.ContainsKey(pc.GetPath())) {
						AwpxReflectionUtil.Set(profile, pc.GetPath(), pc.GetValue());

					}

				}
				
				// 
				// Set additional properties.
				// 
				if (additionalProperties != null) {
					
					// Applied after the defaults; the order among these entries follows the map's
					// iteration.
					for (APIJIterator iter = additionalProperties.EntrySet().Iterator(); iter.HasNext(); ) {
						APIJMap_Entry entry = (APIJMap_Entry) iter.Next();

						string path = (string) entry.GetKey();
						object val = entry.GetValue();
						
						AwpxReflectionUtil.Set(profile, path, val);
							
					}
					
				}
				
				return profile;
				
			} catch (Exception e) {
				throw AwpxFrameworkUtils.TranslateException(e);

			}

		}
		
		/// <summary>
		/// Return String representation of this configuration using
		/// indentation string <code>indent</code>.
		/// </summary>
		/// <param name="indent">Identation string to prefix lines with.</param>
		/// <returns>String representation of this configuration.</returns>
		public override string ToString(string indent) {
			string cIndent = APSupport.ToString(indent) + APSupport.ToString(INDENT);

			StringBuilder sb = new StringBuilder(128);
			
			sb.Append(indent);
			sb.Append('<').Append(XML_TAG_FORMATTER).Append(' ');
			sb.Append(AppendAttr(XML_ATTR_ID, GetId())).Append(' ');

			// 
			// Only append implementation class if we have one.
			// 
			if (GetImplClass() != null) {
				// The trailing space is still appended when the class is null, before the '>'.
				sb.Append(AppendAttr(XML_ATTR_CLASS, GetImplClass().FullName)).Append(' ');

			}

			sb.Append('>').Append(NEWLINE);

			for (APIJIterator iter = PropConfigs.Iterator(); iter.HasNext(); ) {
				PropertyConfig propConfig = (PropertyConfig) iter.Next();
					
				// Properties are nested one INDENT deeper than the formatter element.
				sb.Append(propConfig.ToString(cIndent)).Append(NEWLINE);
				
			}

			sb.Append(indent).Append("</").Append(XML_TAG_FORMATTER).Append('>');
			
			return sb.ToString();

		}


		// 
		// Instance variable initializer.
		// 
		private void _AP_Init() {
			PropConfigs = new APJLinkedList();

		}
		
	}

}
