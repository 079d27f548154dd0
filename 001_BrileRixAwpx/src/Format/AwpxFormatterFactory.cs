using System;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Format {
	/// <summary>
	/// Makes formatters by name: a formatter the module configures under that name comes first,
	/// then the built-in ones below. An unknown name gives null.
	/// </summary>
	public class AwpxFormatterFactory {

		private static readonly IJMap BuiltInFormatters = new JHashMap();

		static AwpxFormatterFactory() {
			AddBuiltIn("byte", typeof(AwpxByteFormatter));
			AddBuiltIn("short", typeof(AwpxShortFormatter));
			AddBuiltIn("int", typeof(AwpxLongFormatter));
			AddBuiltIn("long", typeof(AwpxLongFormatter));
			AddBuiltIn("positiveLong", typeof(AwpxPositiveLongFormatter));
			AddBuiltIn("nonNegativeLong", typeof(AwpxNonNegativeLongFormatter));
			AddBuiltIn("nonPositiveLong", typeof(AwpxNonPositiveLongFormatter));
			AddBuiltIn("double", typeof(AwpxDoubleFormatter));
			AddBuiltIn("positiveDouble", typeof(AwpxPositiveDoubleFormatter));
			AddBuiltIn("nonPositiveDouble", typeof(AwpxNonPositiveDoubleFormatter));
			AddBuiltIn("string", typeof(AwpxSimpleStringFormatter));
			AddBuiltIn("size", typeof(AwpxSizeFormatter));
			AddBuiltIn("dateTime", typeof(AwpxDateTimeFormatter));
		}

		private static void AddBuiltIn(String name, Type formatterClass) {
			BuiltInFormatters.Put(name, new FormatterConfig(name, formatterClass));
		}

		public static AwpxFormatter Create(AwpxModule module, String name) {
			return Create(module, name, null);
		}

		/// <summary>
		/// The properties are set on the new formatter after the configured defaults.
		/// </summary>
		public static AwpxFormatter Create(AwpxModule module, String name, IJMap properties) {
			if (name == null) {
				return null;
			}
			FormatterConfig config = null;
			if (module != null && module.GetModuleConfig() != null) {
				config = module.GetModuleConfig().GetFormatterConfig(name);
			}
			if (config == null) {
				config = (FormatterConfig) BuiltInFormatters.Get(name);
			}
			return (config == null) ? null : config.Instance(properties);
		}
	}
}
