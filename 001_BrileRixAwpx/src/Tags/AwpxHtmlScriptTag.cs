/*
 * Writes a script element whose src is made application-relative, then renders the tag body
 * between the opening and closing tags.
 */
using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags
{
public class AwpxHtmlScriptTag:AwpxBaseTag
{
private string Src;
	public virtual string GetSrc ()
	{
		return Src;
	}
	public virtual void SetSrc (string value)
	{
		Src = value;
	}

	public override void  Execute ()
	{
		Out.Write("<script");
		if(Src!=null) {
			Out.Write(" src=\"");
			Out.Write(PageContext.MakeAppRelativeReference(Src));
			Out.Write("\"");
		}
		EmitUndefinedAttributes();
		Out.Write(">");
		PageContext.ProcessContent();
		Out.Write("</script>");
	}
}
}
