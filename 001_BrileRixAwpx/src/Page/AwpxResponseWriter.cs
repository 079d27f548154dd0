using BrileRix.Framework.IO;

namespace BrileRix.Awpx.Page
{
	/// <summary>
	/// Base for response writers; the context and response are kept only so that platform
	/// subclasses can reach their own typed versions.
	/// </summary>
	public abstract class AwpxResponseWriter : JPrintWriter
	{
		/// <summary>The request context</summary>
		private AwpxRequestContext Context;
		private AwpxResponse Response;

		public AwpxResponseWriter(AwpxRequestContext context, AwpxResponse response, JWriter @out) : base(@out,false)
		{
			// Runs before the assignments below, so the fields end up holding the passed context
			// and response, not null.
			_AP_Init();
			Context = context;
			Response = response;
		}

		/* JSDOC
		 * method: getRequestContext
		 * synopsis: Get the {@link AwpxRequestContext request contet} for this render.
		 * return: instance of {@link AwpxRequestContext}
		 */
		protected internal virtual AwpxRequestContext GetRequestContext()
		{
			return Context;
		}

		protected internal virtual AwpxResponse GetResponse()
		{
			return Response;
		}
		/// <summary>Clear the output and response header bits.</summary>
		public abstract void Clear();

		/// <summary>
		/// Unlike Clear, this drops only the buffered body and leaves headers and status untouched.
		/// </summary>
		public abstract void ClearBuffer();

		private void _AP_Init()
		{
			Context = null;
			Response = null;
		}
	}
}
