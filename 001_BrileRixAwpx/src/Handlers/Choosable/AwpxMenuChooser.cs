using System;
using System.Text;

using BrileRix.Framework;
using BrileRix.Framework.Lang;

namespace BrileRix.Awpx.Handlers.Choosable
{
	using BrileRix.Framework.Util;

	
	/// <summary>
	///  A chooser element.
	///  Presents grouped promptable data.
	/// </summary>
	[Serializable]
	public partial class AwpxMenuChooser : AwpxChoosableExpression
	{
		/// <summary>
		///  A wrapper class representing choosable expressions rendered into JavaScript.
		///  Mapped to a corresponding class in the JavaScript.
		/// </summary>
		[Serializable]
		public class MenuChooser : AwpxChoosableExpression
		{
			private System.String _label;
			private System.String _value;
			
			/// <summary> Constructor.
			/// </summary>
			/// <param name="label"> The label for the option.
			/// </param>
			/// <param name="value"> The value for the option.
			/// </param>
			public MenuChooser(System.String label, System.String value) : base("Chooser", "MenuChooser")
			{ _AP_Init();
				SetPredefined(true);
				_label = label;
				_value = value;
			}

			/// <summary>
			///  Sets the label for the choice.
			/// </summary>
			/// <param name="label"> The label of the option.
			/// </param>
			public virtual void  SetLabel(System.String label)
			{
				_label = label;
			}
			
			/// <summary>
			///  Returns the label of the choice.
			/// </summary>
			/// <returns> The label.
			/// </returns>
			public virtual System.String GetLabel()
			{
				return _label;
			}
			
			/// <summary>
			///  Sets the value of the choice.
			/// </summary>
			/// <param name="value"> The value.
			/// </param>
			public virtual void  SetValue(System.String value)
			{
				_value = value;
			}
			
			/// <summary>
			///  Returns the value of the choice.
			/// </summary>
			/// <returns> The value.
			/// </returns>
			public virtual System.String GetValue()
			{
				return _value;
			}
			
			/// <summary>
			///  Returns the constructor args passed to the expression definition call.
			///  Returns null if the expression does not use a constructor.
			/// </summary>
			/// <param name="displayId"> The target HTML container for the expression.
			///                  May be null.
			/// </param>
			/// <returns> A list of args.  Null if no constructor.
			/// </returns>
			public override IJList GetConstructorArgs(System.String displayId)
			{ IJList args = new JLinkedList();
				((IJCollection) args).Add("this");
				((IJCollection) args).Add("'" + EscapeJs(BrileRix.Framework.Support.ToString(GetLabel())) + "'");
				((IJCollection) args).Add("'" + EscapeJs(BrileRix.Framework.Support.ToString(GetValue())) + "'");
				// The arguments are the literal this, then the label and value in single quotes,
				// e.g. label Size, value sz gives this,'Size','sz'.
				return args;
			}
			
			/// <summary>
			///  Sets the internal expression string.
			/// </summary>
			/// <param name="expression"> The expression.
			/// </param>
			/// <returns> The unparsed remainder, or if none, "".
			/// </returns>
			/// <throws>  AwpxInvalidValueException If the expression is of an invalid type. </throws>
			/// <seealso cref="AwpxChoosableExpression.AwpxInvalidValueException">
			/// </seealso>
			/// <seealso cref="AwpxChoosableExpression.AwpxInvalidValueException(String expression)">
			/// </seealso>
			public override System.String SetExpressionString(System.String expression)
			{
				// The value must match the start of the expression exactly. The rest is trimmed
				// and returned, e.g. value "sum" and expression "sum  x" give "x". A null value
				// makes StartsWith throw.
				if(expression.StartsWith(GetValue()))
				{ return BrileRix.System_Mappings.String.substring(expression, GetValue().Length).Trim(); }
				else
					throw InvalidValueException(expression, GetValue());
			}
			
			/// <summary>
			///  Returns the current expression string.
			/// </summary>
			/// <returns> The expression.
			/// </returns>
			public override System.String GetExpressionString()
			{
				// The expression is exactly the value, so it parses back cleanly through
				// SetExpressionString.
				return GetValue();
			}
			
			/// <summary>
			///  Returns the expression as a String.
			/// </summary>
			/// <returns> The string.
			/// </returns>
			public override System.String ToString(System.String indent)
			{
				System.String ret = BrileRix.Framework.Support.ToString(indent) + "<MenuChooser>"
                    + BrileRix.Framework.Support.ToString(GetValue()) + "</MenuChooser>";
				return ret;
			}
			private void  _AP_Init()
			{
				_label = null;
				_value = null;
			}
		}
		
		/// <summary>
		///  An item of a menu: an option or a separator.
		/// </summary>
		public interface MenuItem
		{
		}
		
		/// <summary>
		///  A separator to display in a menu.
		/// </summary>
		[Serializable]
		public class MenuSeparator : AwpxMenuChooser.MenuItem
		{
		}
		
		/// <summary>
		///  A wrapper class representing a menu option rendered into JavaScript.
		///  Mapped to a corresponding class in the JavaScript.
		/// </summary>
		[Serializable]
		public class MenuOption : AwpxMenuChooser.MenuItem
		{
			private System.String _label;
			private AwpxGroupChooser _groupChooser;
			private bool _selectable;
			private bool _rendered;
			private System.String _styleClass;
			
			/// <summary> Constructor.
			/// </summary>
			/// <param name="label"> The label for the option.
			/// </param>
			/// <param name="value"> The value for the option.
			/// </param>
			public MenuOption(System.String label, System.String value)
			{ _AP_Init();
				_label = label;
				_groupChooser = new AwpxGroupChooser();
				// The value is wrapped in a new group whose only chooser is a MenuChooser, which
				// is what GetExpressionStart expects at index 0.
				_groupChooser.AddChooser(new AwpxMenuChooser.MenuChooser(label, value));
			}
			
			/// <summary> Constructor.
			/// </summary>
			/// <param name="label"> The label for the option.
			/// </param>
			/// <param name="groupChooser"> The chooser for the option.
			/// </param>
			public MenuOption(System.String label, AwpxGroupChooser groupChooser)
			{ _AP_Init();
				_label = label;
				// GetExpressionStart casts the first chooser of this group to MenuChooser. A group
				// passed here must start with one, or the menu cannot match expressions against
				// it.
				_groupChooser = groupChooser;
			}

			/// <summary>
			///  The style class to assign to the given choice.
			/// </summary>
			/// <param name="styleClass"> The style class.
			/// </param>
			public virtual void  SetStyleClass(System.String styleClass)
			{
				_styleClass = styleClass;
			}
			
			/// <summary>
			///  The style class to assign to the given choice.
			/// </summary>
			/// <returns> The style class.
			/// </returns>
			public virtual System.String GetStyleClass()
			{
				return _styleClass;
			}
			
			/// <summary>
			///  Sets the label for the choice.
			/// </summary>
			/// <param name="label"> The label of the option.
			/// </param>
			public virtual void  SetLabel(System.String label)
			{
				_label = label;
			}
			
			/// <summary>
			///  Returns the label of the choice.
			/// </summary>
			/// <returns> The label.
			/// </returns>
			public virtual System.String GetLabel()
			{
				return _label;
			}
			
			/// <summary>
			///  Sets the group chooser for the choice.
			/// </summary>
			/// <param name="groupChooser"> The group chooser.
			/// </param>
			public virtual void  SetValue(AwpxGroupChooser groupChooser)
			{
				_groupChooser = groupChooser;
			}
			
			/// <summary>
			///  Returns the group chooser for the choice.
			/// </summary>
			/// <returns> The value.
			/// </returns>
			public virtual AwpxGroupChooser GetValue()
			{
				return _groupChooser;
			}
			
			/// <summary>
			///  Returns the expression prefix for the choice.
			/// </summary>
			/// <returns> The expression prefix.
			/// </returns>
			public virtual System.String GetExpressionStart()
			{ AwpxMenuChooser.MenuChooser chooser = (AwpxMenuChooser.MenuChooser)_groupChooser.GetChoosers().Get(0);
				// This value is the prefix the menu's SetExpressionString matches. An empty group,
				// or one whose first chooser is of another type, fails the lookup above.
				return chooser.GetExpressionString();
			}
			
			/// <summary>
			///  Sets whether this option can be selected.
			/// </summary>
			/// <param name="selectable"> Whether this option can be selected.
			/// </param>
			public virtual void  SetSelectable(bool selectable)
			{
				_selectable = selectable;
			}
			
			/// <summary>
			///  Returns whether this option can be selected. 
			/// </summary>
			/// <returns> True if the option can be selected.
			/// </returns>
			public virtual bool  IsSelectable()
			{
				return _selectable;
			}
			
			/// <summary>
			///  Sets whether this option is rendered in the menu.
			/// </summary>
			/// <param name="rendered"> Whether this option is rendered in the menu.
			/// </param>
			public virtual void  SetRendered(bool rendered)
			{
				_rendered = rendered;
			}
			
			/// <summary>
			///  Returns whether this option is rendered in the menu. 
			/// </summary>
			/// <returns> True if the option is rendered.
			/// </returns>
			public virtual bool  IsRendered()
			{
				return _rendered;
			}
			private void  _AP_Init()
			{
				_label = null;
				_groupChooser = null;
				// New options are selectable and rendered unless turned off.
				_selectable = true;
				_rendered = true;
				_styleClass = null;
			}
		}
		
		private IJList _items;
		/// <summary>
		/// This indexes _items, including separators. It must point at a MenuOption, because
		/// GetSelected, GetExpressionString and ToString all cast the item there.
		/// </summary>
		private int _selectedIndex;
		
		/// <summary>
		///  The constructor.
		/// </summary>
		/// <param name="menuName"> The name of the menu choosable.
		/// </param>
		public AwpxMenuChooser(System.String menuName) : base("Menu", menuName)
		{ _AP_Init();
		}
		
		/// <summary>
		///  Adds an option to this menu.
		/// </summary>
		/// <param name="item"> The item to add.
		/// </param>
		public virtual void  AddItem(AwpxMenuChooser.MenuItem item)
		{
			((IJCollection) _items).Add(item);
		}
		
		/// <summary>
		///  Removes an option from this menu.
		/// </summary>
		/// <param name="item"> The item to remove.
		/// </param>
		public virtual void  RemoveItem(AwpxMenuChooser.MenuItem item)
		{
			((IJCollection) _items).Remove(item);
		}
		
		/// <summary>
		///  Returns the options of this menu.
		/// </summary>
		/// <returns> A list of options.
		/// </returns>
		public virtual IJList GetItems()
		{
			return _items;
		}
		
		/// <summary>
		///  Sets the selected option index.
		/// </summary>
		/// <param name="selectedIndex"> The index, 0-based.
		/// </param>
		public virtual void  SetSelectedIndex(int selectedIndex)
		{
			// No range or type check is made here. A bad index fails later, when the item is read
			// and cast.
			_selectedIndex = selectedIndex;
		}
		
		/// <summary>
		///  Returns the index of the selected option.
		/// </summary>
		/// <returns> The index.
		/// </returns>
		public virtual int GetSelectedIndex()
		{
			return _selectedIndex;
		}
		
		/// <summary>
		///  Returns the selected option by index.
		/// </summary>
		/// <returns> The option.
		/// </returns>
		public virtual AwpxGroupChooser GetSelected()
		{ AwpxMenuChooser.MenuOption option = (AwpxMenuChooser.MenuOption) GetItems().Get(GetSelectedIndex());
			return option.GetValue();
		}
		
		/// <summary>
		///  Sets the internal expression string.
		/// </summary>
		/// <param name="expression"> The expression.
		/// </param>
		/// <returns> The unparsed remainder, or if none, "".
		/// </returns>
		/// <throws>  AwpxInvalidValueException If the expression is of an invalid type. </throws>
		/// <seealso cref="AwpxChoosableExpression.AwpxInvalidValueException">
		/// </seealso>
		/// <seealso cref="AwpxChoosableExpression.AwpxInvalidValueException(String expression)">
		/// </seealso>
		public override System.String SetExpressionString(System.String expression)
		{ int maxLength = - 1;
			// The longest matching option prefix wins, e.g. starts "ab" and "abc" with expression
			// "abcd" select "abc". Because the comparison is strict, the first of equal-length
			// matches wins.
			IJIterator iter = GetItems().Iterator();
			int i = 0;
			while(iter.HasNext())
			{ MenuItem item = (MenuItem) iter.Next();
				if(item is MenuOption)
				{ MenuOption option = (MenuOption) item;
					System.String start = option.GetExpressionStart();
					if(expression.StartsWith(start) && maxLength < start.Length)
					{ _selectedIndex = i;
						maxLength = start.Length; }
				}
				// i counts separators too, so the chosen index lines up with _items.
				i++; }
			// With no matching option this throws, and _selectedIndex keeps its previous value.
			if(maxLength < 0)
				throw InvalidValueException(expression);
			MenuOption selectedOption = (MenuOption) GetItems().Get(GetSelectedIndex());
			// The whole expression is passed on, not the remainder. The group parses the prefix
			// again through its own MenuChooser.
			return selectedOption.GetValue().SetExpressionString(expression);
		}
		
		/// <summary>
		///  Returns the current expression string.
		/// </summary>
		/// <returns> The expression.
		/// </returns>
		public override System.String GetExpressionString()
		{ MenuOption option = (MenuOption) GetItems().Get(GetSelectedIndex());
			return option.GetValue().GetExpressionString();
		}
		
		/// <summary>
		///  Returns the body of the expression definition, rendered as a
		///  JavaScript string.  
		/// </summary>
		/// <returns> The definition.
		/// </returns>
		public override System.String GetExpressionDefinitionBody()
		{ System.Text.StringBuilder definition = new System.Text.StringBuilder();
			BrileRix.System_Mappings.StringBuilder.append(definition, "this.options = new Array();\n");
			IJIterator iter = GetItems().Iterator();
			int i = 0;
			while(iter.HasNext())
			{ MenuItem item = (MenuItem) iter.Next();
				if(item is MenuOption)
				{ MenuOption option = (MenuOption) item;
					// The name uses the item index, separators included, so names can skip
					// numbers, e.g. optGrp0 and optGrp2 when item 1 is a separator. Each name is
					// still unique within this menu.
					System.String prefix = "optGrp" + i;
					BrileRix.System_Mappings.StringBuilder.append(definition, option.GetValue().GetExpressionInstance(prefix));
					BrileRix.System_Mappings.StringBuilder.append(definition, '\n');
					BrileRix.System_Mappings.StringBuilder.append(definition, "this.options[this.options.length] = ");
					BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(definition, "new MenuOption(this,'"), EscapeJs(option.GetLabel())),
						"',");
					// The fixed order is this, label, group variable, null, null, then the negated
					// selectable and rendered flags. An option that is both selectable and
					// rendered gives "false,false".
					BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(definition, prefix), ",null,null,");
					BrileRix.System_Mappings.StringBuilder.append(definition.Append(StringSupport.ValueOf(!option.IsSelectable())), ',');

					definition.Append(StringSupport.ValueOf(!option.IsRendered()));
					// The style class argument is emitted only when set, so the JavaScript call
					// has one argument fewer otherwise.
					if(option.GetStyleClass() != null)
					{ BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(definition, ",'"), EscapeJs(option.GetStyleClass())), "');"); }
					else
					{ BrileRix.System_Mappings.StringBuilder.append(definition, ");"); }
				}
				else if(item is MenuSeparator)
				{ BrileRix.System_Mappings.StringBuilder.append(definition, "this.options[this.options.length] = new MenuSeparator();");
				}
				// A newline goes between items only, never after the last, so the custom body
				// below adds its own separator.
				if(iter.HasNext())
				{ BrileRix.System_Mappings.StringBuilder.append(definition, '\n'); }
				i++; }
			// Custom JavaScript is appended after all options, so it can refer to this.options.
			if(GetCustomExpressionDefinitionBody() != null)
			{ BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(definition, '\n'), GetCustomExpressionDefinitionBody()); }
			return definition.ToString();
		}
		
		/// <summary>
		///  Returns the expressions that we depend on.
		/// </summary>
		/// <returns> A collection.
		/// </returns>
		public override IJCollection GetDependentExpressions()
		{ IJList dependents = new JLinkedList();
			// Separators have no expression, so only each option's group is listed as a dependent.
			IJIterator iter = GetItems().Iterator();
			while(iter.HasNext())
			{ MenuItem item = (MenuItem) iter.Next();
				if(item is MenuOption)
				{ MenuOption option = (MenuOption) item;
					((IJCollection) dependents).Add(option.GetValue()); }
			}
			return dependents;
		}
		
		/// <summary>
		///  Returns the expression as a string.
		/// </summary>
		/// <returns> A String representation of the object.
		/// </returns>
		public override System.String ToString(System.String indent)
		{ System.Text.StringBuilder ret = new System.Text.StringBuilder();
			BrileRix.System_Mappings.StringBuilder.append(ret, indent);
			BrileRix.System_Mappings.StringBuilder.append(ret, "<AwpxMenuChooser>");
			BrileRix.System_Mappings.StringBuilder.append(ret, '\n');
			// Only the selected option's group is shown, so this needs a valid selected index.
			BrileRix.System_Mappings.StringBuilder.append(ret, GetSelected().ToString(BrileRix.Framework.Support.ToString(indent) + "  "));
			BrileRix.System_Mappings.StringBuilder.append(ret, '\n');
			BrileRix.System_Mappings.StringBuilder.append(ret, indent);
			BrileRix.System_Mappings.StringBuilder.append(ret, "</AwpxMenuChooser>");
			return ret.ToString();
		}
		
		private static System.String EscapeJs(System.String s)
		{
			if(s == null)
				return null;
			return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
		}
		
		private void  _AP_Init()
		{
			_items = new BrileRix.Framework.Util.JLinkedList();
			// Index 0 is the default selection, so until an option is added at position 0, reading
			// the selection finds nothing to cast.
			_selectedIndex = 0;
		}
	}
}
