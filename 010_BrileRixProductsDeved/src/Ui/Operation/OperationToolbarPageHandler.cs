/*
 * Gives the operations toolbar the send-message tool link for the current operation and holds an
 * exchange id, whose non-empty value marks the toolbar as resending a message.
 */
namespace BrileRix.Products.Deved.Ui.Operation
{
	/// <summary> Handles the display of the operations toolbar + gateway URL.</summary>
	public class OperationToolbarPageHandler : OperationPageHandlerBase
	{
		string _exchangeId = "";
		
		public virtual string GetSendMessageLink()
		{
			return OperationSendMessageToolPageHandler.MakeLink(GetOperationId());
		}
		
		public virtual void SetExchangeId(string exchangeId)
		{
			_exchangeId = exchangeId;
		}

		public virtual string GetExchangeId()
		{
			return  _exchangeId ;
		}

		public virtual bool IsResendMessage()
		{
			return (_exchangeId != null) && (_exchangeId.Length > 0) ;
		}
	}
}
