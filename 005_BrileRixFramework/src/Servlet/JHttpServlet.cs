/*
 * Adapts ASP.NET's IHttpHandler to a servlet-style class: each request is wrapped in
 * JHttpServletRequest and JHttpServletResponse and routed to DoGet or DoPost, which subclasses
 * override. The servlet context is created lazily, and creating it is what runs Init. Log writes
 * through that context and is dropped while the context does not exist yet.
 */
using System;
using System.Web;
using System.Web.SessionState;

namespace BrileRix.Framework.Servlet
{
public class JHttpServlet : JGenericServlet, IHttpHandler, IRequiresSessionState
    {
		private JServletContext jsc = null;
		
		public JHttpServlet () 
		{
		}

		public void ProcessRequest(HttpContext context)
		{
			// The first request creates the context, which also runs Init; requests arriving with
			// it wait until Init is done.
			lock (this)
				if (jsc == null) 
					GetServletContext();
		
            JHttpServletRequest request = new JHttpServletRequest(
				context.Request, context.ApplicationInstance);
			JHttpServletResponse response = new JHttpServletResponse(
				context.Response, context.ApplicationInstance);
      
            // The method comparison is exact and case-sensitive; any other method, such as HEAD or
            // PUT, returns without calling either handler.
            if (context.Request.HttpMethod == "GET")
            {
                this.DoGet(request, response);
            }
            else if (context.Request.HttpMethod == "POST")
            {
                this.DoPost(request, response);
            }
		}

        public bool IsReusable
        {
            get
            {
                // Returning true lets ASP.NET reuse this one instance for further requests, so
                // subclass state persists across requests.
                return true;
            }
        }

        public override void Init() 
        {
        }

        public override void Destroy()
        {
        }

        protected virtual void DoGet(IJHttpServletRequest req, IJHttpServletResponse resp) 
        {
        }

        protected virtual void DoPost(IJHttpServletRequest req, IJHttpServletResponse resp) 
        {
        }

        public override void Log(string msg) 
        {
            if (jsc != null)
                jsc.Log(msg);
        }

        public override void Log(string msg, Exception ex) 
        {
            if (jsc != null)
            {
                jsc.Log(msg);
                // The message and the stack trace go out as separate log entries after msg; a null
                // ex would throw here.
                jsc.Log(ex.Message);
                jsc.Log(ex.StackTrace);
            }
        }

        public override JServletContext GetServletContext()
        {
            if (jsc == null) 
            {
                // Any caller, not only ProcessRequest, triggers creation and Init here, and the
                // log line is written before Init runs.
                jsc = new JServletContext();
				jsc.Log("JServletContext Instantiated");
                Init();
            }
            return jsc;
        }

        public override JServletConfig GetServletConfig()
        {
            return null;
        }
    }
}
