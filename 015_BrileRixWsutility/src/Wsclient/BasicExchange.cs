using BrileRix.Framework.Lang;

namespace BrileRix.Wsutility.Wsclient
{
	/// <summary>
	/// <tt>BasicExchange</tt> is a basic implementation of the 
	/// <tt>WSExchange</tt> interface.
	/// </summary>
	/// <seealso cref= WSExchange
	/// </seealso>
	public class BasicExchange : WSExchange
	{
		// Default value is oneWay of false
		protected internal bool OneWay;
		/// <summary>
		/// The response may be null, as in a one-way exchange where none is expected.
		/// </summary>
		protected internal WSMessage Request;
		protected internal WSMessage Response;

		/// <summary>
		/// Create a <tt>BasicExchange</tt>.
		/// </summary>
		/// <param name="request">   the HTTP request comprising the client's
		///                side of the HTTP exchange. </param>
		/// <param name="response">  the HTTP response comprising the end step
		///                in the HTTP exchange (possibly <tt>null</tt>) </param>
		public BasicExchange(WSMessage request, WSMessage response)
		{
			// OneWay starts false, so an exchange expects a response until SetOneWay(true) is
			// called.
			_AP_Init();
			Request = request;
			Response = response;
		}
		
		/// <summary>
		/// Can we disregard response?
		/// </summary>
		/// <returns> whether the response ought to be disregarded </returns>
		public virtual bool IsOneWay()
		{
			// Only a flag; this class neither discards nor blocks the response on its own account.
			return OneWay;
		}

		/// <summary>
		/// Sets whether the response ought to be disregarded.
		/// </summary>
		/// <param name="oneWay">   whether the response ought to be disregarded </param>
		public virtual void SetOneWay(bool oneWay)
		{
			OneWay = oneWay;
		}

		/// <summary>
		/// Gets the request (the client's side of the exchange).
		/// </summary>
		/// <returns> the request </returns>
		public virtual WSMessage GetRequest()
		{
			return Request;
		}

		/// <summary>
		/// Sets the request (the client's side of the exchange).
		/// </summary>
		/// <param name="request">   the request </param>
		public virtual void SetRequest(WSMessage request)
		{
			Request = request;
		}

		/// <summary>
		/// Gets the response (the server's side of the exchange).
		/// </summary>
		/// <returns> the response </returns>
		public virtual WSMessage GetResponse()
		{
			return Response;
		}

		/// <summary>
		/// Sets the response (the server's side of the exchange).
		/// </summary>
		/// <param name="response">  the response </param>
		public virtual void SetResponse(WSMessage response)
		{
			Response = response;
		}

		private void _AP_Init()
		{
			OneWay = false;
		}
	}
}
