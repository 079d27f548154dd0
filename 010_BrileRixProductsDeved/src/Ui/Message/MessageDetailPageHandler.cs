using System;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Framework.Lang;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Message
{
	/// <summary>
	/// Controls the Message details Page of Deved Web UI.
	/// </summary>

	public class MessageDetailPageHandler:DevedPageHandler
	{
		public const System.String STATE_SHOW_MENU = "ShowMenu";
		/// <summary>
		/// name of request child. </summary>
		public const System.String CHILD_REQUEST = "request";
		/// <summary>
		/// name of response child. </summary>
		public const System.String CHILD_RESPONSE = "response";
		/// <summary>
		/// Menu to show constant. </summary>
		public const System.String SHOW_MENU_REQUEST_RESPONSE = "rr";
		/// <summary>
		/// Menu to show constant. </summary>
		public const System.String SHOW_MENU_REQUEST_ONLY = "req";
		/// <summary>
		/// Menu to show constant. </summary>
		public const System.String SHOW_MENU_RESPONSE_ONLY = "resp";
		
		bool _showOp = false;
		KomExchange _exchange = null;
		
		
		/// <summary>
		/// Creates a <code>MessageDetailPageHandler</code>.
		/// </summary>
		public MessageDetailPageHandler()
		{
			
		}
		
		/// <summary>
		/// Initializes this operation PageHandler.
		/// </summary>
		public override void Init()
		{
			base.Init();
			// Both display children are created here, so SetExchange and the Get*DisplayChild
			// casts assume Init has already run.
			AddChildOfType(CHILD_REQUEST, typeof(AwpxDocumentDisplayHandler));
			AddChildOfType(CHILD_RESPONSE, typeof(AwpxDocumentDisplayHandler));
		}
		
		/// <summary>
		/// Returns the display handler of the request.
		/// </summary>
		/// <returns> AwpxDocumentDisplayHandler a non-null object. </returns>
		protected internal virtual AwpxDocumentDisplayHandler GetRequestDisplayChild()
		{
			return (AwpxDocumentDisplayHandler)GetChild(CHILD_REQUEST);
		}
		
		/// <summary>
		/// Returns the display handler of the response.
		/// </summary>
		/// <returns> AwpxDocumentDisplayHandler a non-null object. </returns>
		protected internal virtual AwpxDocumentDisplayHandler GetResponseDisplayChild()
		{
			return (AwpxDocumentDisplayHandler)GetChild(CHILD_RESPONSE);
		}
		
		/// <summary>
		/// set the show menu value. </summary>
		/// <param name="showMenuValue"> one of menu show values. </param>
		public virtual void  SetShowMenuValue(System.String showMenuValue)
		{
			this.SetNavigationStateAttribute(STATE_SHOW_MENU, showMenuValue);
		}
		
		/// <summary>
		/// get the show menu value. </summary>
		/// <returns> one of show menu values or null if not defined. </returns>
		public virtual System.String GetShowMenuValue()
		{
			System.String showMenuValue = GetNavigationStateAttribute(STATE_SHOW_MENU);
			
			if (showMenuValue == null)
			{
				showMenuValue = SHOW_MENU_REQUEST_RESPONSE;
				// The default is written back to navigation state so later requests see the same
				// menu.
				SetShowMenuValue(showMenuValue);
			}
			
			return showMenuValue;
		}
		
		/// <summary>
		/// Tells if the operation name should be displayed. </summary>
		/// <param name="showOp"> the value if operation name should be displayed. </param>
		public virtual void  SetShowOperation(bool showOp)
		{
			_showOp = showOp;
		}
		
		/// <summary>
		/// Returns if the operation name should be displayed. </summary>
		/// <returns> bool if operation name should be displayed. </returns>
		public virtual bool IsShowOperation()
		{
			return _showOp;
		}
		
		/// <summary>
		/// Specifies the Exchange to browse within this page.
		/// </summary>
		/// <param name="exchange"> exchange to browse within this page</param>
		/// <seealso cref="KomExchange"/>
		public virtual void  SetExchange(KomExchange exchange)
		{
			// A null exchange leaves both display children holding whatever they showed before.
			this._exchange = exchange;
			
			if (_exchange != null)
			{
				KomMessage request = _exchange.GetKomRequest();
				
				AwpxDocumentDisplayHandler handler = GetRequestDisplayChild();
				handler.SetDocumentRoot(request.GetXSElementRoot(_exchange));
				handler.SetLabel("Request");
				handler.SetSize(_exchange.GetRequest().GetSize());
				handler.SetTargetFrame("requestXml");
				
				// A one-way exchange has no response, so the response child is left unset.
				if (_exchange.GetResponse() != null)
				{
					KomMessage response = _exchange.GetKomResponse();
					
					handler = GetResponseDisplayChild();
					handler.SetDocumentRoot(response.GetXSElementRoot(_exchange));
					// The label depends on the exchange just stored, because IsFault reads
					// GetExchange.
					handler.SetLabel(IsFault() ? "Fault" : "Response");
					handler.SetSize(_exchange.GetResponse().GetSize());
					handler.SetTargetFrame("responseXml");
				}
			}
		}
		
		/// <summary>
		/// Returns the exchange displayed within this page.
		/// </summary>
		/// <returns> KomExchange exchange to browse within this page </returns>
		/// <seealso cref="KomExchange"/>
		public virtual KomExchange GetExchange()
		{
			return _exchange;
		}
		
		/// <summary>
		/// Returns the request message contained in the exchange displayed in
		/// this page.
		/// </summary>
		/// <returns> KomMessage the request message </returns>
		/// <seealso cref="KomMessage"/>
		public virtual KomMessage GetRequest()
		{
			// Requires an exchange to have been set; these accessors do not check for null.
			return GetExchange().GetKomRequest();
		}
		
		/// <summary>
		/// Returns the response message contained in the exchange displayed in
		/// this page.
		/// </summary>
		/// <returns> KomMessage the response message </returns>
		/// <seealso cref="KomMessage"/>
		public virtual KomMessage GetResponse()
		{
			return GetExchange().GetKomResponse();
		}
		
		/// <summary>
		/// Returns if the displayed response is a fault or not. 
		/// </summary>
		/// <returns> bool true if the displayed response is a fault, false otherwise </returns>
		public virtual bool IsFault()
		{
			return GetExchange().IsFault();
		}
		
		/// <summary>
		/// Returns if the displayed message has a response or is a one-way
		/// message.
		/// </summary>
		/// <returns> bool true if the message displayed has no response, false
		/// otherwise. </returns>
		public virtual bool IsOneWay()
		{
			// One-way means the exchange has no response message.
			return GetResponse() == null;
		}
	}
}
