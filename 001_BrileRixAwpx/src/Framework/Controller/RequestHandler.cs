/*
 * Runs one web request through a tree of page handlers and writes the result or an error page.
 * Execute sets up tracing, may answer with a diagnostic info page, rejects truncated forms and
 * links or unknown modules, then gets the root handler from the session or creates a new one. It
 * then runs the lifecycle phases; the first phase that returns a forward skips the phases after
 * it. Phases that cover the whole tree go through Traverse with a small Traverser object, which
 * visits children before their parent. Failures go to PerformException, which forwards to the
 * configured exception page handler or writes an HTML error page itself; onExit and destroy run in
 * finally blocks.
 */
using System;
using System.Threading;
using System.Text;
using System.Web;

using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using Log = BrileRix.Awpx.Utils.AwpxLoggerUtil;

namespace BrileRix.Awpx.Framework.Controller
{
	/// <summary>
	/// Holds the driver and context given to the constructor, plus the root handler that
	/// ExtractRootPageHandler sets and Execute then reads.
	/// </summary>
	public sealed class RequestHandler
	{
		//
		// Protected Data
		//

		private PageRequestDriver Driver;
		/// <summary>
		/// Source of parameters, session and request attributes, trace and response; nearly every
		/// method here reads it.
		/// </summary>
		private RequestContext Context;
		/// <summary>
		/// Null until ExtractRootPageHandler sets it, and still null when the page config has no
		/// implementation class, which sends Execute down the tag-engine render path.
		/// </summary>
		private AwpxPageHandler RootPageHandler;
		/// <summary>
		/// Used by LogException and by the onExit and destroy traversers, which log failures
		/// instead of rethrowing them.
		/// </summary>
		private Logger Logger;

		//
		// Public Methods
		//

		public RequestHandler(PageRequestDriver driver, RequestContext context)
		{
			this.Driver = driver;
			this.Context = context;
			// The logger is chosen by the application id of this request's context.
			this.Logger = AwpxLoggerUtil.GetRequestLogger(context.GetApplicationId());
		}

		//
		// Protected Methods
		//

		protected internal string GetRootPageHandlerAttributeName(Type pageHandlerImplClass)
		{
			// The session key is the implementation type's full name, so the session has one slot
			// per handler class.
			return pageHandlerImplClass.FullName;
		}

		/// <summary>
		/// Reuses the session's handler for this class and calls RestorePageSession on it, or
		/// creates a new handler named "root" through the factory and calls PerformInit; only new
		/// handlers get PerformInit.
		/// </summary>
		protected internal void ExtractRootPageHandler(PageConfig pageConfig)
		{
			// With no config or no implementation class the root handler is null, and Execute then
			// renders through the tag engine.
			if (pageConfig == null || pageConfig.GetImplClass() == null)
			{
				this.RootPageHandler = null;
			}
			else
			{
				Type pageHandlerImplClass = pageConfig.GetImplClass();
				String handlerPath = GetRootPageHandlerAttributeName(pageHandlerImplClass);

				AwpxPageHandler pageHandler = (AwpxPageHandler) Context.GetSessionAttribute(handlerPath);

				if (pageHandler == null)
				{
					pageHandler = Driver.GetPageHandlerFactory().Instance(Context, "root", pageHandlerImplClass);

					pageHandler.PerformInit();
				}
				else
				{
					pageHandler.RestorePageSession();
				}

				// Place it in the request as well to allow it to be located via the AwpxServletRequestContext.getRequestedRootPageHandler()
				Context.SetRequestedRootPageHandler(pageHandler);

				this.RootPageHandler = pageHandler;
			}
		}

		/// <summary>
		/// The order matters: tracing is switched on first so later steps can record, and the info
		/// pages and invalid-request checks each end the request early when they return true.
		/// </summary>
		public void Execute()
		{
			// The awpxTrace parameter turns tracing on whatever its value; only its presence is
			// tested.
			if (Driver.GetTraceDefault() || Context.GetParameter("awpxTrace") != null)
				Context.SetTrace();

			if (Context.IsTrace())
				Context.GetTrace().Add("pageRequestDriver", "Start processing request");

			// Application info is checked before the module check, so it can still be shown when
			// the module id does not resolve.
			if (ExecuteSpecialProcessing())
				return;

			if (CheckInvalidRequests())
				return;

			String moduleName = Context.GetModuleId();
			String pageUrl = Context.GetApplicationRelativeUrl();
			// The config is found by module id and application-relative URL; a null result is
			// allowed and means no root handler.
			PageConfig pageConfig = Driver.GetApplicationConfig().GetPageConfig(moduleName, pageUrl);

			// This throw is outside every catch in this method, so it reaches the caller instead
			// of producing an error page.
			if (pageConfig != null && !pageConfig.IsRoot())
			{
				throw new AwpxException("Cannot specify root page handler that is not specified as root in it's configuration");
			}

			if (Context.IsTrace())
				Context.GetTrace().Add("pageRequestDriver", "Page Url: " + pageUrl);

			// The outer finally makes sure any root handler obtained below is destroyed, even
			// after an error or an early return.
			try
			{
				// Create the Page Handler if Needed
				try
				{
					// If extraction throws, RootPageHandler keeps its earlier value, null for a
					// fresh instance, so the error page is written without a handler and no
					// destroy runs.
					ExtractRootPageHandler(pageConfig);
				}
				catch (Exception t)
				{
					PerformException(RootPageHandler, t);
					return;
				}

				if (RootPageHandler != null)
				{
					if (Context.IsTrace())
						Context.GetTrace().Add("pageRequestDriver", "Invoking Module: " + moduleName + " Page Handler: " + RootPageHandler);

					// The handler info page ends the request before any lifecycle phase; destroy
					// still runs in the outer finally.
					if (ShowPageHandlerInfo(Context, RootPageHandler))
						return;

					try
					{
						// Execute the Lifecycle
						//
						// 1. onEnter (from parent to root)
						// 2. setFromRequest (fields), paramHandlers (action parameters)
						// 3. validate (from leaf to root)
						// 4. action (submit, default)
						// 5. render (render)
						// ExecuteOnExit (from leaf to root)

						AwpxForward forward = null;
						// Tells onExit whether the lifecycle failed.
						bool onError = false;

						try
						{
							// Lifecycle Step 1 - onEnter

							if (forward == null)
								forward = ExecuteOnEnter(RootPageHandler);

							// Lifecycle Step 2

							IJMap errors = null;

							// Param handlers run even when setFromRequest reported field errors;
							// those errors are passed on to validate as a map keyed by handler
							// path.
							if (forward == null)
							{
								// Page Handler - Setup data from request to the page handler
								errors = ExecuteSetFromRequest(RootPageHandler);
								forward = ExecuteParamHandlers(RootPageHandler);
							}

							// Lifecycle Step 3

							if (forward == null)
								forward = ExecuteValidate(RootPageHandler, errors);

							// Lifecycle Step 4

							if (forward == null)
								forward = ExecuteAction(RootPageHandler);

							// Lifecycle Step 5

							if (forward == null || (forward is PageHandlerBase.ForwardToRender))
								PerformRender(RootPageHandler);
						}
						catch (Exception t)
						{
							// A thread abort does not count as a failure for onExit; throw keeps
							// the original stack trace.
							onError = !(t is ThreadAbortException);
							throw;
						}
						finally
						{
							// onExit covers the whole tree whether the phases finished, forwarded
							// or threw, so the handlers have exited before any forward below is
							// performed.
							ExecuteOnExit(RootPageHandler, onError);
						}

						// ForwardToRender means the page was already rendered in step 5, so only
						// other forwards are dispatched or redirected.
						if ((forward != null) && !(forward is PageHandlerBase.ForwardToRender))
							PerformForward(forward);
					}
					catch (Exception t)
					{
						// A thread abort gets no error page; every other exception, including one
						// thrown from PerformForward, does.
						if (!(t is ThreadAbortException))
							PerformException(RootPageHandler, t);
					}
					finally
					{
						// The handler may be taken from the session again by a later request, so
						// its link to this request's context is cleared with null.
						RootPageHandler.SetRequestContext(null);
					}
				}
				else
				{
					// With no root handler, the page is rendered by the tag engine and any failure
					// is reported without a handler.
					try
					{
						PerformRender(null);
					}
					catch (Exception t)
					{
						PerformException(null, t);
					}
				}
			}
			finally
			{
				// DestroyTraverser skips handlers that report they are not initialized.
				if (RootPageHandler != null)
					ExecuteDestroy(RootPageHandler);
			}
		}

		/// <summary>
		/// Runs the three checks in order, so the first one that throws decides the error page;
		/// returns true once that page is written.
		/// </summary>
		private bool CheckInvalidRequests()
		{
			try
			{
				CheckPartialFormSubmission();
				CheckPartialLink();
				CheckMissingModule();
			}
			catch (Exception t)
			{
				PerformException(null, t);
				return true;
			}

			return false;
		}

		/// <summary>
		/// A form that sends ~action but not ~vs is treated as cut short; raw parameters are read
		/// for both markers.
		/// </summary>
		private void CheckPartialFormSubmission()
		{
			if (Context.GetRawParameter("~action") != null)
			{
				if (Context.GetRawParameter("~vs") == null)
				{
					String message =
						"The form submission had a start of form (~action) " +
						"parameter, but no end of form (~vs) parameter.  " +
						"This most likely occurred because the form was submitted before it was " +
						"completely rendered.";
					throw new AwpxException(message);
				}
			}
		}

		/// <summary>
		/// The same marker pairing as for forms, with ~sol and ~eol on a link.
		/// </summary>
		private void CheckPartialLink()
		{
			if (Context.GetRawParameter("~sol") != null)
			{
				if (Context.GetRawParameter("~eol") == null)
				{
					String message =
						"The given URL had a start of link (~sol) " +
						"parameter, but no end of link (~eol) parameter.  " +
						"This most likely occurred because the HTTP GET request was truncated";
					throw new AwpxException(message);
				}
			}
		}

		/// <summary>
		/// A null module id also counts as missing, because GetModule returns null without a
		/// lookup; the message lists the module ids that are known.
		/// </summary>
		private void CheckMissingModule()
		{
			ModuleBase module = GetModule(Context);
			if (module == null)
			{
				String message =
					"The module [" + Context.GetModuleId() + "] refered in the RequestURI was not found in the modulePool";

				message += "\nThe modulePool contains the modules: " + Driver.GetApplication().GetModuleIdsAsString();

				throw new AwpxException(message);
			}
		}

		/// <summary>
		/// Returns true when an application or module info page was sent; module info is tried only
		/// when the module resolves.
		/// </summary>
		private bool ExecuteSpecialProcessing()
		{
			// Special Processing

			if (ShowApplicationInfo(Context))
				return true;

			// ** Display Module Info

			ModuleBase module = GetModule(Context);
			if ((module != null) && ShowModuleInfo(Context, module))
				return true;

			return false;
		}

		/// <summary>
		/// Applies one lifecycle phase to a single handler; a non-null forward stops the traversal.
		/// </summary>
		internal interface Traverser
		{
			AwpxForward Perform(AwpxPageHandler pageHandler);
		}

		internal class OnEnterTraverser : Traverser
		{
			private RequestHandler owner;

			internal OnEnterTraverser(RequestHandler owner)
			{
				this.owner = owner;
			}

			public virtual AwpxForward Perform(AwpxPageHandler pageHandler)
			{
				return pageHandler.OnEnter();
			}
		}

		/// <summary>
		/// For each registered input name, reads the matching request parameter and runs its param
		/// handler.
		/// </summary>
		internal class ParamHandlerTraverser : Traverser
		{
			private RequestHandler owner;

			internal ParamHandlerTraverser(RequestHandler owner)
			{
				this.owner = owner;
			}

			public virtual AwpxForward Perform(AwpxPageHandler pageHandler)
			{
				String[] inputNames = pageHandler.GetPageHandlerDefinition().GetRegisteredParamHandlerInputNames();

				for (int index = 0; index < inputNames.Length; index++)
				{
					String inputName = inputNames[index];
					String parameterName = inputName;

					// Names beginning with "this." are encoded against this handler before the
					// lookup; all other names are used as they are.
					if (inputName.StartsWith("this."))
						parameterName = AwpxHtmlUtils.EncodeBinding(pageHandler, inputName);

					// The event gets the parameter value, null when the request lacks it, together
					// with the unencoded input name.
					AwpxParamHandlerEvent ev = new AwpxParamHandlerEvent(pageHandler, owner.Context.GetParameter(parameterName), inputName);
					// The result is used without a null check, so each registered input name is
					// expected to have a param handler.
					EventHandler eventHandler = pageHandler.GetPageHandlerDefinition().FindParamHandler(inputName);

					if (owner.Context.IsTrace())
						owner.Context.GetTrace().AddParamHandler(eventHandler, ev);

					AwpxForward forward = eventHandler.Execute(pageHandler, ev);
					// The first non-null forward ends this handler's loop and, through Traverse,
					// the whole phase.
					if (forward != null)
						return forward;
				}

				return null;
			}
		}

		internal class ValidateTraverser : Traverser
		{
			private IJMap errors;
			private RequestHandler owner;

			internal ValidateTraverser(RequestHandler owner, IJMap errors)
			{
				this.owner = owner;
				this.errors = errors;
			}

			public virtual AwpxForward Perform(AwpxPageHandler pageHandler)
			{
				// Gets this handler's errors by its handler path from the setFromRequest map; a
				// handler with no entry receives null.
				AwpxErrors pageErrors = (AwpxErrors) errors.Get(pageHandler.GetHandlerPath());
				return pageHandler.Validate(pageErrors);
			}
		}

		/// <summary>
		/// Failures are logged, not rethrown, and the result is always null, so every handler in
		/// the tree gets OnExit.
		/// </summary>
		internal class OnExitTraverser : Traverser
		{
			private bool onError;
			private RequestHandler owner;

			internal OnExitTraverser(RequestHandler owner, bool onError)
			{
				this.owner = owner;
				this.onError = onError;
			}

			public virtual AwpxForward Perform(AwpxPageHandler pageHandler)
			{
				try
				{
					pageHandler.OnExit(onError);
				}
				catch (Exception t)
				{
					if (t is ThreadAbortException)
						throw;

					Log.LogThrown(owner.Logger, pageHandler.GetHandlerPath() + ".onExit()", t);
				}

				return null;
			}
		}

		internal class DestroyTraverser : Traverser
		{
			private RequestHandler owner;

			internal DestroyTraverser(RequestHandler owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Only initialized handlers are destroyed; failures are logged like in onExit so the
			/// rest of the tree is still destroyed.
			/// </summary>
			public virtual AwpxForward Perform(AwpxPageHandler pageHandler)
			{
				if (pageHandler.IsInitialized())
				{
					try
					{
						pageHandler.Destroy();
					}
					catch (Exception t)
					{
						if (t is ThreadAbortException)
							throw;

						Log.LogThrown(owner.Logger, pageHandler.GetHandlerPath() + ".destroy()", t);
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Depth-first, children in iterator order before the handler itself. For a root with
		/// children A and B, where A has child A1, the order is A1, A, B, root. The first non-null
		/// forward returns at once and skips the rest, root included.
		/// </summary>
		private AwpxForward Traverse(AwpxPageHandler pageHandler, String trace, Traverser traverser)
		{
			IJIterator iterator = pageHandler.GetChildren().Iterator();

			while (iterator.HasNext())
			{
				AwpxPageHandler childPageHandler = (AwpxPageHandler) iterator.Next();

				AwpxForward forward = Traverse(childPageHandler, trace, traverser);
				if (forward != null)
					return forward;
			}

			try
			{
				return traverser.Perform(pageHandler);
			}
			catch (Exception t)
			{
				AwpxException translated = TranslateException(trace, t);
				// When translation gives back the same object, throw keeps the original stack;
				// otherwise the translated exception is thrown.
				if (translated == t)
				{
					throw;
				}
				else
				{
					throw translated;
				}
			}
		}

		/// <summary>
		/// Thread aborts are rethrown instead of translated; any other exception is recorded in the
		/// trace under the phase name before AwpxFrameworkUtils converts it.
		/// </summary>
		private AwpxException TranslateException(String trace, Exception t)
		{
			if (t is ThreadAbortException)
				throw (ThreadAbortException) t;

			if (Context.IsTrace())
				Context.GetTrace().Add(trace, t);

			return AwpxFrameworkUtils.TranslateException(t);
		}

		private AwpxForward ExecuteOnEnter(AwpxPageHandler rootPageHandler)
		{
			if (Context.IsTrace())
				Context.GetTrace().Add("onEnter", "ENTRY");

			try
			{
				return Traverse(rootPageHandler, "onEnter", new OnEnterTraverser(this));
			}
			finally
			{
				if (Context.IsTrace())
					Context.GetTrace().Add("onEnter", "EXIT");
			}
		}

		/// <summary>
		/// Called on the root only, not through Traverse; the root's SetFromRequest returns the
		/// error map that validate later uses.
		/// </summary>
		private IJMap ExecuteSetFromRequest(AwpxPageHandler rootPageHandler)
		{
			if (Context.IsTrace())
				Context.GetTrace().Add("setFromRequest", "ENTRY");

			try
			{
				return rootPageHandler.SetFromRequest();
			}
			catch (Exception t)
			{
				AwpxException translated = TranslateException("setFromRequestError", t);
				if (translated == t)
				{
					throw;
				}
				else
				{
					throw translated;
				}
			}
			finally
			{
				if (Context.IsTrace())
					Context.GetTrace().Add("setFromRequest", "EXIT");
			}
		}

		private AwpxForward ExecuteParamHandlers(AwpxPageHandler rootPageHandler)
		{
			if (Context.IsTrace())
				Context.GetTrace().Add("paramHandler", "ENTRY");

			try
			{
				return Traverse(rootPageHandler, "paramHandler", new ParamHandlerTraverser(this));
			}
			finally
			{
				if (Context.IsTrace())
					Context.GetTrace().Add("paramHandler", "EXIT");
			}
		}

		private AwpxForward ExecuteValidate(AwpxPageHandler rootPageHandler, IJMap errors)
		{
			if (Context.IsTrace())
				Context.GetTrace().Add("validate", "ENTRY");

			try
			{
				return Traverse(rootPageHandler, "validate", new ValidateTraverser(this, errors));
			}
			finally
			{
				if (Context.IsTrace())
					Context.GetTrace().Add("validate", "EXIT");
			}
		}

		/// <summary>
		/// Runs only on postback. The action handler path is resolved from the root, and null is
		/// returned for other requests.
		/// </summary>
		private AwpxForward ExecuteAction(AwpxPageHandler rootPageHandler)
		{
			if (Context.IsPostBack())
			{
				// Process the requested Action (Find the Page Handler Method)
				String action = Context.GetAction();
				String actionHandlerPath = Context.GetActionHandlerPath();
				AwpxPageHandler actionPageHandler = rootPageHandler.GetPageHandlerFromPath(actionHandlerPath);

				if (actionPageHandler != null)
				{
					AwpxForward forward = null;

					// A registered submit handler for the action wins; otherwise the handler's
					// DefaultHandler runs.
					EventHandler eventHandler = actionPageHandler.GetPageHandlerDefinition().FindSubmitHandler(action);
					if (eventHandler != null)
					{
						AwpxSubmitHandlerEvent ev = new AwpxSubmitHandlerEvent(Context, actionPageHandler);
						if (Context.IsTrace())
							Context.GetTrace().AddSubmitHandler(eventHandler, ev);

						try
						{
							forward = eventHandler.Execute(actionPageHandler, ev);
							// Marked as consumed only after the submit handler returns without
							// throwing.
							Context.SetActionConsumed(true);
						}
						catch (Exception t)
						{
							AwpxException translated = TranslateException("submitHandler", t);
							if (translated == t)
							{
								throw;
							}
							else
							{
								throw translated;
							}
						}
					}
					else
					{
						// Executes the default handler
						if (Context.IsTrace())
							Context.GetTrace().AddDefaultHandler("ENTRY");

						try
						{
							forward = actionPageHandler.DefaultHandler();
						}
						catch (Exception t)
						{
							AwpxException translated = TranslateException("defaultHandler", t);
							if (translated == t)
							{
								throw;
							}
							else
							{
								throw translated;
							}
						}
					}

					// The default handler must mark the action consumed itself; if it does not,
					// the request fails here.
					if (!Context.IsActionConsumed())
						throw new AwpxException("Page handler '" + actionHandlerPath + "' did not consume the action '" + action + "'");

					return forward;
				}
				else
					throw new AwpxException("Page handler '" + actionHandlerPath + "' to handle action '" + action + "' does not exist");
			}

			return null;
		}

		private void ExecuteOnExit(AwpxPageHandler rootPageHandler, bool onError)
		{
			if (Context.IsTrace())
				Context.GetTrace().Add("onExit", onError);

			Traverse(rootPageHandler, "onExit", new OnExitTraverser(this, onError));

			if (Context.IsTrace())
				Context.GetTrace().Add("onExit", "EXIT");
		}

		private void ExecuteDestroy(AwpxPageHandler rootPageHandler)
		{
			if (Context.IsTrace())
				Context.GetTrace().Add("destroy");

			Traverse(rootPageHandler, "destroy", new DestroyTraverser(this));

			if (Context.IsTrace())
				Context.GetTrace().Add("onExit", "EXIT");
		}

		/// <summary>
		/// PreRender runs before Render on the root; with no root, the tag engine processes the
		/// full URL, which needs the context to be an AwpxRequestContext.
		/// </summary>
		private void PerformRender(AwpxPageHandler rootPageHandler)
		{
			if (Context.IsTrace())
				Context.GetTrace().Add("render", "ENTRY");

			try
			{
				if (rootPageHandler != null)
				{
					rootPageHandler.PreRender();
					rootPageHandler.Render();
				}
				else
				{
					Driver.GetTagEngine().ProcessPage((AwpxRequestContext) Context, Context.GetFullUrl());
				}
			}
			finally
			{
				if (Context.IsTrace())
					Context.GetTrace().Add("render", "EXIT");
			}
		}

		/// <summary>
		/// A redirect sends the full forward URL. A dispatch uses the URL with the application path
		/// cut off: application path "/app" and forward URL "/app/orders/list" give "/orders/list".
		/// </summary>
		private void PerformForward(AwpxForward forward)
		{
			String fullUrl = forward.GetForwardUrl();

			if (forward.IsRedirect())
			{
				if (Context.IsTrace())
					Context.GetTrace().Add(forward, "Performing redirect: Url[" + forward.GetUrl() + "] ForwardUrl[" + fullUrl + "]");

				Context.GetResponse().SendRedirect(fullUrl);
			}
			else
			{
				String appRelUrl = fullUrl.Substring(Context.GetApplicationPath().Length);

				if (Context.IsTrace())
					Context.GetTrace().Add(forward, "Performing forward: Url[" + forward.GetUrl() + "] AppRelUrl[" + appRelUrl + "]");

				Context.GetResponse().Dispatch(appRelUrl, false /*We want the view to handle this exception*/, forward.IsRequestPreserved());
			}
		}

		/// <summary>
		/// The "exception" request attribute shows whether an exception is already being handled,
		/// so only the first failure forwards to the exception page handler. A later failure, or a
		/// failed forward, falls through to the HTML page written here.
		/// </summary>
		private void PerformException(AwpxPageHandler rootPageHandler, Exception t)
		{
			LogException(rootPageHandler, t);

			Exception errorExceptionDuringExceptionProcessing = null;
			AwpxForward errorForward = null;

			Type exceptionPageHandlerClass = Driver.GetApplicationConfig().GetExceptionPageHandler();
			// Read before it is overwritten with the current exception on the next line.
			Exception errorT = (Exception) Context.GetRequestAttribute("exception");

			Context.SetRequestAttribute("exception", t);

			if (exceptionPageHandlerClass != null && errorT == null)
			{
				PageHandlerDefinition definition = Driver.GetPageHandlerFactory().GetDefinition(Context, exceptionPageHandlerClass);
				errorForward = new PageHandlerBase.ForwardToPageHandler(Context, definition, false);

				try
				{
					if (Context.IsTrace())
						Context.GetTrace().Add(errorForward, "Forwarding to application exception forward");

					PerformForward(errorForward);

					// A successful forward to the exception page ends handling without writing the
					// HTML page.
					return;
				}
				catch (Exception t2)
				{
					// A thread abort during the forward ends handling with no HTML page.
					if (t2 is ThreadAbortException)
						return;

					LogException(rootPageHandler, t2);

					errorExceptionDuringExceptionProcessing = t2;
				}
			}
			else
			{
				if (Context.IsTrace())
					Context.GetTrace().Add("generatedExceptionPage", "No exception page defined in application");
			}

			// The messages and stack traces below are HTML-encoded before they are written.
			AwpxResponse response = Context.GetResponse();
			response.SetContentType("text/html; charset=utf-8");
			AwpxResponseWriter writer = response.GetWriter();

			if (errorT == null)
				writer.Println("<h1>Fatal error occurred!</h1>");
			else
				writer.Println("<h1>Fatal error occurred during exception processing!</h1>");

			writer.Print("<b>Exception:</b> ");
			writer.Println(HttpUtility.HtmlEncode(t.Message));

			writer.Println("<pre>");
			writer.Println(HttpUtility.HtmlEncode(AwpxException.GetStackTraceAsString(t)));
			writer.Println("</pre>");

			// Three cases: no forward was tried on a first failure; no forward was tried because
			// an exception was already being handled, so the earlier exception is shown too; or
			// the forward itself failed.
			if (errorForward == null)
			{
				if (errorT == null)
				{
					writer.Println("<p><b>Failed to find a default application exception forward defined</b></p>");
				}
				else
				{
					writer.Println("<p><b>Original exception that triggered the exception handler:</b></p>");

					writer.Print("<b>Exception:</b> ");
					writer.Println(HttpUtility.HtmlEncode(errorT.Message));

					writer.Println("<pre>");
					writer.Println(HttpUtility.HtmlEncode(AwpxException.GetStackTraceAsString(errorT)));
					writer.Println("</pre>");
				}
			}
			else
			{
				writer.Println("<p><b>Exception occurred attempting to forward to the exception page handler:</b></p>");

				writer.Print("<b>Exception:</b> ");
				writer.Println(HttpUtility.HtmlEncode(errorExceptionDuringExceptionProcessing.Message));

				writer.Println("<pre>");
				writer.Println(HttpUtility.HtmlEncode(AwpxException.GetStackTraceAsString(errorExceptionDuringExceptionProcessing)));
				writer.Println("</pre>");
			}

			// A dump of the request context ends the error page.
			writer.Println(Context.HtmlDump());

			writer.Flush();
		}

		private void LogException(AwpxPageHandler rootPageHandler, Exception t)
		{
			Log.LogThrown(Logger, "Error occurred" + (rootPageHandler == null ? "" : ": PageHandler: " + rootPageHandler), t);
		}

		private ModuleBase GetModule(RequestContext context)
		{
			String moduleId = context.GetModuleId();
			ModuleBase module = null;

			if (moduleId != null)
				module = Driver.GetApplication().GetModule(moduleId);

			return module;
		}

		/// <summary>
		/// Shown only when the awpxApplicationInfo parameter is present and the request is local;
		/// the same holds for the module and handler info pages.
		/// </summary>
		private bool ShowApplicationInfo(RequestContext context)
		{
			if (context.GetParameter("awpxApplicationInfo") != null && IsLocalRequest())
			{
				StringBuilder ret = new StringBuilder(512);
				ret.Append("<h1>Application Info -- ").Append(Driver.GetApplication().GetId()).Append("</h1>");
				ret.Append(Driver.GetApplication().HtmlDump((AwpxRequestContext) context));
				AwpxFrameworkUtils.BackButton(ret);
				ret.Append(context.HtmlDump());
				AwpxFrameworkUtils.BackButton(ret);

				SendPlainHtml(ret.ToString());

				return true;
			}
			else
				return false;
		}

		private bool ShowModuleInfo(RequestContext context, ModuleBase module)
		{
			if (context.GetParameter("awpxModuleInfo") != null && IsLocalRequest())
			{
				StringBuilder ret = new StringBuilder(512);
				ret.Append("<h1>Module Info -- ").Append(module.GetId()).Append("</h1>");
				ret.Append(module.HtmlDump((AwpxRequestContext) context));
				AwpxFrameworkUtils.BackButton(ret);
				ret.Append(context.HtmlDump());
				AwpxFrameworkUtils.BackButton(ret);

				SendPlainHtml(ret.ToString());

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Appends each handler before its children, by child name, so the dump goes parent first,
		/// the reverse of Traverse.
		/// </summary>
		private void DumpPageHandlerInfo(StringBuilder ret, PageHandlerBase pageHandler)
		{
			ret.Append("<h1>Page Handler Info -- ").Append(pageHandler.GetHandlerPath()).Append("</h1>");
			ret.Append(pageHandler.HtmlDump());
			ret.Append("<p>&nbsp;</p>");
			ret.Append("<h3>Param Handlers: </h3>:");
			ret.Append(pageHandler.GetPageHandlerDefinition().GetRegisteredParamHandlersAsText());
			ret.Append("<h3>Submit Handlers: </h3>:");
			ret.Append(pageHandler.GetPageHandlerDefinition().GetRegisteredSubmitHandlersAsText());

			IJIterator childIt = pageHandler.GetChildNames().Iterator();

			while (childIt.HasNext())
			{
				String childPageHandlerName = (String) childIt.Next();

				DumpPageHandlerInfo(ret, pageHandler.GetChild(childPageHandlerName));
			}
		}

		private bool ShowPageHandlerInfo(RequestContext context, PageHandlerBase pageHandler)
		{
			if (context.GetParameter("awpxPageHandlerInfo") != null && IsLocalRequest())
			{
				StringBuilder ret = new StringBuilder(512);
				DumpPageHandlerInfo(ret, pageHandler);
				AwpxFrameworkUtils.BackButton(ret);
				ret.Append(context.HtmlDump());
				AwpxFrameworkUtils.BackButton(ret);

				SendPlainHtml(ret.ToString());

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// False when there is no current HttpContext, so the info pages are not shown then.
		/// </summary>
		private static bool IsLocalRequest()
		{
			HttpContext httpContext = HttpContext.Current;
			return httpContext != null && httpContext.Request.IsLocal;
		}

		/// <summary>
		/// Writes the given body as UTF-8 HTML and flushes it; it is used by all three info pages.
		/// </summary>
		private void SendPlainHtml(String body)
		{
			AwpxResponse response = Context.GetResponse();
			response.SetContentType("text/html; charset=utf-8");

			AwpxResponseWriter writer = response.GetWriter();
			writer.Write(body);
			writer.Flush();
		}
	}
}
