/*
 * Connects a servlet container to a single PageRequestDriver that all instances of the servlet
 * share through static fields. Init creates and initializes the driver once under DriverGuard,
 * handing it a DriverServletContext that exposes the servlet context's init parameters, paths,
 * temp directory and resources. GET and POST both go through ProcessRequest, which wraps the
 * request and response in an HttpRequestContext and passes it to the driver. Destroy tears the
 * driver down and sets Destroyed, after which Init and ProcessRequest throw.
 */
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
namespace BrileRix.Awpx.Framework.Platform
{
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using IJEnumerator = BrileRix.Framework.Util.IJEnumerator;
	using JFile = BrileRix.Framework.IO.JFile;
	using JFileInputStream = BrileRix.Framework.IO.JFileInputStream;
	using JHttpServlet = BrileRix.Framework.Servlet.JHttpServlet;
	using IJHttpServletRequest = BrileRix.Framework.Servlet.IJHttpServletRequest;
	using IJHttpServletResponse = BrileRix.Framework.Servlet.IJHttpServletResponse;
	using JHttpSession = BrileRix.Framework.Servlet.JHttpSession;
	using JInputStream = BrileRix.Framework.IO.JInputStream;
	using IJList = BrileRix.Framework.Util.IJList;
	using IJServletContext = BrileRix.Framework.Servlet.IJServletContext;
	using ObjectUtil = BrileRix.Util.ObjectUtil;
	using Support = BrileRix.Framework.Support;
	
	using Logger = BrileRix.Logging.Logger;
	using HttpException = System.Web.HttpException;
	using ThreadAbortException = System.Threading.ThreadAbortException;
	using FileNotFoundException = System.IO.FileNotFoundException;
	
	[System.SerializableAttribute()]
	public class DriverServlet:JHttpServlet
	{
		/// <summary>
		/// Adapts the owning servlet's context to the driver's context interface. On .NET, paths
		/// and resources are resolved under the application path plus the context name instead of
		/// through the servlet context.
		/// </summary>
		public class DriverServletContext:AwpxRequestDriverContext
		{
			private DriverServlet _AP_this;
			public DriverServletContext(DriverServlet driverServlet)
			{
				this._AP_this = driverServlet;
			}
			virtual public string GetInitParameter(string paramName)
			{
				return _AP_this.GetServletContext().GetInitParameter(paramName);
			}
			virtual public string[] GetInitParameterNames()
			{
				IJList v = new JArrayList(10);
				for (IJEnumerator namesEnum = _AP_this.GetServletContext().GetInitParameterNames(); namesEnum.HasMoreElements(); )
					v.Add(namesEnum.NextElement());
				// Copies the names from the enumeration into a string array; an empty enumeration
				// yields an empty array.
				return (string[]) v.ToArray(new string[0]);
			}
			virtual public string GetRealPath(string virtualPath)
			{
				if (ObjectUtil.IsDotNet())
				{
					IJServletContext servletCtxt = _AP_this.GetServletContext();
					System.String webappName = servletCtxt.GetServletContextName();
					System.String appPath = servletCtxt.GetRealPath("/");
					// Adds no separator when the virtual path already starts with a slash. For
					// example, appPath "root/" and name "app" give "root/app/img/a.png" for both
					// "img/a.png" and "/img/a.png".
					if (virtualPath.StartsWith("/"))
						return Support.ToString((System.Object) appPath) + Support.ToString((System.Object) webappName) + Support.ToString((System.Object) virtualPath);
					else
						return Support.ToString((System.Object) appPath) + Support.ToString((System.Object) webappName) + "/" + Support.ToString((System.Object) virtualPath);
				}
				else
				{
					return _AP_this.GetServletContext().GetRealPath(virtualPath);
				}
			}
			virtual public string GetTempDir()
			{
				// Reads the container's temp-directory context attribute. A missing attribute
				// raises an error rather than falling back to another directory.
				BrileRix.Framework.IO.JFile tempDir = (BrileRix.Framework.IO.JFile) _AP_this.GetServletContext().GetAttribute("javax.servlet.context.tempdir");
				if (tempDir != null)
					return tempDir.GetAbsolutePath();
				else
					throw new System.SystemException("No temporary directory set");
			}
			virtual public JInputStream GetResourceAsStream(string name)
			{
				JInputStream stream = null;
				if (ObjectUtil.IsDotNet())
				{
					IJServletContext servletCtxt = _AP_this.GetServletContext();
					System.String webappName = servletCtxt.GetServletContextName();
					System.String appPath = servletCtxt.GetRealPath("/");
					
					JFile file = new JFile(Support.ToString((System.Object) appPath) + "/" + Support.ToString((System.Object) webappName) + "/" + Support.ToString((System.Object) name));
					
					// Falls back to a resources subfolder when the file is not directly under the
					// application folder. If neither file exists, or opening the file fails, null
					// is returned.
					if (!file.Exists())
						file = new JFile(Support.ToString((System.Object) appPath) + "/" + Support.ToString((System.Object) webappName) + "/resources/" + Support.ToString((System.Object) name));
					if (file.Exists())
					{
						try
						{
							stream = new JFileInputStream(file);
						}
						catch (FileNotFoundException)
						{
						}
					}
				}
				else
				{
					stream = _AP_this.GetServletContext().GetResourceAsStream(name);
				}
				return stream;
			}
			virtual public AwpxContainerInfo GetContainerInfo()
			{
				return AwpxContainerInfo.GetContainerInfo(_AP_this.GetServletContext().GetServerInfo());
			}
			virtual public bool IsDevelopmentMode()
			{
				return AwpxFrameworkUtils.IsDevelopmentMode();
			}
		}
		/// <summary>
		/// Lock object that serializes Init and Destroy against each other, because Driver and
		/// Destroyed are static and shared by every servlet instance.
		/// </summary>
		private static System.Object DriverGuard;
		private static PageRequestDriver Driver;
		
		/// <summary>
		/// Once this is true, the driver is never recreated, and both Init and ProcessRequest throw
		/// HttpException.
		/// </summary>
		private static bool Destroyed;
		
		public override void  Init()
		{
			/* BEGIN LOGGING */
			Logger log = AwpxLoggerUtil.GetLifecycleLogger();
			log.Entering(GetType().FullName, "init()");
			/* END LOGGING */
			try
			{
				try
				{
					lock (DriverGuard)
					{
						// Checked first so a destroyed servlet is never revived. The HttpException
						// thrown here is caught below, logged and wrapped in another
						// HttpException.
						if (Destroyed)
						{
							throw new HttpException("Cannot init a destroyed DriverServlet");
						}
						// The first Init creates and initializes the driver. Later calls, from
						// this instance or another, reuse it.
						if (Driver == null)
						{
							Log("Initializing page request driver");
							Driver = new PageRequestDriver();
							Driver.SetRequestDriverContext(new DriverServletContext(this));
							Driver.Init();
						}
					}
				}
				catch (System.Exception e)
				{
					
					/* BEGIN EXCEPTION LOGGING */
					AwpxLoggerUtil.LogThrown(log, "Exception during init()", e);
					// Any failure, including the HttpException above, is logged and rethrown
					// inside an HttpException that carries the original as its inner exception.
					System.Exception ems = new HttpException("eProxy error", e);
					if (ems != e)
						throw ems;
					throw;
					/* END EXCEPTION LOGGING */
					
				}
			}
			finally
			{
				/* BEGIN LOGGING */
				log.Exiting(GetType().FullName, "init()");
				/* END LOGGING */
			}
		}
		public override void  Destroy()
		{
			/* BEGIN LOGGING */
			Logger log = AwpxLoggerUtil.GetLifecycleLogger();
			log.Entering(GetType().FullName, "destroy()");
			/* END LOGGING */
			try
			{
				try
				{
					// Failures while destroying are logged and swallowed, so Destroy itself does
					// not throw.
					lock (DriverGuard)
					{
						// Destroyed is set only when a driver exists, so a Destroy before any Init
						// leaves later Init calls free to create one.
						if (Driver != null)
						{
							Driver.Destroy();
							Destroyed = true;
						}
					}
				}
				catch (System.Exception e)
				{
					
					/* BEGIN EXCEPTION LOGGING */
					AwpxLoggerUtil.LogThrown(log, "Exception during destroy()", e);
					/* END EXCEPTION LOGGING */
					
				}
			}
			finally
			{
				/* BEGIN LOGGING */
				log.Exiting(GetType().FullName, "destroy()");
				/* END LOGGING */
			}
		}
		protected override void  DoPost(IJHttpServletRequest request, IJHttpServletResponse response)
		{
			/* BEGIN LOGGING */
			Logger log = AwpxLoggerUtil.GetRequestLogger("com.brilerix");
			log.Entering(GetType().FullName, "doPost()");
			/* END LOGGING */
			try
			{
				// GET and POST share one processing path; past this point the HTTP method makes no
				// difference.
				ProcessRequest(request, response);
			}
			finally
			{
				/* BEGIN LOGGING */
				log.Exiting(GetType().FullName, "doPost()");
				/* END LOGGING */
			}
		}
		protected override void  DoGet(IJHttpServletRequest request, IJHttpServletResponse response)
		{
			/* BEGIN LOGGING */
			Logger log = AwpxLoggerUtil.GetRequestLogger("com.brilerix");
			log.Entering(GetType().FullName, "doGet()");
			/* END LOGGING */
			try
			{
				ProcessRequest(request, response);
			}
			finally
			{
				/* BEGIN LOGGING */
				log.Exiting(GetType().FullName, "doGet()");
				/* END LOGGING */
			}
		}
		private void  ProcessRequest(IJHttpServletRequest request, IJHttpServletResponse response)
		{
			/* BEGIN LOGGING */
			Logger log = AwpxLoggerUtil.GetRequestLogger("com.brilerix");
			log.Entering(GetType().FullName, "processRequest()");
			/* END LOGGING */
			JHttpSession session;
			// This HttpException is thrown before the try block, so it escapes without being
			// logged or wrapped.
			if (Destroyed)
			{
				throw new HttpException("Destroyed DriverServlet cannot process request");
			}
			try
			{
				try
				{
					// Ensure the session is initialized before the driver servlet is
					// created.  This causes sessions to be created without cookies for
					// non-browser clients.
					session = request.GetSession(true);
					HttpRequestContext httpCtx;
					// The context bundles the shared driver, this servlet, and the request and
					// response for the single ServiceRequest call.
					httpCtx = new HttpRequestContext(Driver, this, request, response);
					
					log.Finest("DriverServlet.processRequest(): Full Url[" + Support.ToString((System.Object) httpCtx.GetFullUrl()) + "]");
					Driver.ServiceRequest(httpCtx);
				}
				catch (System.Exception e)
				{
					
					/* BEGIN EXCEPTION LOGGING */
					if (!(e is ThreadAbortException))
					{
						// Reached only for exceptions other than ThreadAbortException. That
						// exception skips logging and wrapping and is rethrown as it is, because
						// ASP.NET raises it to end a request early.
						AwpxLoggerUtil.LogThrown(log, "Exception during processRequest()", e);
						System.Exception ems = new HttpException("eProxy error", e);
						if (ems != e)
							throw ems;
					}
					throw;
					/* END EXCEPTION LOGGING */
					
				}
			}
			finally
			{
				/* BEGIN LOGGING */
				log.Exiting(GetType().FullName, "processRequest()");
				/* END LOGGING */
			}
		}
		/// <summary>
		/// Static initialization makes the driver, guard and flag shared by every instance of the
		/// servlet rather than held per instance.
		/// </summary>
		static DriverServlet()
		{
			DriverGuard = new System.Object();
			Driver = null;
			Destroyed = false;
		}
	}
}
// NAMESPACE
