/*
 * Abstract base for formatters that turn values into text and back for a request: subclasses
 * supply Format and Parse, the base returns no client-side validator, and nested formatters come
 * from the factory using the module named by the current request.
 */
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using System;
using BrileRix.Framework.Lang;

namespace BrileRix.Awpx.Format {
	public abstract class AwpxBaseFormatter : AwpxFormatter {
		public abstract String Format(AwpxRequestContext context, Object value);
		
		public abstract Object Parse(AwpxRequestContext context, String formattedValue);
		
		public virtual String GetJavaScriptValidator(AwpxRequestContext context, Boolean interactive, String elementName) {
			return null;
		}

		protected internal virtual AwpxFormatter CreateFormatter(AwpxRequestContext context, String formatter) {
			return AwpxFormatterFactory.Create(GetModule(context), formatter);
		}

		protected internal virtual AwpxModule GetModule(AwpxRequestContext context) {
			return (AwpxModule) context.GetApplication().GetModule(context.GetModuleId());
		}
	} // class AwpxBaseFormatter
} // namespace BrileRix.Awpx.Format
