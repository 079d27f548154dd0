/*
 * Wraps the underlying HTTP response's character writer as the text writer for one AWPX response.
 * It mirrors the output-stream wrapper: flushing commits the HttpResponse, and both clear methods
 * act directly on the underlying response.
 */
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Framework.Platform
{
	public class HttpResponseWriter : AwpxResponseWriter
	{
		
		/// <summary>
		/// Construct a wrapper around the original WRQ for a single response
		/// </summary>
		public HttpResponseWriter(HttpRequestContext context, HttpResponse response) : base(context, response, context.GetHttpServletResponse().GetWriter())
		{
		}

		private HttpRequestContext GetHttpRequestContext()
		{
			// The cast holds because the base constructor stores the HttpRequestContext passed in
			// here, and nothing else assigns that field.
			return (HttpRequestContext) GetRequestContext();
		}

		private HttpResponse GetHttpResponse()
		{
			return (HttpResponse) GetResponse();
		}

		public override void Flush()
		{
			base.Flush();
			// Committed only after base.Flush succeeds, so a failed flush leaves the response
			// uncommitted.
			GetHttpResponse().SetCommitted(true);
		}

		public override void Clear()
		{
			GetHttpRequestContext().GetHttpServletResponse().Reset();
		}

		public override void ClearBuffer()
		{
			GetHttpRequestContext().GetHttpServletResponse().ResetBuffer();
		}

	}
}
