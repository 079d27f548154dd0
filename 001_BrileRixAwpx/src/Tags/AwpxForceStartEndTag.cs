using System;

namespace BrileRix.Awpx.Tags
{
    /// <summary>
    /// This tag is to force tags that would otherwise not permit an
    /// end tag to fully process in their output, i.e., you wish for
    /// the subsequent content to be accessible in the tag, but you must
    /// afford for the case of an empty body.
    /// </summary>
    public class AwpxForceStartEndTag:AwpxBaseTag
    {
        public virtual String GetTagName() {
            return this.GetCurrentNode().Name ;
        }

        public override void Execute()
        {
            Out.Write('<') ;
            Out.Write( GetTagName() );
            // Attributes this tag doesn't declare are passed through to the output element.
            EmitUndefinedAttributes();
            Out.Write('>') ;
            PageContext.ProcessContent() ;
            Out.Write("</") ;
            Out.Write(GetTagName()) ;
            Out.Write('>') ;
        }
    }
}
