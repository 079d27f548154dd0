/*
 * Error page reached through DevedPageHandler.DisplayPartialException, which sets
 * PARAM_PARTIAL_ERROR to PARAM_PARTIAL_ERROR_ON and forwards to the root handler. Its overrides
 * return the same values as the base class.
 */
namespace BrileRix.Products.Deved.Ui.Error
{
	using BrileRix.Awpx.Page;
	public	class PartialDisplayDevedExceptionPageHandler : BrileRix.Products.Deved.Ui.Error.DevedExceptionPageHandler
	{
		public override AwpxForward OnEnter()
		{
			return base.OnEnter();
		}

		public const System.String PARAM_PARTIAL_ERROR = "PartialDisplayException";
		public const System.String PARAM_PARTIAL_ERROR_ON = "1";
		public override System.String GetErrorId()
		{
			return BrileRix.Products.Deved.Ui.Error.DevedException.ERROR_ID;
		}
		public override System.String GetErrorSource()
		{
			return BrileRix.Products.Deved.Ui.Error.DevedException.ERROR_SOURCE;
		}
	}
}
