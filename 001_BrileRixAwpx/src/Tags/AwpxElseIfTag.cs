using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags
{
    /// <summary>
    /// One branch of an if chain. Its state lives on the enclosing if node: 0 means no if ran yet,
    /// -1 means no branch has matched, and 1 means a branch already matched.
    /// </summary>
    public class AwpxElseIfTag:AwpxBaseTag
    {
        private bool Expr;

        public virtual bool GetExpression() {
            return this.Expr;
        }

        public virtual void SetExpression(bool value) {
            this.Expr = value;
        }

        /// <summary>
        /// The state is set to 1 before the body runs, so later elseif and else siblings are
        /// skipped.
        /// </summary>
        public override void Execute()
        {            
            // The parent of this node is the <if> which is what the
            // ifState is stored in
            System.Xml.XmlNode crntNode = GetCurrentNode().ParentNode ;

            switch( PageContext.GetIfState( crntNode ) )
            {
                case PageContext.NO_PENDING_IF:
                    // initial state: no preceding <if> or <elseif>
                    throw new TagEngineException( "&lt;elseif&gt; tags must follow an &lt;if&gt; or &lt;elseif&gt;");
                // An earlier branch won, so this one is skipped whatever its expression is.
                case PageContext.LAST_IF_WAS_TRUE:
                    // do nothing, this element gets skipped no matter what
                    break;
                case PageContext.LAST_IF_WAS_FALSE:
                    // no earlier branch has matched yet
                    if( this.Expr )
                    {
                        PageContext.SetIfState( crntNode, PageContext.LAST_IF_WAS_TRUE ) ;
                        PageContext.ProcessContent();
                    }
                    break;
            }
        }
    }
}
