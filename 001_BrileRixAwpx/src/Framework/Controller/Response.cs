/*
 * Provides the shared base for response implementations. Subclasses supply the abstract header,
 * cookie, writer, stream and redirect operations, and this class builds the short cookie overloads
 * and request dispatch on top of them. Dispatch runs a nested request handler over the current
 * request context; for a forward it clears output first and flushes the writer afterwards.
 */
using BrileRix.Awpx.Page;
namespace BrileRix.Awpx.Framework.Controller
{
	using JDate = BrileRix.Framework.Util.JDate;
	
	public abstract class Response:AwpxResponse
	{
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.GetRequestContext()">
		/// </seealso>
		public abstract RequestContext GetRequestContext();
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.Clear()">
		/// </seealso>
		public abstract void  Clear();
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.ClearBuffer()">
		/// </seealso>
		public abstract void  ClearBuffer();
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.AddHeader(string,string)">
		/// </seealso>
		public abstract void  AddHeader(string key, string header);
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.AddCookie(string,string,Date,string,string,boolean)">
		/// </seealso>
		public abstract void  AddCookie(string name, string value, JDate expires, string path, string domain, bool secure);
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.GetWriter()">
		/// </seealso>
		public abstract AwpxResponseWriter GetWriter();
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.GetOutputStream()">
		/// </seealso>
		public abstract AwpxResponseOutputStream GetOutputStream();
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.SetContentType(string)">
		/// </seealso>
		public abstract void  SetContentType(string contentType);
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.IsCommitted()">
		/// </seealso>
		public abstract bool IsCommitted();
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.SendRedirect(string)">
		/// </seealso>
		public abstract void  SendRedirect(string absoluteUrl);
		
		protected internal Response()
		{
		}
		
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.AddCookie(string,string)">
		/// </seealso>
		public virtual void  AddCookie(string name, string value)
		{
			// Both short overloads end in the six-argument AddCookie, with no expiry, path or
			// domain and with secure turned off.
			AddCookie(name, value, (JDate) null);
		}
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.AddCookie(string,string,Date)">
		/// </seealso>
		public virtual void  AddCookie(string name, string value, JDate expires)
		{
			AddCookie(name, value, expires, (string) null, (string) null, false);
		}
		/// <seealso cref="BrileRix.Awpx.Page.AwpxResponse.Dispatch(string,boolean)">
		/// </seealso>
		public virtual void  Dispatch(string applicationRelativeUrl, bool include, bool preserveRequest)
		{
			RequestContext context = GetRequestContext();
			// A forward discards anything already buffered, so only the dispatched page's output
			// remains. An include keeps the existing output and appends to it.
			if (!include)
			{
				Clear();
			}
			// The dispatched handler uses the driver of the current context and sees the target
			// URL through a DispatchRequestContext that wraps that context.
			DispatchRequestContext dispCtx = new DispatchRequestContext(context, applicationRelativeUrl, include, preserveRequest);
			RequestHandler rh = new RequestHandler(context.GetDriver(), dispCtx);
			rh.Execute();
			if (!include)
			{
				// Only a forward flushes here; an include leaves the writer unflushed.
				AwpxResponseWriter w = GetWriter();
				w.Flush();
			}
		}
	}
}
// NAMESPACE
