/*
 * Abstract base for a tree of page handlers. Each node has a name, a parent, children and its own
 * page-session map, and the parentless node (the root) holds the state the whole tree shares: the
 * navigator, the render override and the decoded request session. PerformInit first restores a
 * node's page session, from the request's "~ps" parameter on the root or from the root's decoded
 * map on a child, and then calls Init. GetPageSessionState goes the other way: it gathers every
 * node's non-empty session under its dotted handler path and serializes and Radix64-encodes the
 * result. Children must be attached through AddChild before they use any of this root-held state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

using BrileRix.Framework.Util;
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Logging;
using JBoolean = BrileRix.Framework.Lang.JBoolean;

namespace BrileRix.Awpx.Framework.Controller
{
	/// <summary>
	/// Methods here cast this and every child to AwpxPageHandler, so each concrete subclass must
	/// also be an AwpxPageHandler or those casts throw InvalidCastException.
	/// </summary>
	public abstract class PageHandlerBase
	{
		public const string ACTION_UNSET = "unset";

		/// <summary>
		/// Reserved name. Paths that start with "root." resolve from the root, and AddChild refuses
		/// a child with this name so such paths stay unambiguous.
		/// </summary>
		public const string ROOT_HANDLER = "root";

		public const string CURRENT_RENDER_HANDLER = "~currentRenderHandler";

		/// <summary>
		/// Message key for the error SetFromRequest records when SetBoundValue throws
		/// ArgumentException; the error's arguments are the handler path and the binding.
		/// </summary>
		public const string ERROR_KEY_SET_BOUND_VALUE = "page-handler-error-set-bound-value";

		/// <summary>
		/// Reassigned on every PerformInit call from the request context's application id, even
		/// when the handler is already initialized.
		/// </summary>
		protected internal Logger Logger;
		/// <summary>
		/// Guards PerformInit so the restore and Init run once. It is set only after Init returns
		/// without throwing.
		/// </summary>
		private bool Initialized;
		private string HandlerName;
		private AwpxRenderer Renderer;
		private AwpxPageHandler Parent;
		/// <summary>
		/// Attached children in insertion order. Lookup by name scans this list and returns the
		/// first match.
		/// </summary>
		private IJList Children;
		/// <summary>
		/// This node's own values. GetTotalPageSessionState includes them under the node's handler
		/// path only when the map is non-empty.
		/// </summary>
		private IJMap PageSession;
		private PageHandlerDefinition PageHandlerDefinition;
		private PageHandlerFactory Factory;
		private AwpxRequestContext RequestContext;
		/// <summary>
		/// Used on the root only: the whole decoded "~ps" map, kept so that children restored later
		/// can pick out their own entries.
		/// </summary>
		private IJMap RestoredTotalPageSession;
		/// <summary>
		/// Created on the root only; children reach it through GetNavigator.
		/// </summary>
		private AwpxNavigator Navigator;
		/// <summary>
		/// Read and written only through the root; see SetRenderOverride.
		/// </summary>
		private AwpxPageHandler RenderOverride;

		protected internal PageHandlerBase()
		{
			_AP_Init();
		}

		public abstract AwpxForward OnEnter();

		public abstract AwpxForward Validate(AwpxErrors setFromRequestErrors);

		public abstract AwpxForward OnExit(bool processingException);

		public abstract AwpxForward DefaultHandler();

		public abstract void PreRender();

		public virtual void Init()
		{
			//do nothing
		}

		public virtual void Destroy()
		{
			//do nothing
		}

		internal virtual bool IsInitialized()
		{
			return Initialized;
		}

		/// <summary>
		/// The restore runs before Init so that Init sees the restored values. A child must already
		/// have its parent set, because its restore reads from GetRoot(). If Init throws, Destroy
		/// runs and the exception propagates with Initialized still false, so a later call repeats
		/// the restore and Init.
		/// </summary>
		public void PerformInit()
		{
			Logger = AwpxLoggerUtil.GetApplicationLogger(GetRequestContext().GetApplicationId());
			if (!Initialized)
			{
				RestorePageSession();

				if (IsRoot())
				{
					Navigator = new AwpxNavigator(GetRoot());
					Navigator.Restore();
				}

				try
				{
					Init();
				}
				catch
				{
					Destroy();
					throw;
				}
				Initialized = true;
			}
		}

		internal virtual void SetRequestContext(AwpxRequestContext requestContext)
		{
			this.RequestContext = requestContext;
		}

		public virtual AwpxRequestContext GetRequestContext()
		{
			return RequestContext;
		}

		public virtual void SetRenderer(AwpxRenderer renderer)
		{
			Renderer = renderer;
			Renderer.SetPageHandler((AwpxPageHandler) this);
		}

		public virtual AwpxRenderer GetRenderer()
		{
			return Renderer;
		}

		public virtual bool IsDevelopmentMode()
		{
			return AwpxFrameworkUtils.IsDevelopmentMode();
		}

		/// <summary>
		/// The session key is the configured implementation class's full name, so a session holds
		/// at most one root handler per class. RemoveFromSession uses the same key.
		/// </summary>
		public virtual void SetInSession()
		{
			if (!IsRoot())
			{
				throw new System.InvalidOperationException("Cannot store non-root page handler within session");
			}
			PageConfig config = GetPageHandlerDefinition().GetPageConfig();
			GetRequestContext().SetSessionAttribute(config.GetImplClass().FullName, this);
		}

		public virtual void RemoveFromSession()
		{
			PageConfig config = GetPageHandlerDefinition().GetPageConfig();
			GetRequestContext().RemoveSessionAttribute(config.GetImplClass().FullName);
		}

		public virtual IJIterator GetPageSessionAttributeNames()
		{
			return PageSession.KeySet().Iterator();
		}

		public virtual void SetPageSessionAttribute(string name, object value)
		{
			PageSession.Put(name, value);
		}

		public virtual void RemovePageSessionAttribute(string name)
		{
			PageSession.Remove(name);
		}

		public virtual object GetPageSessionAttribute(string name)
		{
			return PageSession.Get(name);
		}

		/// <summary>
		/// Any node can be asked, but children forward to the root, which encodes the whole tree.
		/// An empty tree yields null rather than an empty string, and RestorePageSession treats
		/// null and empty input alike as no state.
		/// </summary>
		public virtual string GetPageSessionState()
		{
			if (!IsRoot())
			{
				return GetRoot().GetPageSessionState();
			}

			try
			{
				JHashMap totalPageSession = GetTotalPageSessionState();
				if (totalPageSession.Size() == 0)
				{
					return null;
				}

				byte[] allState = SerializationUtil.Serialize(totalPageSession);
				return Radix64.BytesToRadix64(allState);
			}
			catch (Exception e)
			{
				AwpxException newException = new AwpxException(e);
				if (newException == ((object) e))
				{
					//It came from the framework, re-throw it
					throw ;
				}
				throw newException;
			}
		}

		/// <summary>
		/// Reverses GetPageSessionState: it Radix64-decodes the text and deserializes it through
		/// PageSessionBinder. A type outside the binder's list, or malformed data, ends up thrown
		/// from the catch wrapped in an AwpxException.
		/// </summary>
		private IJMap ParseEncodedPageSession(string encodedPageSession)
		{
			try
			{
				byte[] decodedData = Radix64.Radix64ToBytes(encodedPageSession);
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new PageSessionBinder();
				using (MemoryStream stream = new MemoryStream(decodedData))
				{
					return (IJMap) formatter.Deserialize(stream);
				}
			}
			catch (Exception e)
			{
				AwpxException newException = new AwpxException(e);
				if (newException == ((object) e))
				{
					//It came from the framework, re-throw it
					throw ;
				}
				throw newException;
			}
		}

		/// <summary>
		/// Binds only the types GetPageSessionState writes: the maps of the page sessions and the
		/// values the framework and its pages keep there (string arrays, booleans); any other type
		/// in the request parameter is refused.
		/// </summary>
		private sealed class PageSessionBinder : SerializationBinder
		{
			/// <summary>
			/// Any new value type stored in a page session has to be added here, or restoring a
			/// page whose state carries it throws.
			/// </summary>
			private static readonly Type[] PageSessionTypes = {
				typeof(JHashMap), typeof(JHashMap.Entries), typeof(JHashMap.ChainMember), typeof(JHashMap.ChainMember[]),
				typeof(string), typeof(string[]), typeof(JBoolean)};

			public override Type BindToType(string assemblyName, string typeName)
			{
				foreach (Type type in PageSessionTypes)
				{
					// A type matches only when both its full name and its assembly's simple name
					// agree. Only the Name part of assemblyName is compared, so version, culture
					// and public key token are ignored.
					if (type.FullName == typeName && type.Assembly.GetName().Name == new AssemblyName(assemblyName).Name)
					{
						return type;
					}
				}
				// The binder throws instead of returning null, because a null result would let the
				// formatter load the named type by its default means.
				throw new SerializationException("Type " + typeName + " is not allowed in a page session");
			}
		}

		/// <summary>
		/// Merges the sessions depth first, keyed by dotted path. Example: root "main" holding {a}
		/// with child "list" holding {b} yields {"main": {a}, "main.list": {b}}. Two siblings with
		/// the same name share a path, and the later sibling's entry replaces the earlier one's.
		/// </summary>
		internal virtual JHashMap GetTotalPageSessionState()
		{
			JHashMap map = new JHashMap();
			if (PageSession.Size() > 0)
			{
				map.Put(GetHandlerPath(), PageSession);
			}
			for (IJIterator it = Children.Iterator(); it.HasNext();)
			{
				PageHandlerBase child = (PageHandlerBase) it.Next();
				map.PutAll(child.GetTotalPageSessionState());
			}
			return map;
		}

		/// <summary>
		/// A null map leaves the current session untouched. Otherwise the session is cleared first,
		/// so a node that has no entry in the map ends up empty.
		/// </summary>
		internal virtual void RestorePageSessionFromTotalPageSession(IJMap totalPageSession)
		{
			if (totalPageSession == null)
			{
				return ;
			}
			IJMap childPageSession = (IJMap) totalPageSession.Get(GetHandlerPath());
			PageSession.Clear();
			if (childPageSession != null)
			{
				if (this.RequestContext.IsTrace())
				{
					this.RequestContext.GetTrace().Add("pageHandler", "Restored Page Session for [" + GetHandlerPath() + "] = " + childPageSession);
				}
				PageSession.PutAll(childPageSession);
			}
		}

		internal virtual IJMap GetRestoredTotalPageSession()
		{
			return RestoredTotalPageSession;
		}

		/// <summary>
		/// On a child, a null result from the root, because the request had no "~ps" or the root
		/// has not restored yet, leaves the child's session as it is.
		/// </summary>
		internal virtual void RestorePageSession()
		{
			// only the root gets page session
			if (IsRoot())
			{
				string encodedPageSession = GetRequestContext().GetRawParameter("~ps");
				if (encodedPageSession != null && encodedPageSession.Length > 0)
				{
					IJMap decodedPageSession = ParseEncodedPageSession(encodedPageSession);

					// An empty decoded map is ignored, which leaves RestoredTotalPageSession null
					// for the children as well.
					if (decodedPageSession != null && decodedPageSession.Size() > 0)
					{
						RestoredTotalPageSession = decodedPageSession;
						RestorePageSessionFromTotalPageSession(decodedPageSession);
					}
				}
			}
			else
			{
				IJMap totalPageSession = GetRoot().GetRestoredTotalPageSession();
				RestorePageSessionFromTotalPageSession(totalPageSession);
			}
		}

		/// <summary>
		/// Walks up to the root. The result is null until the root's PerformInit has run.
		/// </summary>
		public virtual AwpxNavigator GetNavigator()
		{
			if (IsRoot())
			{
				return Navigator;
			}
			return GetRoot().GetNavigator();
		}

		/// <summary>
		/// The child is named by its path string alone, so the child handler does not need to exist
		/// yet for the prefix to be registered.
		/// </summary>
		public virtual void AddChildNamePrefix(string childName, string prefix)
		{
			GetNavigator().AddNamePrefix(GetHandlerPath(), GetHandlerPath() + "." + childName, prefix);
		}

		public virtual void AddChildNameMapping(string childName, string childStateName, string newName)
		{
			GetNavigator().AddNameMapping(GetHandlerPath(), GetHandlerPath() + "." + childName, childStateName, newName);
		}

		/// <summary>
		/// A null value removes the attribute instead of storing it.
		/// </summary>
		public virtual void SetNavigationStateAttribute(string name, string value)
		{
			if (value == null)
			{
				RemoveNavigationStateAttribute(name);
			}
			else GetNavigator().SetStateAttribute((AwpxPageHandler) this, name, value);
		}

		public virtual string GetNavigationStateAttribute(string name)
		{
			return GetNavigator().GetStateAttribute((AwpxPageHandler) this, name);
		}

		public virtual void RemoveNavigationStateAttribute(string name)
		{
			GetNavigator().RemoveStateAttribute((AwpxPageHandler) this, name);
		}

		public virtual void ClearNavigationState()
		{
		}

		public virtual AwpxForward EncodeNavigationState(AwpxForward forward)
		{
			return GetNavigator().EncodeForward(forward);
		}

		/// <summary>
		/// Default lazy loader. It returns null, so GetChild(name) finds only children that are
		/// already attached unless a subclass overrides this.
		/// </summary>
		public virtual AwpxPageHandler InitChild(string name)
		{
			return null;
		}

		public virtual string GetHandlerName()
		{
			return HandlerName;
		}

		/// <summary>
		/// Rebuilt by recursion up to the root on every call. Example: root "main", child "list",
		/// grandchild "row" gives "main.list.row".
		/// </summary>
		public virtual string GetHandlerPath()
		{
			if (IsRoot())
			{
				return GetHandlerName();
			}
			return GetParent().GetHandlerPath() + "." + GetHandlerName();
		}

		/// <summary>
		/// Cases in order: "root.list.row" drops the prefix and resolves "list.row" from the root,
		/// and "root" returns the root. A path that begins with '.' goes to GetChild whole, as a
		/// single name. Otherwise each dot-separated token steps down from this node, may lazy-load
		/// through InitChild, and throws ArgumentException naming the step that is missing.
		/// </summary>
		public virtual AwpxPageHandler GetPageHandlerFromPath(String path)
		{
			if (path.StartsWith(ROOT_HANDLER + "."))
			{
				String realPath = BrileRix.System_Mappings.String.substring(path, ROOT_HANDLER.Length + 1);
				return GetRoot().GetPageHandlerFromPath(realPath);
			}

			if (path.Equals(ROOT_HANDLER))
			{
				return GetRoot();
			}

			if (path.IndexOf('.') == 0)
			{
				return GetChild(path);
			}

			JStringTokenizer tokenizer = new JStringTokenizer(path, ".");
			AwpxPageHandler handler = (AwpxPageHandler) this;
			while (tokenizer.HasMoreTokens())
			{
				String handlerName = tokenizer.NextToken();
				handler = handler.GetChild(handlerName);
				if (handler == null)
				{
					throw new ArgumentException("No handler '" + handlerName + "' found during path lookup '" + path + "'");
				}
			}
			return handler;
		}

		internal virtual void SetHandlerName(String handlerName)
		{
			// The dot is the path separator, so a dotted name would make GetHandlerPath ambiguous
			// and break the lookups in GetPageHandlerFromPath.
			if (handlerName.IndexOf('.') >= 0)
			{
				throw new ArgumentException("Page handlers cannot have a '.' in their name: " + handlerName);
			}
			HandlerName = handlerName;
		}

		internal virtual void SetHandlerFactory(PageHandlerFactory factory)
		{
			Factory = factory;
		}

		public virtual AwpxModule GetModule()
		{
			return (AwpxModule) Factory.GetApplication().GetModule(GetPageHandlerDefinition().GetPageConfig().GetModuleConfig().GetId());
		}

		public virtual AwpxPageHandler GetParent()
		{
			return Parent;
		}

		protected internal virtual void SetParent(AwpxPageHandler parent)
		{
			Parent = parent;
		}

		public virtual bool IsRoot()
		{
			// A handler detached with RemoveChild also counts as a root by this test.
			return (GetParent() == null);
		}

		public virtual AwpxPageHandler GetRoot()
		{
			if (GetParent() != null)
			{
				return GetParent().GetRoot();
			}
			return (AwpxPageHandler) this;
		}

		/// <summary>
		/// Returns a new list, so callers can change it without altering Children.
		/// </summary>
		public virtual IJList GetChildren()
		{
			return new JLinkedList(Children);
		}

		public virtual IJList GetChildren(bool recurse)
		{
			if (!recurse)
			{
				return GetChildren();
			}
			return GetChildren(new JLinkedList());
		}

		/// <summary>
		/// Appends a node's direct children before descending into each child in turn. Example: A
		/// has B and C, and B has D; the result is [B, C, D].
		/// </summary>
		private IJList GetChildren(IJList ret)
		{
			ret.AddAll(GetChildren());
			for (IJIterator it = Children.Iterator(); it.HasNext();)
			{
				AwpxPageHandler child = (AwpxPageHandler) it.Next();
				child.GetChildren(ret);
			}
			return ret;
		}

		public virtual IJList GetChildNames()
		{
			IJList names = new JLinkedList();
			for (IJIterator it = Children.Iterator(); it.HasNext();)
			{
				AwpxPageHandler child = (AwpxPageHandler) it.Next();
				names.Add(child.GetHandlerName());
			}
			return names;
		}

		/// <summary>
		/// Checks without lazy loading, so GetChild should not throw here. If it throws
		/// AwpxException anyway, that is turned into an InvalidOperationException.
		/// </summary>
		public virtual bool HasChild(String name)
		{
			try
			{
				return (GetChild(name, false) != null);
			}
			catch (AwpxException e)
			{
				throw new System.InvalidOperationException("Should not get exception when not doing a lazy load of child '" + name + "': " + e.Message);
			}
		}

		/// <summary>
		/// Compares by reference, not by name.
		/// </summary>
		public virtual bool HasChild(AwpxPageHandler childToTest)
		{
			for (IJIterator it = Children.Iterator(); it.HasNext();)
			{
				AwpxPageHandler child = (AwpxPageHandler) it.Next();
				if (child == childToTest)
				{
					return true;
				}
			}
			return false;
		}

		public virtual AwpxPageHandler GetChild(String name)
		{
			return GetChild(name, true);
		}

		/// <summary>
		/// Attached children are matched by exact name first. Only when none matches, and load is
		/// true, is InitChild asked to create one.
		/// </summary>
		public virtual AwpxPageHandler GetChild(String name, bool load)
		{
			for (IJIterator it = Children.Iterator(); it.HasNext();)
			{
				AwpxPageHandler child = (AwpxPageHandler) it.Next();
				if (child.GetHandlerName().Equals(name))
				{
					return child;
				}
			}

			if (load)
			{
				return InitChild(name);
			}
			return null;
		}

		/// <summary>
		/// The parent is set before PerformInit so the child's restore and navigator lookups reach
		/// the root. Only the name "root" is refused. A duplicate name is accepted, and GetChild
		/// then keeps returning the earlier child.
		/// </summary>
		public virtual AwpxPageHandler AddChild(AwpxPageHandler child)
		{
			if (ROOT_HANDLER.Equals(child.GetHandlerName()))
			{
				throw new ArgumentException("Cannot name child '" + ROOT_HANDLER + "'");
			}
			Children.Add(child);
			child.SetParent((AwpxPageHandler) this);

			if (!child.IsInitialized())
			{
				child.PerformInit();
			}
			return child;
		}

		public virtual AwpxPageHandler AddChildOfType(String name, System.Type type)
		{
			return AddChild(Factory.Instance(GetRequestContext(), name, type));
		}

		public virtual void RemoveChild(AwpxPageHandler child)
		{
			// Only unlinks the child. Destroy is not called, and the detached node becomes its own
			// root.
			Children.Remove(child);
			child.SetParent(null);
		}

		/// <summary>
		/// On the root, a registered render override renders instead of the whole tree. Otherwise
		/// the request context's rendered-handler slot is set to this node for the renderer call
		/// and then given back its previous value, so nested renders each see their own handler.
		/// </summary>
		public virtual void Render()
		{
			if (IsRoot())
			{
				AwpxPageHandler renderOverride = GetRenderOverride();
				if (renderOverride != null)
				{
					renderOverride.Render();
					return ;
				}
			}

			if (Renderer != null)
			{

				RequestContext context = (RequestContext) GetRequestContext();
				AwpxPageHandler originalHandler = context.SetPageHandlerRendered((AwpxPageHandler) this);

				Renderer.Render(context);

				context.SetPageHandlerRendered(originalHandler);
			}
		}

		/// <summary>
		/// The root ignores this. For a child, the child becomes the handler the root renders, and
		/// a later request replaces an earlier one.
		/// </summary>
		protected internal virtual void RequestRenderOverride()
		{
			if (IsRoot())
			{
				return ;
			}
			GetRoot().SetRenderOverride((AwpxPageHandler) this);
		}

		protected internal virtual AwpxPageHandler GetRenderOverride()
		{
			if (IsRoot())
			{
				return RenderOverride;
			}
			return GetRoot().GetRenderOverride();
		}

		/// <summary>
		/// Always stored on the root, whichever node it is called on.
		/// </summary>
		protected internal virtual void SetRenderOverride(AwpxPageHandler renderOverride)
		{
			if (IsRoot())
			{
				RenderOverride = renderOverride;
			}
			else
			{
				GetRoot().SetRenderOverride(renderOverride);
			}
		}

		internal virtual void SetPageHandlerDefinition(PageHandlerDefinition pageHandlerDefinition)
		{
			this.PageHandlerDefinition = pageHandlerDefinition;
		}

		public virtual PageHandlerDefinition GetPageHandlerDefinition()
		{
			return this.PageHandlerDefinition;
		}

		public virtual PageConfig GetPageConfig()
		{
			return GetPageHandlerDefinition().GetPageConfig();
		}
		public virtual String GetId()
		{
			return this.PageHandlerDefinition.GetId();
		}

		public virtual AwpxForward CreateExternalForward(String absoluteUrl)
		{
			return new ExternalForward(absoluteUrl);
		}

		public virtual AwpxForwardToPageHandler CreateForwardToPageHandler(System.Type pageHandlerClass, bool redirect)
		{
			return CreateForwardToPageHandler(pageHandlerClass, redirect, true);
		}

		/// <summary>
		/// Throws when the factory has no definition for the class. Navigation state is encoded
		/// into the forward unless the caller opts out.
		/// </summary>
		public virtual AwpxForwardToPageHandler CreateForwardToPageHandler(System.Type pageHandlerClass, bool redirect, bool encodeNavigationState)
		{
			PageHandlerDefinition definition = Factory.GetDefinition(GetRequestContext(), pageHandlerClass);
			if (definition == null)
			{
				throw new System.InvalidOperationException("No page handler definition found for '" + pageHandlerClass.FullName + "'");
			}
			AwpxForwardToPageHandler forward = new ForwardToPageHandler(GetRequestContext(), definition, redirect);
			if (encodeNavigationState)
			{
				forward = (AwpxForwardToPageHandler) EncodeNavigationState(forward);
			}
			return forward;
		}

		/// <summary>
		/// Uses the root's type, so calling this from a child redirects to the whole page, not to
		/// the child.
		/// </summary>
		public virtual AwpxForwardToPageHandler CreateRedirectToSelf(bool encodeNavigationState)
		{
			return CreateForwardToPageHandler(GetRoot().GetType(), true, encodeNavigationState);
		}

		public virtual AwpxForwardToPageHandler CreateRedirectToSelf()
		{
			return CreateRedirectToSelf(true);
		}

		/// <summary>
		/// Never a redirect; it passes false to the base forward.
		/// </summary>
		public virtual AwpxForwardToPageHandler CreateForwardToRender()
		{
			return new ForwardToRender(GetRequestContext(), GetPageHandlerDefinition());
		}

		public virtual AwpxForward CreateForwardToPage(String moduleId, String pageUrl, bool redirect)
		{
			return CreateForwardToPage(moduleId, pageUrl, redirect, true);
		}

		public virtual AwpxForward CreateForwardToPage(String moduleId, String pageUrl, bool redirect, bool encodeNavigationState)
		{
			String url = AwpxHtmlUtils.MakeAbsoluteUrl(GetRequestContext(), moduleId, pageUrl);
			AwpxForward forward = new ForwardToPage(url, redirect);
			if (encodeNavigationState)
			{
				forward = EncodeNavigationState(forward);
			}
			return forward;
		}

		public override String ToString()
		{
			return "pageHandler " + base.ToString() + " -- Definition = " + this.PageHandlerDefinition.ToString();
		}

		public virtual String HtmlDump()
		{
			return Dump(true);
		}

		public virtual String StringDump()
		{
			return Dump(false);
		}

		private String Dump(bool htmlFormat)
		{
			StringBuilder buf = new StringBuilder();

			AwpxFrameworkUtils.OpenSection(buf, "PageHandler", htmlFormat);
			this.PageHandlerDefinition.Dump(buf, htmlFormat);
			AwpxFrameworkUtils.CloseSection(buf, htmlFormat);

			return buf.ToString();
		}

		protected internal virtual void RegisterParamHandler(String binding, String handlerMethodName)
		{
			this.PageHandlerDefinition.RegisterParamHandler(binding, handlerMethodName);
		}

		protected internal virtual void RegisterSubmitHandler(String action, String handlerMethodName)
		{
			this.PageHandlerDefinition.RegisterSubmitHandler(action, handlerMethodName);
		}

		/// <summary>
		/// Keeps one AwpxErrors per handler path and creates it on that path's first error, so each
		/// handler's errors stay together.
		/// </summary>
		private void AddErrorToMap(IJMap errors, AwpxPageHandler handler, AwpxError error)
		{
			String handlerPath = handler.GetHandlerPath();
			AwpxErrors handlerErrors = (AwpxErrors) errors.Get(handlerPath);
			if (handlerErrors == null)
			{
				handlerErrors = new AwpxErrors(GetRequestContext());
				errors.Put(handlerPath, handlerErrors);
			}
			handlerErrors.Add(error);
		}

		private bool IsBoundParameter(String paramName)
		{
			return (paramName.StartsWith("~~" + ROOT_HANDLER));
		}

		/// <summary>
		/// Runs on the root only; children delegate to it. Each bound request parameter is applied
		/// to its target handler unless the target's definition registers a param handler for that
		/// binding. Returns the errors grouped by handler path.
		/// </summary>
		internal IJMap SetFromRequest()
		{
			if (!IsRoot())
			{
				return GetRoot().SetFromRequest();
			}

			IJMap errors = new JHashMap();

			AwpxRequestContext context = GetRequestContext();

			for (IJIterator it = context.GetParameterNames(true); it.HasNext();)
			{
				String actualParamName = (String) it.Next();
				AwpxRequestParameter param = context.GetParameter(actualParamName);

				if (!param.IsBound())
				{
					// only process bound parameters
					continue;
				}

				AwpxPageHandler target = param.GetTarget();
				String binding = param.GetBinding();

				// if there are param handlers for this element don't do any bindings
				PageHandlerDefinition handlerDef = target.GetPageHandlerDefinition();
				// A target that has no definition skips the param-handler check and is bound
				// normally.
				if (handlerDef != null)
				{
					if (handlerDef.IsRegisteredParamHandler(binding))
					{
						if (context.IsTrace())
						{
							context.GetTrace().Add("setFromRequest", target, "Property [" + binding + "] not set because it is managed by a paramHandler");
						}
						continue;
					}
				}

				if (param.Validate(target))
				{
					try
					{
						Object value = param.SetBoundValue();
						if (context.IsTrace())
						{
							context.GetTrace().Add("setFromRequest", "Setting binding [" + binding + "] to [" + value + "] --", target.GetType().FullName);
						}
					}
					catch (System.ArgumentException e)
					{
						// Besides going into the returned map, the error is added to the request
						// context and, when tracing is on, to the trace.
						AwpxError error = new AwpxError(target, binding, ERROR_KEY_SET_BOUND_VALUE, new System.Object[]{target.GetHandlerPath(), binding}, e);
						AddErrorToMap(errors, target, error);
						context.AddError(error);

						if (context.IsTrace())
						{
							context.GetTrace().Add("setFromRequestError", error);
						}
					}
					catch (AwpxValidationException e)
					{
						// Adds one error per validation entry: the entry key is the error key and
						// the entry value is the sole message argument.
						IJMap validationErrors = e.GetValidationErrors();
						for (IJIterator entries = validationErrors.EntrySet().Iterator(); entries.HasNext();)
						{
							IJMap_Entry entry = (IJMap_Entry) entries.Next();
							String errorKey = (String) entry.GetKey();
							String bundleKey = (String) entry.GetValue();

							AwpxError error = new AwpxError(target, binding, errorKey, new System.Object[]{bundleKey});
							AddErrorToMap(errors, target, error);
							context.AddError(error);

							if (context.IsTrace())
							{
								context.GetTrace().Add("setFromRequestError", error);
							}
						}
					}
				}
				else
				{
					// The formatter's refusals go to the page's validation too, as bind failures do.
					foreach (AwpxError error in param.GetErrors().GetErrors())
					{
						AddErrorToMap(errors, target, error);
					}
				}
			}

			return errors;
		}

		/// <summary>
		/// A missing key returns the key itself. With no text manager, the literal "No Text
		/// Manager" is returned instead.
		/// </summary>
		public virtual String GetTextOrKey(String key)
		{
			TextManager textManager = this.PageHandlerDefinition.GetTextManager(this.RequestContext, this);
			String result = null;
			if (textManager == null) {
				result = "No Text Manager";
			} else {
				try {
					result = textManager.GetTextStrict(key);
				} catch (JMissingResourceException) {
					result = key;
				}
			}
			return result;
		}

		public virtual String GetTextOrKey(String key, params Object[] args)
		{
			TextManager textManager = this.PageHandlerDefinition.GetTextManager(this.RequestContext, this);
			String result = null;
			if (textManager == null) {
				result = "No Text Manager";
			} else {
				try {
					result = textManager.GetTextStrict(key, args);
				} catch (JMissingResourceException) {
					result = key;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null only for a missing key. With no text manager, this also returns the literal
		/// "No Text Manager" rather than null.
		/// </summary>
		public virtual String GetTextOrNull(String key)
		{
			TextManager textManager = this.PageHandlerDefinition.GetTextManager(this.RequestContext, this);
			String result = null;
			if (textManager == null) {
				result = "No Text Manager";
			} else {
				try {
					result = textManager.GetTextStrict(key);
				} catch (JMissingResourceException) {
					result = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Same as the single-argument form, with args passed through to GetTextStrict for
		/// formatting.
		/// </summary>
		public virtual String GetTextOrNull(String key, Object[] args)
		{
			TextManager textManager = this.PageHandlerDefinition.GetTextManager(this.RequestContext, this);
			String result = null;
			if (textManager == null) {
				result = "No Text Manager";
			} else {
				try {
					result = textManager.GetTextStrict(key, args);
				} catch (JMissingResourceException) {
					result = null;
				}
			}
			return result;
		}


		//==================================
		// Forward Classes
		//==================================

		internal class ExternalForward : AwpxForward
		{
			/// <summary>
			/// Always built as a redirect; it passes true to the base forward.
			/// </summary>
			public ExternalForward(String absoluteUrl)
				: base(absoluteUrl, true)
			{
			}
		}


		internal class ForwardToPageHandler : AwpxForwardToPageHandler
		{
			public ForwardToPageHandler(AwpxRequestContext context, PageHandlerDefinition definition, bool redirect)
				: base(context, definition, redirect)
			{
			}
		}


		internal class ForwardToPage : AwpxForward
		{
			public ForwardToPage(String absoluteUrl, bool redirect) 
				: base(absoluteUrl, redirect)
			{
			}
		}


		internal class ForwardToRender : AwpxForwardToPageHandler
		{
			public ForwardToRender(AwpxRequestContext context, PageHandlerDefinition definition) 
				: base(context, definition, false)
			{
			}
		}

		//==================================
		// Fields
		//==================================

		private void _AP_Init()
		{
			// Children and PageSession start empty rather than null, and the session, child and
			// path methods use them without null checks. Everything else starts null or false
			// until the factory and PerformInit fill it in.
			this.Logger = null;
			this.Initialized = false;
			this.HandlerName = null;
			this.Renderer = null;
			this.Parent = null;
			this.Children = new JLinkedList();
			this.PageSession = new JHashMap();
			this.PageHandlerDefinition = null;
			this.Factory = null;
			this.RequestContext = null;
			this.RestoredTotalPageSession = null;
			this.Navigator = null;
			this.RenderOverride = null;
		}

	} // end PageHandlerBase
} // end namespace BrileRix.Awpx.Framework.Controller
