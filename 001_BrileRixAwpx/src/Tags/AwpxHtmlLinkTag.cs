/*
 * Writes a self-closing link element whose href is made application-relative by the page context,
 * followed by any other attributes.
 */
using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags
{
public class AwpxHtmlLinkTag:AwpxBaseTag
{
private string Href;
	public virtual string GetHref ()
	{
		return Href;
	}
	public virtual void SetHref (string value)
	{
		Href = value;
	}

	public override void  Execute ()
	{
		Out.Write("<link");
		if(Href!=null) {
			Out.Write(" href=\"");
			Out.Write(PageContext.MakeAppRelativeReference(Href));
			Out.Write("\"");
		}
		EmitUndefinedAttributes();
		Out.Write(" />");
	}
}
}
