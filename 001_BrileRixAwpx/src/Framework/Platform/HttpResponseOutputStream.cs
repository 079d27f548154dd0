/*
 * Wraps the underlying HTTP response's output stream as the byte stream for one AWPX response.
 * Flush forwards to the base stream and then marks the HttpResponse committed. Clear and
 * ClearBuffer act directly on the underlying response rather than on this wrapper.
 */
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Framework.Platform
{
	public class HttpResponseOutputStream : AwpxResponseOutputStream
	{
		/// <summary>
		/// Construct a wrapper around the original WRQ for a single response
		/// </summary>
		public HttpResponseOutputStream(HttpRequestContext context, HttpResponse response) : base(context, response, context.GetHttpServletResponse().GetOutputStream())
		{
		}

		private HttpRequestContext GetHttpRequestContext()
		{
			return (HttpRequestContext) GetRequestContext();
		}

		private HttpResponse GetHttpResponse()
		{
			return (HttpResponse) GetResponse();
		}

		public override void Flush()
		{
			base.Flush();
			// Set only after base.Flush returns, so a flush that throws leaves the committed flag
			// unset.
			GetHttpResponse().SetCommitted(true);
		}

		public override void Clear()
		{
			// Resets the whole underlying response, while ClearBuffer below resets only its
			// buffer.
			GetHttpRequestContext().GetHttpServletResponse().Reset();
		}

		public override void ClearBuffer()
		{
			GetHttpRequestContext().GetHttpServletResponse().ResetBuffer();
		}

	}
}
