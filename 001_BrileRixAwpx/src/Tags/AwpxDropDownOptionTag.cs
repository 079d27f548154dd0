using BrileRix.Awpx.Framework.Config;
using BrileRix.Awpx.Framework.View;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Tags
{
	/// <summary>
	/// Writes one menu option as script and marks it selected when the enclosing drop-down's bound
	/// value matches.
	/// </summary>
	public class AwpxDropDownOptionTag:AwpxBaseTag
	{
		private string _Value;
		private string _Selected;

		/// <summary>instance method Value get method</summary>
		public virtual string GetValue()
		{
			return _Value;
		}

		/// <summary>instance method Value set method</summary>
		public virtual void SetValue(string val)
		{
			_Value = val;
		}
		
		/// <summary> get the dropDown tag this tag refer to
		/// 
		/// </summary>
		/// <returns> the refernced dropDown tag
		/// </returns>
		/// <exception cref="TagEngineException">if no dropDown tag can be found
		/// </exception>
		private AwpxDropDownTag GetDropDownTag()
		{
			AwpxBaseTag droppingTag = (AwpxBaseTag) GetParentTagHandler();
			
			// Walks up past any tags in between, so the option need not be a direct child of the
			// drop-down.
			while (droppingTag != null && !(droppingTag is AwpxDropDownTag))
			{
				droppingTag = (AwpxBaseTag) droppingTag.GetParentTagHandler();
			}
			
			if (droppingTag == null)
			{
				throw new TagEngineException("&lt;dropDownOption&gt; must be within a &lt;dropDown&gt; tag");
			}
			
			return (AwpxDropDownTag) droppingTag;
		}
		
		public override void Execute()
		{
			AwpxDropDownTag parentTag = GetDropDownTag();
			System.Object parentBindTo = parentTag.GetBindTo();
			
			// The option label is the tag body, written between the quotes by ProcessContent, so
			// this write order must stay.
			Out.Write("  this.options[++index] = new MenuOption(this, \"");
			PageContext.ProcessContent();
            Out.Write("\", \"");
            Out.Write(_Value);
            Out.Write("\");\n");

            if (IsSelected(parentBindTo))
            {
                // Uses the index just incremented above, pointing at this option.
                Out.Write("  this.selectedIndex = index;\n");
            }
		}
		
		/// <summary> test if current instance of this tag is selected as indecated by the object</summary>
		/// <param name="bindTo">the object indicate the selection</param>
		/// <returns> true if the instance is selected
		/// </returns>
		private bool IsSelected(System.Object bindTo)
		{
			bool result = false;
			
			// For arrays and collections the option is selected if any element's text equals the
			// value.
			if (bindTo is System.Object[])
			{
				System.Object[] vals = (System.Object[]) bindTo;
				
				for (int i = 0;i < vals.Length;i++)
				{
					if (vals[i].ToString().Equals(_Value))
					{
						result = true;
						break;
					}
				}
			}
			else if (bindTo is IJCollection)
			{
				IJCollection vals = (IJCollection) bindTo;
				
				for (IJIterator iter = vals.Iterator();iter.HasNext();)
				{
					if (iter.Next().ToString().Equals(_Value))
					{
						result = true;
						break;
					}
				}
			}
			else if (bindTo is JBoolean)
			{
                // A boolean binding selects every option when true, whatever its value.
                result = ((JBoolean)bindTo).BooleanValue();
			}
			else if (bindTo is System.String)
			{
                result = ((System.String)bindTo).Equals(_Value);
			}
			else if (bindTo is JByte || bindTo is JShort || bindTo is JInteger || bindTo is JLong)
			{
				// Integer types are widened to long and compared numerically, so bound 7 matches
				// value "7".
				JLong l = new JLong(((JNumber) bindTo).LongValue());
				result = l.Equals(JLong.ValueOf(_Value));
			}
			else
			{
				// Any other non-null binding selects only when its text is exactly "true".
				if (bindTo != null && bindTo.ToString().Equals("true"))
				{
					result = true;
				}
			}
			
			return result;
		}
	}
}
