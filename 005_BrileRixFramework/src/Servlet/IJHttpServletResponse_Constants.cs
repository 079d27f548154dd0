/*
 * Named integer HTTP status codes for the 1xx, 2xx, 3xx, 4xx and 5xx classes. Callers pass them as
 * the status argument of SetStatus or SendError on JHttpServletResponse, which write the value
 * unchanged to HttpResponse.StatusCode.
 */
namespace BrileRix.Framework.Servlet {
	/// <summary>
	/// Description of IJHttpServletResponse_Constants.
	/// </summary>
	public class IJHttpServletResponse_Constants {
		/// <summary>
		/// No instance is needed because C# const members are static. Code reads them through the
		/// type name, as in IJHttpServletResponse_Constants.SC_OK.
		/// </summary>
		public IJHttpServletResponse_Constants() {
		}
		
		public const int SC_CONTINUE = 100;
		public const int SC_SWITCHING_PROTOCOLS = 101;
		public const int SC_OK = 200;
		public const int SC_CREATED = 201;
		public const int SC_ACCEPTED = 202;
		public const int SC_NON_AUTHORITATIVE_INFORMATION = 203;
		public const int SC_NO_CONTENT = 204;
		public const int SC_RESET_CONTENT = 205;
		public const int SC_PARTIAL_CONTENT = 206;
		public const int SC_MULTIPLE_CHOICES = 300;
		public const int SC_MOVED_PERMANENTLY = 301;
		/// <summary>
		/// Under this name, 302 is the code that HttpResponse.Redirect sends, and SendRedirect on
		/// JHttpServletResponse relies on that call.
		/// </summary>
		public const int SC_MOVED_TEMPORARILY = 302;
		public const int SC_SEE_OTHER = 303;
		public const int SC_NOT_MODIFIED = 304;
		public const int SC_USE_PROXY = 305;
		public const int SC_TEMPORARY_REDIRECT = 307;
		/// <summary>
		/// The 4xx codes from here on report a problem with the request, and the 5xx codes below
		/// report a server failure.
		/// </summary>
		public const int SC_BAD_REQUEST = 400;
		public const int SC_UNAUTHORIZED = 401;
		public const int SC_PAYMENT_REQUIRED = 402;
		public const int SC_FORBIDDEN = 403;
		public const int SC_NOT_FOUND = 404;
		public const int SC_METHOD_NOT_ALLOWED = 405;
		public const int SC_NOT_ACCEPTABLE = 406;
		public const int SC_PROXY_AUTHENTICATION_REQUIRED = 407;
		public const int SC_REQUEST_TIMEOUT = 408;
		public const int SC_CONFLICT = 409;
		public const int SC_GONE = 410;
		public const int SC_LENGTH_REQUIRED = 411;
		public const int SC_PRECONDITION_FAILED = 412;
		public const int SC_REQUEST_ENTITY_TOO_LARGE = 413;
		public const int SC_REQUEST_URI_TOO_LONG = 414;
		public const int SC_UNSUPPORTED_MEDIA_TYPE = 415;
		public const int SC_REQUESTED_RANGE_NOT_SATISFIABLE = 416;
		public const int SC_EXPECTATION_FAILED = 417;
		public const int SC_INTERNAL_SERVER_ERROR = 500;
		public const int SC_NOT_IMPLEMENTED = 501;
		public const int SC_BAD_GATEWAY = 502;
		public const int SC_SERVICE_UNAVAILABLE = 503;
		public const int SC_GATEWAY_TIMEOUT = 504;
		public const int SC_HTTP_VERSION_NOT_SUPPORTED = 505;	
	}
}
