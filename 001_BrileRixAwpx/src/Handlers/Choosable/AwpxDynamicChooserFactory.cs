/*
 * Pairs a GetJSClass string with Construct, which builds an AwpxChoosableExpression.
 */
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Handlers.Choosable
{
    public interface AwpxDynamicChooserFactory
    {
        string GetJSClass();
        AwpxChoosableExpression Construct();
    }
}
