using System;
using System.Text;
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Awpx.Framework.Common;
using APSupport = global::BrileRix.Framework.Support;
using APIJIterator = global::BrileRix.Framework.Util.IJIterator;
using APIJList = global::BrileRix.Framework.Util.IJList;
using APIJMap = global::BrileRix.Framework.Util.IJMap;
using APIJCollection = global::BrileRix.Framework.Util.IJCollection;
using APJHashMap = global::BrileRix.Framework.Util.JHashMap;
using APJLinkedList = global::BrileRix.Framework.Util.JLinkedList;
using APStringSupport = global::BrileRix.Framework.Lang.StringSupport;
using AP = global::BrileRix.System_Mappings;
using JavaString = global::BrileRix.System_Mappings.String;
using JavaStringBuilder = global::BrileRix.System_Mappings.StringBuilder;
using XMLUtils = global::BrileRix.Xmlaccess.Utils.XMLUtils;

namespace BrileRix.Awpx.Framework.Config {
	/// <summary>
	/// Base for configurations in a module or a page descriptor.
	/// </summary>
	public abstract class ConfigBase {

		/// <summary>
		/// Constant for a id attribute.
		/// </summary>
		public const string XML_ATTR_ID = "id";

		/// <summary>
		/// Indent used in the ToString(string) methods.
		/// </summary>
		protected internal const string INDENT = "  ";

		/// <summary>
		/// Newline string.
		/// </summary>
		protected internal static readonly string NEWLINE;


		// Instance Variables.

		/// <summary>
		/// Identifier for this configuration object.
		/// </summary>
		private string Id;

		/// <summary>
		/// The logging configurations we might have.
		/// </summary>
		private BrileRix.Framework.Util.IJList LogConfigs;

		/// <summary>
		/// Return String representation of this configuration using
		/// indentation string <code>indent</code>.
		/// </summary>
		/// <param name="indent">Identation string to prefix lines with.</param>
		/// <returns>String representation of this configuration.</returns>
		public abstract string ToString(string indent);
	


		/// <summary>
		/// Static constructor.
		/// </summary>
		static ConfigBase() {
			// Computed once per type, so every ToString(string) output in the process shares the
			// same line separator.
			NEWLINE = AwpxConstants_Constants.LINE_SEPARATOR;
		}


		/// <summary>
		/// Default constructor.
		/// </summary>
		protected internal ConfigBase() : base() {
			// Only collections are set up here; Id stays null and no tag check runs, so instances
			// built this way skip the element validation.
			_AP_Init();

		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="legalTagName">The tag name for this configuration
		/// instance.</param>
		/// <param name="di">Source of this configuration.</param>
		/// <param name="el">XML element from which to construct this
		/// configuration.</param>
		protected internal ConfigBase(string legalTagName, DocumentInstance di, XmlElement el) : this(new string[] { legalTagName }, di, el) {
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="legalTagNames">The tag name for this configuration
		/// instance.</param>
		/// <param name="di">Source of this configuration.</param>
		/// <param name="el">XML element from which to construct this
		/// configuration.</param>
		protected internal ConfigBase(string[] legalTagNames, DocumentInstance di, XmlElement el) {
			_AP_Init();
			// XmlElement.GetAttribute returns an empty string, not null, when the attribute is
			// absent, so Id is "" rather than null for elements without an id.
			Id = el.GetAttribute(XML_ATTR_ID);

			// 
			// Perform sanity check.
			// 
			if (legalTagNames != null && legalTagNames.Length > 0) {
				// A null or empty legalTagNames skips the check entirely and any element name is
				// accepted.
				bool found = false;

				for (int i = 0; i < legalTagNames.Length; i++) {
					// The comparison uses LocalName and is case sensitive, so a namespace prefix
					// is ignored but "Log" would not match "log".
					if (el.LocalName.Equals(legalTagNames[i])) {
						found = true;

					}

				}

				// Runs before any log child is read, so a mismatched element never yields a
				// partial configuration.
				if (! (found)) {
					throw new ArgumentException("Cannot create configuration '" + APSupport.ToString(GetType().FullName) + "' with '" + APSupport.ToString(el.LocalName) + "'");

				}

			}

			// 
			// Create all log configs.
			// 
			XmlElement[] lEls = GetChildren(el, LogConfig.XML_TAG_LOG);

			// Only direct children named "log" are taken, in document order; nested ones further
			// down are not collected.
			for (int i = 0; i < lEls.Length; i++) {
				(LogConfigs as APIJCollection).Add(new LogConfig(di, lEls[i]));

			}

		}


		/// <summary>
		/// Set the id for the configuration.
		/// </summary>
		/// <param name="id">The identifier for this configuration.</param>
		public virtual void SetId(string id) {
			this.Id = id;

		}


		/// <summary>
		/// Get the identifier for the configuration.
		/// </summary>
		/// <returns>The id of this configuration.</returns>
		public virtual string GetId() {
			return Id;

		}


		/// <summary>
		/// Get all log configurations.
		/// </summary>
		/// <returns>Array of log configurations.</returns>
		public virtual LogConfig[] GetLogConfigs() {
			// Returns a new array each call, so callers can modify it without touching the stored
			// list.
			return (LogConfig[]) (LogConfigs as APIJCollection).ToArray(new LogConfig[] { });

		}


		/// <summary>
		/// Get a boolean attribute value from an element.
		/// </summary>
		/// <param name="el">The element to get the attribute from.</param>
		/// <param name="attrName">The attribute name.</param>
		/// <param name="defValue">The default, if no such attribute is found.</param>
		/// <returns>The boolean value of an attribute or <code>defValue</code>
		/// if no such attribute is found.</returns>
		protected internal virtual bool GetBooleanAttribute(XmlElement el, string attrName, bool defValue) {
			string val = el.GetAttribute(attrName);

			// Any non-empty value other than "true" (case ignored) reads as false, e.g. "yes" or
			// "1" give false, not defValue.
			if (! (val == null || val.Length <= 0)) {
				return APStringSupport.EqualsIgnoreCase(@"true", val);

			} else {
				return defValue;

			}

		}


		/// <summary>
		/// Get a boolean attribute value from an element with a default
		/// of <code>false</code>.
		/// </summary>
		/// <param name="el">The element to get the attribute from.</param>
		/// <param name="attrName">The attribute name.</param>
		/// <returns>The boolean value of an attribute or <code>false</code>
		/// if no such attribute is found.</returns>
		protected internal virtual bool GetBooleanAttribute(XmlElement el, string attrName) {
			// A missing or empty attribute yields false.
			return GetBooleanAttribute(el, attrName, false);

		}
		

		/// <summary>
		/// Get a child element from an element matching <code>tagName</code>. If
		/// several match, the last one is returned. If no such child element is
		/// found <code>null</code> is returned.
		/// </summary>
		/// <param name="el">Element to get the child from.</param>
		/// <param name="tagName">Tag name for the child.</param>
		/// <returns>A child matching <code>tagName</code>.</returns>
		protected internal virtual XmlElement GetSingleChild(XmlElement el, string tagName) {
			XmlElement[] children = GetChildren(el, tagName);

			if (children.Length > 0) {
				// Takes the last match so a later duplicate overrides earlier ones; e.g. with
				// three matches, index 2 is returned.
				return children[children.Length - 1];

			} else {
				return null;

			}

		}


		/// <summary>
		/// Get all matching child elements from an element matching
		/// <code>tagName</code>. If no such  child elements are found a
		/// zero length array is returned.
		/// </summary>
		/// <param name="el">Element to get the children from.</param>
		/// <param name="tagName">Tag name for the children.</param>
		/// <returns>Array of matching children.</returns>
		protected internal virtual XmlElement[] GetChildren(XmlElement el, string tagName) {
			BrileRix.Framework.Util.IJList children = new BrileRix.Framework.Util.JLinkedList();
			XmlNodeList nl = el.ChildNodes;

			for (int i = 0; i < nl.Count; i++) {
				XmlNode node = nl.Item(i);

				// Only element nodes count; text, comments and whitespace between tags are
				// skipped, and the name match uses LocalName.
				if (BrileRix.DOM.NodeSupport.GetNodeType(node) == BrileRix.System_Mappings.Node.ELEMENT_NODE && tagName.Equals(node.LocalName)) {
					(children as APIJCollection).Add(node);

				}

			}

			// Empty input or no match gives a zero-length array, never null, so callers can loop
			// without a null check.
			return (XmlElement[]) (children as APIJCollection).ToArray(new XmlElement[] { });

		}


		/// <summary>
		/// Return the string value of a <code>node</code>.
		/// </summary>
		/// <param name="node">The node from which to get the value.</param>
		/// <returns>A String with the nodes value.</returns>
		protected internal virtual string GetStringValue(XmlNode node) {

			if (node != null) {
				// A null node yields null instead of throwing, which lets callers pass an optional
				// GetSingleChild result straight in.
				return XMLUtils.GetNodeString(node);

			} else {
				return null;

			}

		}


		/// <summary>
		/// Return a String representation of this configuration.
		/// </summary>
		/// <returns>String representation of this configuration.</returns>
		public override string ToString() {
			// Uses the empty string as indent, so the top-level element starts at column zero.
			return ToString("");

		}


		/// <summary>
		/// Creates a new string with the specified tag surrounding the specified value.
		/// </summary>
		/// <param name="tag">Name of tag e.g. "b".</param>
		/// <param name="value"> Value to be surrounded e.g. "bold text"</param>
		internal virtual string AppendText(string tag, object value) {

			if (value != null) {
				// The value is inserted as is; characters such as '<' or '&' are not escaped.
				return "<" + APSupport.ToString(tag) + ">" + APSupport.ToString(value) + "</" + APSupport.ToString(tag) + ">";

			} else {
				return "";

			}

		}


		/// <summary>
		/// Creates a new string of the form name = "value"
		/// </summary>
		/// <param name="name">Name of attribute.</param>
		/// <param name="value">Value of attribute.</param>
		internal virtual string AppendAttr(string name, object value) {

			if (value != null) {
				// A null value drops the attribute entirely, but the separating space appended by
				// callers still remains, leaving a double space.
				return APSupport.ToString(name) + "=\"" + APSupport.ToString(value) + '"';

			} else {
				return "";

			}

		}


		/// <summary>
		/// Creates a new string of the form name = "value"
		/// </summary>
		/// <param name="name">Name of attribute.</param>
		/// <param name="value">Value of attribute.</param>
		internal virtual string AppendAttr(string name, bool value) {
			// Boxed through the framework boolean so the printed text matches what
			// GetBooleanAttribute accepts when read back.
			return AppendAttr(name, (object) (value ? BrileRix.Framework.Lang.JBoolean.TRUE : BrileRix.Framework.Lang.JBoolean.FALSE));

		}
		

		/// <summary>
		/// Instance variable initializer.
		/// </summary>
		private void _AP_Init() {
			Id = null;
			// The log list must exist before the constructor body runs, since the derived
			// constructors add to it through the base constructor.
			LogConfigs = new APJLinkedList();

		}

	}
	
	/// <summary>
	/// Configuration that implements an interface.
	/// </summary>
	public abstract class ConfigBaseWithClass : ConfigBase {

		/// <summary>
		/// Constant for a class name attribute.
		/// </summary>
		public const string XML_ATTR_CLASS = "classname";


		// Instance Variables.

		/// <summary>
		/// This configuration's implementing class.
		/// </summary>
		private Type ImplClass;


		/// <summary>
		/// Default constructor.
		/// </summary>
		protected internal ConfigBaseWithClass() : base() {
			_AP_Init();

		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="tagName">The tag name for this configuration
		/// instance.</param>
		/// <param name="di">Source of this configuration.</param>
		/// <param name="el">XML element from which to construct this
		/// configuration.</param>
		/// <param name="defaultImplClass">This configuration's default
		/// implementing class.</param>
		protected internal ConfigBaseWithClass(string tagName, DocumentInstance di, XmlElement el, Type defaultImplClass) : this(new string[] { tagName }, di, el, defaultImplClass) {
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="tagNames">The tag name for this configuration
		/// instance.</param>
		/// <param name="di">Source of this configuration.</param>
		/// <param name="el">XML element from which to construct this
		/// configuration.</param>
		/// <param name="defaultImplClass">This configuration's default
		/// implementing class.</param>
		protected internal ConfigBaseWithClass(string[] tagNames, DocumentInstance di, XmlElement el, Type defaultImplClass) : base(tagNames, di, el) {
			_AP_Init();

			// An empty or missing classname attribute falls back to defaultImplClass, which may
			// itself be null.
			string implClassName = el.GetAttribute(XML_ATTR_CLASS);

			if (implClassName == null || implClassName.Length == 0) {
				this.ImplClass = defaultImplClass;

			} else {

				try {
					// 
					// Get the configuration implementing class.
					// 
					this.ImplClass = BrileRix.Framework.Lang.ReflectionSupport.ClassForName(implClassName);

				} catch (Exception e) {
					// A class that cannot be loaded aborts construction; there is no fallback to
					// the default class in that case.
					throw AwpxFrameworkUtils.TranslateException(e);
					
				}

			}

		}


		/// <summary>
		/// Set the implementing class of this configuration.
		/// </summary>
		/// <param name="implClass">This configuration's implementing
		/// class.</param>
		public virtual void SetImplClass(Type implClass) {
			this.ImplClass = implClass;

		}


		/// <summary>
		/// Get the implementing class of this configuration.
		/// </summary>
		/// <returns>This configuration's implementing class.</returns>
		public virtual Type GetImplClass() {
			return ImplClass;

		}


		/// <summary>
		/// Instance variable initializer.
		/// </summary>
		private void _AP_Init() {
			// Runs after the base constructor but before the class attribute is read, so it only
			// resets state this class owns.
			ImplClass = null;

		}

	}

}
