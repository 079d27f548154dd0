/*
 * Sealed submit event that hands the request context and target page handler to
 * SubmitHandlerEvent.
 */
using BrileRix.Awpx.Framework.Controller;
namespace BrileRix.Awpx.Page
{
    public sealed class AwpxSubmitHandlerEvent : SubmitHandlerEvent
    {
        public AwpxSubmitHandlerEvent(AwpxRequestContext context, AwpxPageHandler target) : base(context, target)
        {
        }
    }
}
