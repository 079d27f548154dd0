/*
 * Renders an HTML input element that must sit inside a form tag, and can bind it to a page
 * property through the framework-namespace bindTo attribute. Execute turns a relative binding into
 * an absolute "this." path by walking up enclosing for/forTable tags, then encodes that path as
 * the input's name. The object held in the BindTo field is formatted to fill the value or to
 * decide the checked state, depending on Type. Attributes are written next. An Action becomes an
 * onClick submit call, and a Formatter plus Validate adds a client-side validator. Last, the value
 * is recorded in the form's view state and the formatter is saved in page session.
 */
using System;
using System.Text;
using System.Net;
using BrileRix.Framework.Lang;
using BrileRix.Awpx.Framework.View;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Format;

namespace BrileRix.Awpx.Tags
{
public class AwpxHtmlInputTag:AwpxBaseTag
{
private string Type = "text";
	public virtual string getType ()
	{
		return Type;
	}
	public virtual void SetType (string value)
	{
		Type = value;
	}

private string Name;
	public virtual string GetName ()
	{
		return Name;
	}
	public virtual void SetName (string value)
	{
		Name = value;
	}
private string Value;
	public virtual string GetValue ()
	{
		return Value;
	}
	public virtual void SetValue (string val)
	{
		Value = val;
	}

private string Checked;
	public virtual string GetChecked ()
	{
		return Checked;
	}
	public virtual void SetChecked (string value)
	{
		Checked = value;
	}
private object BindTo;
	public virtual object GetBindTo ()
	{
		return BindTo;
	}
	public virtual void SetBindTo (object value)
	{
		BindTo = value;
	}
private string OnClick;
	public virtual string GetOnClick ()
	{
		return OnClick;
	}
	public virtual void SetOnClick (string value)
	{
		OnClick = value;
	}

private string Action;
	public virtual string GetAction ()
	{
		return Action;
	}
	public virtual void SetAction (string value)
	{
		Action = value;
	}

private string Confirm;

	public virtual string GetConfirm ()
	{
		return Confirm;
	}
	public virtual void SetConfirm (string value)
	{
		Confirm = value;
	}

private string Formatter;
	public virtual string GetFormatter ()
	{
		return Formatter;
	}
	public virtual void SetFormatter (string value)
	{
		Formatter = value;
	}

  private string Validate;
	public virtual string GetValidate ()
	{
		return Validate;
	}
	public virtual void SetValidate (string value)
	{
		Validate = value;
	}

	public override void  Execute ()
	{
		// The form tag is required because its id is used for the submit handler and its view
		// state receives this input's value.
		AwpxHtmlFormTag formTag = PageContext.GetCurrentFormTag();
		if(formTag == null)
			throw new TagEngineException("&lt;input&gt; tags must be nested inside &lt;form&gt; tags");
		
		Out.Write("<input");
			
		string bindTo = GetAttributeValue(TagEngine.AWP_NAMESPACE,"bindTo");
		if(bindTo!=null) 
		{
		  // A leading '@' on the binding is dropped before resolution.
		  if(bindTo[0]=='@') bindTo = bindTo.Substring(1);
			string effBindTo = bindTo;
			TagHandler th = ParentTH;

			// Each pass rewrites a leading loop variable into a collection path. For example,
			// "row.name" inside a for tag with collectionId "this.items" and a page object
			// row_index of 2 becomes "this.items.2.name", which ends the loop. If the collectionId
			// is itself relative, the loop runs again and searches from above the matched tag, so
			// nested loops resolve outward.
			while(!effBindTo.StartsWith("this.")) 
			{
				string collectionId = null, elementId=null, tagName = null;
				{
					TagHandler th2 = th;
					while(th2!=null) 
					{
						if(th2 is AwpxForTag) 
						{
							tagName = "for";
							collectionId = ((AwpxForTag)th2).GetAttributeValue("collectionId");
							elementId = ((AwpxForTag)th2).GetElementId();
							// The next pass must start above this loop tag, otherwise it would
							// match the same tag again.
							th = th2.GetParentTagHandler();
							break;
						}
						else if(th2 is AwpxForTableTag) 
						{
							tagName = "forTable";
							collectionId = ((AwpxForTableTag)th2).GetAttributeValue("collectionId");
							elementId = ((AwpxForTableTag)th2).GetElementId();
							th = th2.GetParentTagHandler();
							break;
						}
						th2 = th2.GetParentTagHandler();
					}
				}
				Lgr.Finer("Nested within tagname="+tagName+" elementId="+elementId+" collectionId="+collectionId);
				
				// Reached when no enclosing for or forTable tag remains and the path still does
				// not start with "this.".
				if(collectionId==null)
					throw new TagEngineException("ap:bindTo attribute of &lt;input&gt; has value of '"+bindTo+"'; the value must start with 'this.' unless the tag is nested within a matching &lt;for&gt; or &lt;forTable&gt; tag whose 'collectionId' starts with 'this'.");

				if(collectionId[0]=='@') collectionId = collectionId.Substring(1);
				
				int indOfPoint = effBindTo.IndexOf(".");
				// A value of -1 (no dot) and a value of 0 (leading dot) are both rejected, so a
				// variable name of at least one character is required.
				if(indOfPoint<1)
					throw new TagEngineException("ap:bindTo attribute of &lt;input&gt; has value of '"+bindTo+"'; the value must be of the form 'indexvariable.property'");
				
				string pageVar = StringSupport.Substring(effBindTo,0,indOfPoint);
				// restBindTo keeps its leading dot, so it can be appended directly after the index
				// or key.
				string restBindTo = effBindTo.Substring(indOfPoint);
				
				string indexVariableName = pageVar+"_index";
				// The loop tag's "_index" page object takes precedence and must be a JInteger;
				// "_key" is used only when no index exists.
				object indexVariable = PageContext.GetPageObject(indexVariableName);
				if(indexVariable != null) 
				{
					effBindTo = collectionId+"."+((JInteger)indexVariable).ToString()+restBindTo;
				} 
				else 
				{
					string keyVariableName = pageVar+"_key";
					indexVariable = PageContext.GetPageObject(keyVariableName);
					if(indexVariable != null) 
					{
						effBindTo = collectionId+"."+((string)indexVariable)+restBindTo;
					} 
					else 
					{
						throw new TagEngineException("An &lt;input&gt; tag nested inside a &lt;"+tagName+"&gt; could not find the '"+indexVariableName+"' or '"+keyVariableName+"' variable");
					}
				}
			}

			Lgr.Finer("effBindTo="+effBindTo);
		

			AwpxPageHandler pageHandler = PageContext.GetRequestContext().GetPageHandlerRendered();
			// This overwrites any name set on the tag with the encoded binding.
			Name = AwpxHtmlUtils.EncodeBinding(pageHandler,effBindTo);

			if(BindTo!=null) 
			{
				// When the submitted parameter with this name has errors, the user's raw input is
				// shown again instead of the model value, so the bad entry can be corrected.
				if(Type.Equals("text") || Type.Equals("hidden") || Type.Equals("password")) 
				{
          AwpxRequestContext context = PageContext.GetRequestContext();
					AwpxRequestParameter parameter = context.GetParameter(Name);

					if(parameter!=null && parameter.HasErrors()) 
					{
						Value = parameter.GetValue();
					} 
					else 
					{
						Value = Format(BindTo);
					}
				} 
				else if(Type.Equals("radio")) 
				{
					bool isChecked = false;
					// A radio button is checked when the formatted bound value equals this
					// button's own Value, so each button in a group compares against the same
					// bound property.
					if(Format(BindTo).Equals(Value))
						isChecked = true;

					if(isChecked)
						Checked = "checked";
					else
						Checked = null;
				} 
			  else if(Type.Equals("checkbox")) 
				{
					bool isChecked = false;
					// For an array or collection, the box is checked if any formatted element
					// equals Value. For a JBoolean or a value formatting as "true", Value is
					// forced to "true" and the box acts as an on/off flag.
					if(BindTo is object[]) 
					{
						object[] set = (object[])BindTo;
						if(Value!=null) 
						{
							for(int i = 0; i<set.Length; i++) 
							{
								if(Format(set[i]).Equals(Value))
								{ isChecked = true; break; }
							}
						}
					} 
					else if(BindTo is IJCollection) 
					{
						IJCollection set = (IJCollection)BindTo;
						IJIterator itor = set.Iterator();
						if(Value!=null) 
						{
							while(itor.HasNext()) 
							{
								if(Format(itor.Next()).Equals(Value))
								{ isChecked = true; break; }
							}
						}
					} 
					else if(BindTo is JBoolean) 
					{
						isChecked = ((JBoolean)BindTo).BooleanValue();
						Value = "true";
					} 
					else if(Format(BindTo).Equals("true")) 
					{
						isChecked = true;
						Value = "true";
					} 

					if(isChecked)
						Checked = "checked";
					else
						Checked = null;
				}
			}
						
		}
		// Type defaults to "text". Only Value and OnClick are HTML-encoded; Type, Name and Checked
		// are written as-is.
		if(Type!=null) Out.Write(" type=\""+Type+"\"");
		if(Name!=null) Out.Write(" name=\""+Name+"\"");
		if(Value!=null) Out.Write(" value=\""+WebUtility.HtmlEncode(Value)+"\"");
		if(Checked!=null) Out.Write(" checked=\""+Checked+"\"");
		// Action only takes effect when the form has an id, and it replaces any OnClick given on
		// the tag.
		if(Action!=null) 
		{
			string formName = formTag.GetId();
			if(formName!=null) 
			{
				string action = Action;
				{
				  AwpxPageHandler pageHandler = PageContext.GetRequestContext().GetPageHandlerRendered();
				  // Without a rendered page handler, the action name is passed unencoded.
				  if(pageHandler!=null)
						action = AwpxHtmlUtils.EncodeAction(pageHandler,Action);
				}
				string confirmText = "";
				if(Confirm!=null && Confirm.Length>0)
					confirmText = ", "+Confirm;
				if(HasAttributes()) 
				{
					OnClick = "return awpxSubmitHandler(event, '"+formName+"','"+action+"','"+CreateAttributesAsEncodedUrl()+"'"+confirmText+");";
				}
				else 
				{
					OnClick = "return awpxSubmitHandler(event, '"+formName+"','"+action+"',''"+confirmText+");";
				}
			}
		}
		if(OnClick!=null) Out.Write(" onClick=\""+WebUtility.HtmlEncode(OnClick)+"\"");

		// Validate names the attribute that receives "return <validator>;". Both Validate and a
		// Formatter that produces a validator are needed.
		if(Formatter!=null && Validate!=null) 
		{
		  try {
				AwpxFormatter formatter = CreateFormatter();
				if(formatter!=null) 
				{
					string validator = formatter.GetJavaScriptValidator(PageContext.GetRequestContext(),true,"this");
					if(validator!=null)
					{
						Out.Write(" "+Validate+"=\"return "+validator+";\"");
					}
				}
			} catch(AwpxException e) 
			{
				TagEngineException t = new TagEngineException(e);
				throw t;
      }
	  }
		// Attributes not consumed by the setters are passed through to the element here.
		EmitUndefinedAttributes();
		Out.Write(" />");

		// Do view state management
		if(Name!=null) 
		{
			if(Type.Equals("text") || Type.Equals("password")) 
			{
				formTag.AddViewStateItem(Name,Value);
			} 
			else if(Type.Equals("hidden")) 
			{
				if(!Name.Equals("~vs")) 
				{
					formTag.AddViewStateItem(Name,Value);
				}
			} 
			else if(Type.Equals("radio")) 
			{
				if(Checked!=null && Checked.Equals("checked")) 
				{
					formTag.AddViewStateItem(Name,Value);
				}
			} 
			else if(Type.Equals("checkbox")) 
			{
				if(Checked!=null && Checked.Equals("checked")) 
				{
					formTag.AddViewStateItem(Name,Value);
				} 
				else 
				{
					formTag.AddViewStateItem(Name,"*unchecked*");
				}
			} 
		}
		
		// Save the formatter
    		if(Name!=null && Formatter!=null && GetPageHandler()!=null) 
		{
			if(Type.Equals("text") || Type.Equals("password") || Type.Equals("hidden")) 
			{
				SaveFormatterInPageSession(GetPageHandler(),Name,Formatter);
			}
		}
	}
	
	  /// <summary>
	  /// The info array layout is [formatterName, key1, value1, key2, value2, ...]; two extra
	  /// attributes give a length of 5. It is stored under the input's name plus "_formatter".
	  /// </summary>
	  private void SaveFormatterInPageSession(AwpxPageHandler pageHandler, string inputName, string formatterName) 
	  {
		  IJMap unusedAttributes = GetUncheckedAttributesAsMap();
		  if(unusedAttributes==null) unusedAttributes = new JHashMap();
			
		  string[] info = new string[1+2*unusedAttributes.Size()];
		  info[0] = formatterName;
			
		  IJIterator itor = unusedAttributes.EntrySet().Iterator();
		  for(int j = 0; itor.HasNext(); j++) 
		  {
			IJMap_Entry entry = (IJMap_Entry)itor.Next();
			info[2*j+1] = (string)entry.GetKey();
			info[2*j+2] = (string)entry.GetValue();
		  }
			
		  pageHandler.SetPageSessionAttribute(Name+"_formatter",info);
		}
		
		/// <summary>
		/// A new formatter is built on each call from the module, the formatter name and the
		/// unchecked attributes.
		/// </summary>
		private AwpxFormatter CreateFormatter()
		{
		    return AwpxFormatterFactory.Create(GetModule(),Formatter,GetUncheckedAttributesAsMap());
		}
		
	    /// <summary>
	    /// A null value yields null. Without a Formatter, or when the factory returns null, the
	    /// result falls back to ToString. Formatter failures are rethrown as TagEngineException.
	    /// </summary>
	    private string Format(object value) 
	    {
			if(value==null) return null;
			try {
			if(Formatter!=null) 
			{
				AwpxFormatter formatter = CreateFormatter();
				if(formatter!=null) 
				{
					return formatter.Format(PageContext.GetRequestContext(),value);
				}
			}
			return value.ToString();
			} catch(AwpxException e) 
			{
			TagEngineException t = new TagEngineException(e);
			throw t;
			}
	    }
	
	    private bool HasAttributes() 
	    {
			return GetUncheckedAttributesAsMap().Size()>0;
	    }

	    /// <summary>
	    /// This builds "name=value" pairs joined by '&amp;', with only the values URL-encoded; for
	    /// example, entries a="1" and b="2" give "a=1&amp;b=2".
	    /// </summary>
	    private string CreateAttributesAsEncodedUrl()
	    {
			StringBuilder buffer = new StringBuilder();
			IJMap map = GetUncheckedAttributesAsMap();
			IJIterator itor = map.EntrySet().Iterator();
			while(itor.HasNext()) 
			{
				IJMap_Entry entry = (IJMap_Entry)itor.Next();
				string name = (string)entry.GetKey();
				string value = (string)entry.GetValue();
				buffer.Append(name).Append('=').Append(AwpxHtmlUtils.UrlEncode(value));
				if(itor.HasNext())
					buffer.Append('&');
			}
			return buffer.ToString();
		}
}
}
