/*
 * Wraps one named request parameter of a RequestContext and adds formatting, change detection,
 * per-parameter errors and property binding on top of its raw string values. Raw values come from
 * the context on every call. The view state supplies the values the page last rendered, which
 * IsChanged compares against and which GetParsedValue uses when a single value is missing. A
 * formatter is rebuilt from a page session attribute and cached, and GetParsedValue, Validate and
 * SetBoundValue all parse through it when one exists. Bound parameters, whose names begin with
 * "~~root", decode a binding and a target handler from the name, and that binding also keys their
 * errors.
 */
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
namespace BrileRix.Awpx.Framework.Controller
{
	using IJIterator = BrileRix.Framework.Util.IJIterator;
	using IJMap = BrileRix.Framework.Util.IJMap;
	using IJMap_Entry = BrileRix.Framework.Util.IJMap_Entry;
	using JBoolean = BrileRix.Framework.Lang.JBoolean;
	using JByte = BrileRix.Framework.Lang.JByte;
	using JDouble = BrileRix.Framework.Lang.JDouble;
	using JFloat = BrileRix.Framework.Lang.JFloat;
	using JHashMap = BrileRix.Framework.Util.JHashMap;
	using JInteger = BrileRix.Framework.Lang.JInteger;
	using JLong = BrileRix.Framework.Lang.JLong;
	using JNumber = BrileRix.Framework.Lang.JNumber;
	using JShort = BrileRix.Framework.Lang.JShort;
	using PlatformObjectUtil = BrileRix.Util.PlatformObjectUtil;
	using StringUtil = BrileRix.Util.StringUtil;
	using Support = BrileRix.Framework.Support;
	
	public class RequestParameter:AwpxRequestParameter
	{
		public const string ERROR_PARSING_PARAMETER = "Parse error";
		
		/// <summary>
		/// Holds the value SetBoundValue writes when a scalar bound property has no request value,
		/// keyed by the property's type. The static constructor fills it once.
		/// </summary>
		private static IJMap DEFAULT_VALUES;
		
		private string Name;
		private RequestContext Context;
		/// <summary>
		/// Cached after the first lookup in GetFormatter that finds something. A null result is not
		/// cached, so the lookup repeats on later calls. Once a formatter is set, the target passed
		/// to later calls is not consulted.
		/// </summary>
		private AwpxFormatter Formatter;
		
		public RequestParameter(RequestContext context, string name)
		{
			Name = name;
			Context = context;
		}
		
		virtual public string GetName()
		{
			return Name;
		}
		
		virtual public string GetValue()
		{
			return Context.GetRawParameter(Name);
		}
		
		virtual public string[] GetValues()
		{
			return Context.GetRawParameterValues(Name);
		}
		
		virtual public bool IsArray()
		{
			string[] values = GetValues();
			// A single value does not count as an array: {"a"} gives false, {"a","b"} gives true,
			// and null gives false.
			return values != null && values.Length > 1;
		}
		
		virtual public bool IsMissing()
		{
			return GetValue() == null;
		}
		
		private ViewState GetViewState()
		{
			return Context.GetViewState();
		}
		
		virtual public bool IsChanged()
		{
			string[] reqValues = GetValues();
			string[] vsValues = GetViewState().GetParameterValues(GetName());
			if (reqValues == null)
			{
				// this is a boolean, the presence of a parameter indicates 'true', absence 'false'
				// see view state rending, false values are suppressed...
				if (vsValues == null)
					return false;
				else
					return true;
			}
			// Different lengths, or no rendered value at all, mean the parameter changed. For
			// example, request {"a","b"} against view state {"a"} returns true before any string
			// comparison.
			if (vsValues == null || reqValues.Length != vsValues.Length)
				return true;
			else if (reqValues.Length == 1)
				return !StringUtil.CompareStrings(reqValues[0], vsValues[0]);
			else
				return !StringUtil.CompareArrays(reqValues, vsValues);
		}
		
		virtual public string GetErrorId()
		{
			// Bound parameters are identified by their decoded binding and unbound ones by their
			// raw name. GetErrorSource pairs with this, so errors stored under a (source, id) pair
			// can be found again through GetErrors.
			return IsBound()?GetBinding():GetName();
		}
		
		virtual public System.Object GetErrorSource()
		{
			return IsBound()?AwpxHtmlUtils.DecodeHandlerPathFromBinding(GetName()):"root";
		}
		
		virtual public void  AddError(AwpxError error)
		{
			
			// Rejects an error aimed at any other (source, id) pair, so every error added here can
			// be retrieved through GetErrors on the same parameter.
			if (!GetErrorSource().Equals((System.Object) error.GetSource()) || !GetErrorId().Equals((System.Object) error.GetId()))
			{
				throw new System.ArgumentException("Cannot add error (" + Support.ToString(error.GetSource()) + ',' + Support.ToString((System.Object) error.GetId()) + ") to errors in (" + Support.ToString(GetErrorSource()) + ',' + Support.ToString((System.Object) GetErrorId()) + ")");
			}
			
			Context.AddError(error);
		}
		
		virtual public AwpxErrors GetErrors()
		{
			AwpxErrors errors = Context.GetErrors();
			// Filters the context-wide error list down to this parameter's source and id, and
			// wraps the result in a new AwpxErrors for the same context.
			return new AwpxErrors(Context, errors.GetErrors(GetErrorSource(), GetErrorId()));
		}
		
		virtual public bool HasErrors()
		{
			return !GetErrors().IsEmpty();
		}
		
		virtual public AwpxFormatter GetFormatter(AwpxPageHandler target)
		{
			if (Formatter == null)
			{
				// The attribute holds the formatter name first, then key/value pairs. For example,
				// {"date","pattern","dd/MM"} gives the name "date" and a map of pattern -> dd/MM,
				// and the loop steps by two from index 1.
				string[] attrs = (string[]) target.GetPageSessionAttribute(Support.ToString((System.Object) GetName()) + "_formatter");
				if (attrs != null)
				{
					IJMap map = new JHashMap();
					string name = attrs[0];
					for (int i = 1; i < attrs.Length; i += 2)
					{
						map.Put(attrs[i], attrs[i + 1]);
					}
					Formatter = AwpxFormatterFactory.Create(target.GetModule(), name, map);
				}
			}
			return Formatter;
		}
		
		virtual public bool HasFormatter(AwpxPageHandler target)
		{
			return GetFormatter(target) != null;
		}
		
		virtual public bool Validate(AwpxPageHandler target)
		{
			if (!HasFormatter(target))
			{
				// With no formatter there is nothing to parse, so the value is accepted as it is.
				return true;
			}
			try
			{
				GetParsedValue(target);
				return true;
			}
			catch (AwpxValidationException ve)
			{
				IJMap errors = ve.GetValidationErrors();
				for (IJIterator it = errors.EntrySet().Iterator(); it.HasNext(); )
				{
					IJMap_Entry entry = (IJMap_Entry) it.Next();
					string key = (string) entry.GetKey(); // should really be an error constant not a message!
					string mesg = (string) entry.GetValue(); // should really be an error constant not a message!
					// Each validation entry becomes one error on this parameter, with the entry
					// key as the error key and its message as the only argument. Exceptions of
					// other types propagate to the caller.
					AddError(new AwpxError(GetErrorSource(), GetErrorId(), key, new System.Object[]{mesg}));
				}
			}
			return false;
		}
		
		virtual public System.Object GetParsedValue(AwpxPageHandler target)
		{
			if (!HasFormatter(target))
			{
				return null;
			}
			if (!IsArray())
			{
				// A missing parameter (a disabled field is not sent) is parsed from the value the
				// page showed, kept in the view state.
				return GetFormatter(target).Parse(Context, IsMissing() ? GetViewState().GetParameter(GetName()) : GetValue());
			}
			else
			{
				// A multi-valued parameter parses each value in order into an object array of the
				// same length. The view-state fallback does not apply here.
				string[] vals = GetValues();
				System.Object[] objs = new System.Object[vals.Length];
				for (int i = 0; i < vals.Length; ++i)
				{
					objs[i] = GetFormatter(target).Parse(Context, vals[i]);
				}
				return objs;
			}
		}
		
		private void  CheckBound(string msg)
		{
			if (!IsBound())
			{
				throw new System.InvalidOperationException(msg);
			}
		}
		
		virtual public bool IsBound()
		{
			// Only names with this prefix carry an encoded binding. GetBinding, GetTarget and
			// SetBoundValue throw InvalidOperationException for any other name.
			return GetName().StartsWith("~~" + "root");
		}
		
		virtual public string GetBinding()
		{
			CheckBound("Cannot decode binding on unbound parameter");
			return AwpxHtmlUtils.DecodeBinding(GetName());
		}
		
		virtual public AwpxPageHandler GetTarget()
		{
			CheckBound("Cannot decode target page handler on unbound parameter");
			// The binding is resolved against the root page handler of the current request.
			AwpxPageHandler root = (AwpxPageHandler) Context.GetRequestedRootPageHandler();
			return AwpxHtmlUtils.DecodeHandlerFromBinding(root, GetName());
		}
		
		virtual public System.Object SetBoundValue()
		{
			AwpxPageHandler target = GetTarget();
			CheckBound("Cannot set bound value on unbound parameter");
			string binding = AwpxHtmlUtils.DecodeBinding(GetName());
			
			// With a formatter, the parsed object is written as it is. Without one, the raw
			// strings are written, shaped by the property's declared type.
			if (HasFormatter(target))
			{
				// calls 'get formatter' again, but that method deals with caching
				System.Object o = GetParsedValue(target);
				AwpxReflectionUtil.Set(target, binding, o);
				return o;
			}
			else
			{
				System.Type c = AwpxReflectionUtil.GetWritePropertyType(target, GetBinding());
				if (c.IsArray)
				{
					// An array property receives all raw values. When the parameter is absent, an
					// empty array of the property's element type is written instead of null.
					System.Object values = GetValues();
					if (values == null)
					{
						//Zero length array
						values = System.Array.CreateInstance(c.GetElementType(), 0);
					}
					AwpxReflectionUtil.Set(target, binding, values);
					return values;
				}
				else
				{
					System.Object o = GetValue();
					if (o == null)
					{
						// An absent scalar value falls back to the zero, false or empty-string
						// default registered for the property type; for example, an int property
						// gets a boxed 0.
						o = DEFAULT_VALUES.Get(c);
					}
					AwpxReflectionUtil.Set(target, binding, o);
					return o;
				}
			}
		}
		static RequestParameter()
		{
			DEFAULT_VALUES = new JHashMap();
			// Primitive types get boxed values unwrapped from the shared zero constants, while the
			// wrapper types further down map to those constants themselves.
			DEFAULT_VALUES.Put(typeof (byte), PlatformObjectUtil.Box(((JNumber) AwpxReflectionUtil.BYTE_ZERO).ByteValue()));
			DEFAULT_VALUES.Put(typeof (short), PlatformObjectUtil.Box(((JNumber) AwpxReflectionUtil.SHORT_ZERO).ShortValue()));
			DEFAULT_VALUES.Put(typeof (int), PlatformObjectUtil.Box(((JNumber) AwpxReflectionUtil.INTEGER_ZERO).IntValue()));
			DEFAULT_VALUES.Put(typeof (long), PlatformObjectUtil.Box(((JNumber) AwpxReflectionUtil.LONG_ZERO).LongValue()));
			DEFAULT_VALUES.Put(typeof (float), PlatformObjectUtil.Box(((JNumber) AwpxReflectionUtil.FLOAT_ZERO).FloatValue()));
			DEFAULT_VALUES.Put(typeof (double), PlatformObjectUtil.Box(((JNumber) AwpxReflectionUtil.DOUBLE_ZERO).DoubleValue()));
			DEFAULT_VALUES.Put(typeof (bool), PlatformObjectUtil.Box(JBoolean.FALSE.BooleanValue()));
			DEFAULT_VALUES.Put(typeof (JByte), AwpxReflectionUtil.BYTE_ZERO);
			DEFAULT_VALUES.Put(typeof (JShort), AwpxReflectionUtil.SHORT_ZERO);
			DEFAULT_VALUES.Put(typeof (JInteger), AwpxReflectionUtil.INTEGER_ZERO);
			DEFAULT_VALUES.Put(typeof (JLong), AwpxReflectionUtil.LONG_ZERO);
			DEFAULT_VALUES.Put(typeof (JFloat), AwpxReflectionUtil.FLOAT_ZERO);
			DEFAULT_VALUES.Put(typeof (JDouble), AwpxReflectionUtil.DOUBLE_ZERO);
			DEFAULT_VALUES.Put(typeof (JBoolean), JBoolean.FALSE);
			DEFAULT_VALUES.Put(typeof (string), "");
		}
	}
}
// NAMESPACE
