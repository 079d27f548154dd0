using System;

namespace BrileRix.Framework.Servlet
{
	/// <summary>
	/// Servlet-style base; JHttpServlet supplies the ASP.NET side.
	/// </summary>
	public abstract class JGenericServlet
	{
		public JGenericServlet()
		{
		}

		/// <summary>
		/// JHttpServlet calls this once, when its context is first created.
		/// </summary>
		public abstract void Init();

		public abstract void Destroy();

		/**
			* Writes the specified messag to a servlet log file.
			*
			* @param msg a <code>String</code> specifying the message
			*			to be written to the log file
			*
			*/
		public abstract void Log(string msg);

		/**
			* Writes the specified message and a stack trace for the specified
			* Throwable to a servlet log file.
			*
			*
			* @param msg a <code>String</code> that describes the error or
			*			exception
			*
			* @param  t a <code>Throwable</code> error or exception
			*
			*/
		public abstract void Log(string msg, Exception ex);

		/**
			* Returns this servlet's ServletContext object
			*
			*
			* @return 	a javax.servlet.ServletContext
			*/
		public abstract JServletContext GetServletContext();

		/**
			* Returns this servlet's ServletConfig object
			*
			* @return	javax.servlet.ServletConfig
			*			the ServletConfig object for this servlet
			*/
		public abstract JServletConfig GetServletConfig();
	}
}
