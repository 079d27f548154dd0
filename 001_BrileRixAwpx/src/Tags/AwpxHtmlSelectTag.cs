/*
 * Renders a select element. Its name comes either from the tag or from a bindTo attribute, which
 * is resolved against enclosing for/forTable loops into a "this." path and then encoded. While its
 * body is processed, the tag registers itself as the page's current select tag, so nested option
 * tags can read its name, multiple flag and bound object. It clears that registration afterwards.
 * The select does not mark options itself; each option decides its own selected state.
 */
using System;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Lang;

namespace BrileRix.Awpx.Tags
{
public class AwpxHtmlSelectTag:AwpxBaseTag
{
private string Name;
	public virtual string GetName ()
	{
		return Name;
	}
	public virtual void SetName (string value)
	{
		Name = value;
	}
private string Multiple;
	public virtual string GetMultiple ()
	{
		return Multiple;
	}
	public virtual void SetMultiple (string value)
	{
		Multiple = value;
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

	public override void  Execute ()
	{
		Out.Write("<select");
			
		string bindTo = GetAttributeValue(TagEngine.AWP_NAMESPACE,"bindTo");
		if(bindTo != null) 
		{
		  // A leading '@' on the binding is stripped before resolution.
		  if(bindTo[0]=='@') bindTo = bindTo.Substring(1);
			string effBindTo = bindTo;
			TagHandler th = ParentTH;

			// Each pass replaces the leading loop variable with the nearest enclosing loop's
			// collection path. For example, "row.color" inside a forTable with collectionId
			// "this.rows" and a page object row_key of "k1" becomes "this.rows.k1.color". A
			// relative collectionId causes another pass further up the tree.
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
							// Continuing from the parent ensures that the next pass finds an outer
							// loop rather than this one.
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
				
				// Reached when the path is still relative and no enclosing loop tag is left to
				// resolve it.
				if(collectionId==null)
					throw new TagEngineException("ap:bindTo attribute of &lt;select&gt; has value of '"+bindTo+"'; the value must start with 'this.' unless the tag is nested within a matching &lt;for&gt; or &lt;forTable&gt; tag whose 'collectionId' starts with 'this'.");

				if(collectionId[0]=='@') collectionId = collectionId.Substring(1);

				int indOfPoint = effBindTo.IndexOf(".");
				// The binding must have a non-empty variable name before its first dot.
				if(indOfPoint<1)
					throw new TagEngineException("ap:bindTo attribute of &lt;select&gt; has value of '"+bindTo+"'; the value must be of the form 'indexvariable.property'");
				
				string pageVar = StringSupport.Substring(effBindTo,0,indOfPoint);
				string restBindTo = effBindTo.Substring(indOfPoint);
				
				string indexVariableName = pageVar+"_index";
				// The "_index" page object (a JInteger) is preferred; "_key" (a string) is the
				// fallback; if neither exists, resolution fails.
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
						throw new TagEngineException("An &lt;select&gt; tag nested inside a &lt;"+tagName+"&gt; could not find the '"+indexVariableName+"' or '"+keyVariableName+"' variable");
					}
				}
			}

			Lgr.Finer("effBindTo="+effBindTo);
		

			AwpxPageHandler pageHandler = PageContext.GetRequestContext().GetPageHandlerRendered();
			// The encoded binding replaces any name given on the tag, and option tags later read
			// this value through GetName.
			Name = AwpxHtmlUtils.EncodeBinding(pageHandler,effBindTo);
		}
			
		if(Name!=null) Out.Write(" name=\""+Name+"\"");
		if(Multiple!=null) Out.Write(" multiple=\""+Multiple+"\"");
		EmitUndefinedAttributes();
		Out.Write(">");
  
		// Only one select can be current at a time, so a select placed inside another select's
		// content fails here.
		if(PageContext.GetCurrentSelectTag()!=null)
			throw new TagEngineException("<select> tags may not be nested");

		// The registration must surround ProcessContent, because option tags rendered in the body
		// look up this select through the page context.
		PageContext.SetCurrentSelectTag(this);
		PageContext.ProcessContent();
		PageContext.SetCurrentSelectTag(null);
			
		Out.Write("</select>");
	}
}
}
