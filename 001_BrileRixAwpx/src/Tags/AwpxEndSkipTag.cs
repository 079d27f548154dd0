/*
 * Clears the writer's skip flag, so output written afterwards is emitted again.
 */
using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags
{
    public class AwpxEndSkipTag:AwpxBaseTag
    {
        public override void Execute()
        {
            Out.SetSkip( false ) ;
        }
    }
}
