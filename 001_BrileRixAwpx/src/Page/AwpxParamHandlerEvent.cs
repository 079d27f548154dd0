using BrileRix.Awpx.Framework.Controller;

namespace BrileRix.Awpx.Page
{
	
	/// <summary> A ParamHandlerEvent that do nothing but propagating itself.
	/// 
	/// </summary>
    [System.Serializable]
    public sealed class AwpxParamHandlerEvent:ParamHandlerEvent
    {
        /// <summary>
        /// Adds no behaviour; target, parameter and binding go straight to the base event.
        /// </summary>
        public AwpxParamHandlerEvent(AwpxPageHandler target, AwpxRequestParameter parameter, System.String binding):base(target, parameter, binding)
        {
        }
    }
}
