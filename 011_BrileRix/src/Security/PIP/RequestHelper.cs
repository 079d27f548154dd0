/*
 * Pulls three things out of a framework Context: the caller's identity, the underlying HTTP
 * servlet request, and the full request URL. The two context lookups walk from Context to
 * RequestMessage and return null at the first missing link, logging why at FINEST. Building the
 * URL goes through one RequestURLGetter. It is chosen on the first call by probing that request's
 * type with reflection, then kept in a static field and reused for every later request, whatever
 * its type. One getter asks the request for its URL directly; the other rebuilds it from scheme,
 * host, port and URI.
 */
using System;
using System.Text;
using System.Reflection;

using BrileRix.AgentNS;

using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http.Servlet;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Servlet;

using BrileRix.Framework.Lang;

namespace BrileRix.Security.PIP
{
    public class RequestHelper
    {
        private static TextManager Errors = Package.Errors;
        /// <summary>
        /// Guards the one-time choice of UrlGetter in GetRequestURL.
        /// </summary>
        private static object LOCK = new object();
        /// <summary>
        /// Shared by all callers once set; null means no getter has been chosen yet.
        /// </summary>
        private static RequestURLGetter UrlGetter = null;
        private static readonly string REQ_URL_GETTER_22_CLASS = "com.brilerix.security.pip" + "RequestHelper.RequestURLGetter_Servlet2_3";
        private static readonly string REQ_URL_GETTER_23_CLASS = "com.brilerix.security.pip" + "RequestHelper.RequestURLGetter_Builtin";

        public RequestHelper()
        {
        }

        public static RequestIdentity GetRequestIdentity(Context ctx, Logger logger)
        {
            // Logging needs both a logger and the message table, so a null logger only silences
            // the diagnostics and the returned value is the same either way.
            bool canLog = logger != null && Errors != null;
            RequestIdentity identity = null;
            if (ctx == null)
            {
                if (canLog)
                {
                    logger.Log(Level.FINEST, Errors.GetText("null-context", "getRequestIdentity"));
                }
            }
            else
            {
                RequestMessage request = ctx.GetRequestMessage();
                if (request == null)
                {
                    if (canLog)
                    {
                        logger.Log(Level.FINEST, Errors.GetText("no-request-message", "getRequestIdentity"));
                    }
                }
                else
                {
                    identity = request.GetRequestIdentity();
                }
            }
            return identity;
        }

        /// <summary>
        /// Returns null unless the context carries a ServletRequestMessage; any other message type
        /// is logged and treated like a missing request.
        /// </summary>
        public static IJHttpServletRequest GetHttpServletRequest(Context ctx, Logger logger)
        {
            bool canLog = logger != null && Errors != null;
            IJHttpServletRequest httpRequest = null;
            if (ctx == null)
            {
                if (canLog)
                {
                    logger.Log(Level.FINEST, Errors.GetText("null-context", "getHttpServletRequest"));
                }
            }
            else
            {
                RequestMessage request = ctx.GetRequestMessage();
                if (request == null)
                {
                    if (canLog)
                    {
                        logger.Log(Level.FINEST, Errors.GetText("no-request-message", "getHttpServletRequest"));
                    }
                }
                else if (!(request is ServletRequestMessage))
                {
                    if (canLog)
                    {
                        logger.Log(Level.FINEST, Errors.GetText("request-not-ServletRequestMessage"));
                    }
                }
                else
                {
                    httpRequest = ((ServletRequestMessage)request).GetHttpServletRequest();
                }
            }
            return httpRequest;
        }

        public static StringBuilder GetRequestURL(IJHttpServletRequest hreq)
        {
            // Double-checked: the unlocked test skips the lock after the first call, and the
            // second test inside the lock stops two threads that both passed the first test from
            // each building a getter.
            if (UrlGetter == null)
            {
                lock (LOCK)
                {
                    if (UrlGetter == null)
                    {
                        string getterClass = null;
                        try
                        {
                            // Probes the concrete request type for a public, parameterless
                            // getRequestURL, ignoring case; if this throws, including when hreq is
                            // null on the first call, the other class name is chosen.
                            Type requestType = hreq.GetType();
                            ReflectionSupport.GetMethod(requestType, "getRequestURL",
                                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public,
                                (Binder)null, CallingConventions.Any, new Type[0], (ParameterModifier[])null);
                            getterClass = REQ_URL_GETTER_23_CLASS;
                        }
                        catch (Exception)
                        {
                            getterClass = REQ_URL_GETTER_22_CLASS;
                        }
                        // Loads the chosen class by name and calls its parameterless constructor;
                        // any failure in loading, constructing or casting falls back to the
                        // built-in getter, so UrlGetter is not left null here.
                        try
                        {
                            Type getterType = ReflectionSupport.ClassForName(getterClass);
                            ConstructorInfo constructor = ReflectionSupport.GetConstructor(getterType, new Type[0]);
                            UrlGetter = (RequestURLGetter)constructor.Invoke(new object[0]);
                        }
                        catch (Exception)
                        {
                            UrlGetter = new RequestURLGetter_Builtin();
                        }
                    }
                }
            }
            // Every call after the first reuses the getter picked for the first request's type.
            return UrlGetter.GetRequestURL(hreq);
        }

        internal class RequestURLGetter_Builtin : RequestURLGetter
        {
            internal RequestURLGetter_Builtin()
            {
            }

            public virtual StringBuilder GetRequestURL(IJHttpServletRequest hreq)
            {
                StringBuilder url = new StringBuilder();
                string scheme = ((IJServletRequest)hreq).GetScheme();
                int port = ((IJServletRequest)hreq).GetServerPort();
                if (port < 0)
                {
                    port = 80;
                    if (scheme.Equals("https"))
                    {
                        port = 443;
                    }
                }
                url.Append(scheme);
                url.Append("://");
                url.Append(((IJServletRequest)hreq).GetServerName());
                if ((scheme.Equals("http") && port != 80) || (scheme.Equals("https") && port != 443))
                {
                    url.Append(':');
                    url.Append(port);
                }
                url.Append(hreq.GetRequestURI());
                return url;
            }
        }
    }

    internal class RequestURLGetter_Servlet2_3 : RequestURLGetter
    {
        internal RequestURLGetter_Servlet2_3()
        {
        }

        /// <summary>
        /// Hands the work to the request's own GetRequestURL and returns that builder as it comes.
        /// </summary>
        public virtual StringBuilder GetRequestURL(IJHttpServletRequest hreq)
        {
            return hreq.GetRequestURL();
        }
    }
}
