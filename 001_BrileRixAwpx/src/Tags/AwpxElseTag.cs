using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags
{
    /// <summary>
    /// The final branch of an if chain. It runs only when the state is -1, meaning no earlier
    /// branch matched.
    /// </summary>
    public class AwpxElseTag:AwpxBaseTag
    {
        public override void Execute()
        {
            // The parent of this node is the <if> which is what the
            // ifState is stored in
            System.Xml.XmlNode crntNode = GetCurrentNode().ParentNode ;
            switch( PageContext.GetIfState( crntNode ) )
            {
                case PageContext.NO_PENDING_IF:
                    // initial state: no preceding <if> or <elseif>
                    throw new TagEngineException( "&lt;else&gt; tags must follow an &lt;if&gt; or &lt;elseif&gt;");
                case PageContext.LAST_IF_WAS_TRUE:
                    // do nothing, this element gets skipped no matter what
                    break;
                case PageContext.LAST_IF_WAS_FALSE:
                    // no earlier branch has matched
                    PageContext.ProcessContent();
                    // Resets to 0 after the body runs. Any later else or elseif under the same if
                    // then throws.
                    PageContext.SetIfState( crntNode, PageContext.NO_PENDING_IF ) ;
                    break;
            }
        }
    }
}
