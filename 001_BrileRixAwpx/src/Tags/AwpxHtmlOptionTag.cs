/*
 * Renders an option inside the current select tag. It decides selection from the select's bound
 * value and records selected options in the enclosing form's view state under the select's name.
 */
using System; 
using BrileRix.Awpx.Framework.View;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Tags
{
public class AwpxHtmlOptionTag:AwpxBaseTag
{
private string Value;
	public virtual string GetValue ()
	{
		return Value;
	}
	public virtual void SetValue (string val)
	{
		Value = val;
	}
private string Selected;
	public virtual string GetSelected ()
	{
		return Selected;
	}
	public virtual void SetSelected (string value)
	{
		Selected = value;
	}

	public override void  Execute ()
	{
		AwpxHtmlSelectTag selectTag = PageContext.GetCurrentSelectTag();
		// The select tag is required, but the form is optional; without a form, the view state
		// step is skipped.
		AwpxHtmlFormTag formTag = PageContext.GetCurrentFormTag();
		if(selectTag == null)
			throw new TagEngineException("&lt;option&gt; tags must be nested inside &lt;select&gt; tags");
		
		string name = selectTag.GetName();
		string multiple = selectTag.GetMultiple();
		object bindTo = selectTag.GetBindTo();
			
		bool only1allowed = false;
		// The option is treated as single-select unless the select's Multiple is exactly
		// "multiple".
		if(multiple==null || !multiple.Equals("multiple"))
			only1allowed = true;
		
		Out.Write("<option");
		// Value is written unencoded; a null Value yields value="".
		Out.Write(" value=\""+Value+"\"");

		if(bindTo!=null) 
		{
			// Unlike the input tag, no formatter is applied here; comparison uses ToString. In
			// single mode the option is selected when the bound value's text equals Value. In
			// multiple mode it matches any element of an array or collection, a JBoolean, or a
			// value reading "true".
			if(only1allowed) 
			{
				bool isSelected = false;
				if(bindTo.ToString().Equals(Value))
					isSelected = true;

				if(isSelected)
					Selected = "selected";
				else
					Selected = null;
			} 
			else 
			{
				bool isSelected = false;
				if(bindTo is object[]) 
				{
					object[] set = (object[])bindTo;
					for(int i = 0; i<set.Length; i++) 
					{
						if(set[i].ToString().Equals(Value))
						{ isSelected = true; break; }
					}
				} 
				else if(bindTo is IJCollection) 
				{
					IJCollection set = (IJCollection)bindTo;
					IJIterator itor = set.Iterator();
					while(itor.HasNext()) 
					{
						if(itor.Next().ToString().Equals(Value))
						{ isSelected = true; break; }
					}
				} 
				else if(bindTo is JBoolean) 
				{
					isSelected = ((JBoolean)bindTo).BooleanValue();
				} 
				else if(bindTo.ToString().Equals("true")) 
				{
					isSelected = true;
				} 

				if(isSelected)
					Selected = "selected";
				else
					Selected = null;
			}
		}
		
		if(Selected!=null) Out.Write(" selected=\""+Selected+"\"");
		EmitUndefinedAttributes();
		Out.Write(">");
		// Body content, typically the option label, is rendered between the tags.
		PageContext.ProcessContent();
		Out.Write("</option>");

		// Do view state management
		if(formTag!=null) 
		{
			if(name!=null) 
			{
				// Only selected options are recorded, so a multiple select can add several items
				// under the same name.
				if(Selected!=null && Selected.Equals("selected")) 
				{
					formTag.AddViewStateItem(name,Value);
				}
			}
		}
	}
}
}
