using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Message
{
	/// <summary>
	/// Controls the Messages Page of Deved Web UI.
	/// </summary>
	
	public class MessageListPageHandler:DevedPageHandler
	{
		public const String STATE_EXCHANGE_ID = "exchangeId";
		
		/// <summary>
		/// list of exchanges to display. </summary>
		private IJList _exchanges = new JArrayList();

		private bool _showOp = false;
		private bool _missingData = false;

		/// <summary>
		/// Creates a <code>MessageListPageHandler</code>.
		/// 
		/// </summary>
		public MessageListPageHandler()
		{
		}

		/// <summary>
		/// Initializes this operation PageHandler.
		/// </summary>
		public override void  Init()
		{
			base.Init();
		}
		
		/// <summary>
		/// Tells if the operation name should be displayed. </summary>
		/// <returns> bool if operation name should be displayed. </returns>
		public virtual bool IsShowOperation()
		{
			return _showOp;
		}

		/// <summary>
		/// Specifies if the operation name should be displayed. </summary>
		/// <param name="showOp"> the value if operation name should be displayed. </param>
		public virtual void  SetShowOperation(bool showOp)
		{
			_showOp = showOp;
		}

		/// <summary>
		/// Specifies if there was data missing. </summary>
		/// <param name="missingData"> is data missing. </param>
		public virtual void SetMissingData(bool missingData)
		{
			_missingData = missingData;
		}

		/// <summary>
		/// Specifies if there was data missing. </summary>
		/// <returns> is data missing. </returns>
		public virtual bool IsMissingData()
		{
			return _missingData;
		}

		/// <summary>
		/// Sets the exchanges to display. </summary>
		/// <param name="exchanges"> exchanges to display. </param>
		public virtual void  SetExchanges(IJList exchanges)
		{
			// The list is copied rather than kept, so later changes to the caller's list do not
			// affect the page; null just empties it.
			_exchanges.Clear();
			if (exchanges != null)
			{
				_exchanges.AddAll(exchanges);
			}
		}

		/// <summary>
		/// Returns the exchanges to display. </summary>
		/// <returns> the exchanges to display. </returns>
		/// <seealso cref="KomExchange"/>
		public virtual IJList GetExchanges()
		{
			return _exchanges;
		}
	}
}
