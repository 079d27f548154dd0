using System;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Handlers;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Module;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx;

namespace BrileRix.Products.Deved.Ui.Framing
{

	/// <summary>
	/// Controls the Selector Web Services and Operations lists.
	/// </summary>

	public class SelectorWsOpListPageHandler : DevedPageHandler, AwpxFramingPageHandler
	{
		public const String TRACE_TOKEN = "SelectorPageHandler";

		/// <summary>
		/// Action used to switch WS and Op lists.
		/// </summary>

		public const String ACTION_OPERATIONS = "showOperationsAction";

		/// <summary>
		/// Action to discover the available Web Services container.
		/// </summary>

		public const String ACTION_DISCOVER = "discoverAction";

		/// <summary>
		/// Name of a state attribute that specify which list should be displayed
		/// to the end-user.
		/// </summary>

		public const String STATE_SHOW_OPERATIONS = "showOperations";

		/// <summary>
		/// Id of the currently displayed operation.
		/// </summary>

		private String OpId;
		/// <summary>
		/// Id of the currently displayed web service.
		/// </summary>

		private String WsId;
		private BrileRix.Awpx.Framing.AwpxFramingNavigator FramingNavigator;

		/// <summary>
		/// Creates a SelectorWsOpListPageHandler.
		/// </summary>

		public SelectorWsOpListPageHandler()
		{
		}

		/// <summary>
		/// Called by the framework to get the navigation target given
		/// the actual navigation states.
		/// 
		/// <p/>
		/// This method can be used if the default navigation model is not
		/// adequate for Deved. When this default algorithm does not fit
		/// your need, you should override this method to implement the
		/// navigation algorithm you need.
		/// </summary>
		/// <returns> AwpxFramingNavigator a non-null object.</returns>
		public virtual AwpxFramingNavigator OnCommand()
		{
			// The navigator is rebuilt on every command, so DefaultHandler relies on OnCommand
			// having run first in the same request.
			FramingNavigator = new AwpxFramingNavigator(this);

			// The Visual Studio path applies only when sendMessage is exactly "1" and FromVs is
			// present; any other value takes the ordinary selection path below.
			bool hasBeenModified = GetNavigationStateAttribute("sendMessage") == "1" && GetNavigationStateAttribute("FromVs") != null;

			if(hasBeenModified)
			{
				hasBeenModified = true;

				if("ws".Equals(FramingNavigator.GetCommand()))
				{
					WsId = GetNavigationStateAttribute("wsid");

					DevedLogger.GetLogger().Finer("Displaying web service [" + WsId + "] after Visual Studio activation");

					try
					{
						KuiWebService ws = KuiModel.GetWebService(WsId);

						WsId = ws.GetId();

						// From here hasBeenModified means "managed service": only a managed
						// service gets its first operation picked, and a managed one with no
						// operation raises the notice further down.
						hasBeenModified = ws.IsManaged();

						if(hasBeenModified)
						{
							OpId = ws.GetFirstOperationId();
						}
					}
					catch(KuiWebServiceNotFoundException e)
					{
						// A missing service is fatal here rather than silently cleared, since the
						// target was named explicitly by the add-in.
						Exception toThrow = new TotalDisplayDevedException(this, GetTextOrKey("error.label.webServiceNotFound", new String[] {WsId}), "Cannot access the WebService [" + WsId + "] activated from the VisualStudio addin", e);

						if(toThrow == e)
						{
							throw;
						}
						else
						{
							throw toThrow;
						}
					}
				}
				else
				{
					if("operation".Equals(FramingNavigator.GetCommand()))
					{
						OpId = GetNavigationStateAttribute("opid");
					}
				}

				// Operation and web service are mutually exclusive: whichever is chosen, the other
				// id and its state attribute are cleared.
				if(OpId != null)
				{
					FramingNavigator.SetCommand("operation");

					SetNavigationStateAttribute("opid", OpId);

					WsId = null;
					RemoveNavigationStateAttribute("wsid");
				}
				else
				{
					FramingNavigator.SetCommand("ws");

					SetNavigationStateAttribute("wsid", WsId);

					RemoveNavigationStateAttribute("opid");
					// sendMessage is cleared so the notice below is not raised again on the next
					// request.
					RemoveNavigationStateAttribute("sendMessage");

					// Reached only for a managed service with no operation, so a message cannot be
					// sent; the error is shown without replacing the page.
					if(hasBeenModified)
					{
						String message = GetTextOrKey("error.label.noOperationToSendMessage", new String[] {WsId});
						AwpxError awpxError = new AwpxError("DevedExceptionErrorSource", "DevedExceptionErrorId", message);
						LoggedDevedException devedException = new LoggedDevedException(message, "There is no operation to send test message in Web Service [" + WsId + "]", null);
						awpxError.SetException(devedException);
						GetRequestContext().AddError(awpxError);
						GetRequestContext().SetRequestAttribute("exception", devedException);
						SetNavigationStateAttribute("PartialDisplayException", "1");
					}
				}
			}
			else
			{
				// Ordinary navigation: an id that no longer resolves is dropped to null instead of
				// failing, so the fallbacks below can pick another selection.
				if("operation".Equals(FramingNavigator.GetCommand()))
				{
					OpId = GetNavigationStateAttribute("opid");
					WsId = null;
					RemoveNavigationStateAttribute("wsid");

					try
					{
						KuiOperation op = KuiModel.GetOperation(OpId);

						if(op != null)
						{
							OpId = op.GetId();
						}
						else
						{
							OpId = null;
						}
					}
					catch(KuiOperationNotFoundException)
					{
						OpId = null;
					}
					catch(KuiWebServiceNotFoundException ex)
					{
						OpId = null;
					}
				}

				if("ws".Equals(FramingNavigator.GetCommand()))
				{
					WsId = GetNavigationStateAttribute("wsid");
					OpId = null;
					RemoveNavigationStateAttribute("opid");

					try
					{
						KuiWebService ws = KuiModel.GetWebService(WsId);

						if(ws != null)
						{
							WsId = ws.GetId();
						}
						else
						{
							WsId = null;
						}
					}
					catch(KuiWebServiceNotFoundException ex)
					{
						WsId = null;
					}
				}

				// Fallback order when nothing resolved: the service remembered in the cookie, then
				// the first service in the model, then the resources page with help shown.
				if(WsId == null && OpId == null)
				{
					WsId = GetWsIdFromCookies();

					if(WsId != null)
					{
						try
						{
							KuiWebService ws = KuiModel.GetWebService(WsId);

							// An unmanaged service is never restored from the cookie or chosen as
							// the default.
							if(ws == null || !ws.IsManaged())
							{
								WsId = null;
							}
							else
							{
								WsId = ws.GetId();
								SetNavigationStateAttribute("wsid", WsId);
							}
						}
						catch(KuiWebServiceNotFoundException ex)
						{
							WsId = null;
						}
					}

					if(WsId == null)
					{
						WsId = KuiModel.GetFirstWebServiceId();
						
						if(WsId == null)
						{
							FramingNavigator.SetCommand("resources");
							SetShowHelpImmediately(null);
						}
						else
						{
							try
							{
								KuiWebService ws = KuiModel.GetWebService(WsId);

								if(ws == null || !ws.IsManaged())
								{
									WsId = null;
									FramingNavigator.SetCommand("resources");
									SetShowHelpImmediately(null);
								}
								else
								{
									SetNavigationStateAttribute("wsid", WsId);
								}
							}
							catch(KuiWebServiceNotFoundException e)
							{
								WsId = null;
								FramingNavigator.SetCommand("resources");
								SetShowHelpImmediately(null);
							}
						}
					}
				}
			}

			try
			{
				if(WsId != null)
				{
					// Only a resolved service id is remembered; an operation selection leaves the
					// stored cookie unchanged.
					SetWsIdToCookies(WsId);
				}
			}
			catch(AwpxException ex)
			{
				// It should not happen, but not a big deal if it happens
			}

			// Help already displayed is kept open, overriding the null help set by the resources
			// fallback.
			String help = AwpxHelpAreaPageHandler.GetDisplayedHelp(GetRequestContext());

			if(help != null)
			{
				SetShowHelpImmediately(help);
			}

			return FramingNavigator;
		}

		/// <summary>
		/// Called by the framework upon entering this page.
		/// </summary>

		public override AwpxForward OnEnter()
		{
			if(GetRequestContext().IsTrace())
			{
				GetRequestContext().GetTrace().Add(TRACE_TOKEN, "opId = " + OpId);
				GetRequestContext().GetTrace().Add(TRACE_TOKEN, "wsId = " + WsId);
			}

			return base.OnEnter();
		}

		/// <summary>
		/// Called by the framework if no action assigned on the form matches
		/// an action in the page handler code.
		/// </summary>
		/// <returns> AwpxForward a non-null forward
		/// 	or null to have the framework handling the forward process
		/// 	using the forward active = true/false unput. </returns>

		public override AwpxForward DefaultHandler()
		{
			if(GetRequestContext().ConsumeAction(ACTION_OPERATIONS))
			{
				// Already showing operations: nothing to change, only the redirect.
				if(IsShowOperations())
				{
				}
				else
				{
					// Switching from an operation to the service list selects the service owning
					// that operation so the selection carries over.
					if("operation".Equals(FramingNavigator.GetCommand()))
					{
						KuiOperation op = null;
						KuiWebService ws = null;
						
						try
						{
							op = KuiModel.GetOperation(OpId);
							// op is used without a null check, unlike OnCommand; a lookup
							// returning null would fail here.
							ws = op.GetWebService();
						}
						catch(KuiOperationNotFoundException e)
						{
							Exception toThrow = new TotalDisplayDevedException(this, GetTextOrKey("error.label.operationNotFound", new String[] {OpId}), "Cannot get Operation [" + OpId + "]", e);

							if(toThrow == e)
							{
								throw;
							}
							else
							{
								throw toThrow;
							}
						}
						catch(KuiWebServiceNotFoundException e)
						{
							// The message argument is the operation id, since no service id is
							// known at this point.
							Exception toThrow = new TotalDisplayDevedException(this, GetTextOrKey("error.label.webServiceNotFound", new String[] {OpId}), "Cannot get Web Service for Operation [" + OpId + "]", e);

							if(toThrow == e)
							{
								throw;
							}
							else
							{
								throw toThrow;
							}
						}

						WsId = ws.GetId();

						SetNavigationStateAttribute("wsid", WsId);
					}

					FramingNavigator.SetCommand("ws");
				}

				return CreateRedirectToSelf(true);
			}

			if(GetRequestContext().ConsumeAction(ACTION_DISCOVER))
			{
				// The Visual Studio flags are dropped so the next OnCommand takes the ordinary
				// navigation path.
				RemoveNavigationStateAttribute("sendMessage");
				RemoveNavigationStateAttribute("FromVs");

				// Set before Discover runs, so discovery works against that container model file.
				DevedModule.SetSimpleContainerModelFile();

				bool discovered = false;

				try
				{
					discovered = KuiModel.Discover();
				}
				catch(KomDiscoveryException e)
				{
					Exception toThrow = new TotalDisplayDevedException(this, GetTextOrKey("error.label.discoveryError"), "Discovery error", e);

					if(toThrow == e)
					{
						throw;
					}
					else
					{
						throw toThrow;
					}
				}

				FramingNavigator.SetCommand("resources");

				return CreateRedirectToSelf(true);
			}

			// Null lets the framework handle the forward itself, as documented above.
			return null;
		}

		/// <summary>
		/// Returns the currently displayed operation id.
		/// 
		/// Should be NULL if there is no operation currently display.
		/// </summary>
		/// <returns> String returns null if none are currently displayed. </returns>

		public virtual String GetOpId()
		{
			return OpId;
		}

		/// <summary>
		/// Returns the currently displayed WebService id.
		/// 
		/// Should be NULL if there is no Web service currently display.
		/// </summary>
		/// <returns> String returns null if none are currently displayed. </returns>

		public virtual String GetWsId()
		{
			return WsId;
		}

		/// <summary>
		/// Returns the list of web service managed by this application.
		/// </summary>
		/// <returns> IJCollection the collection of web services. </returns>

		public virtual IJCollection GetWebServices()
		{
			return KuiModel.GetWebServices();
		}

		/// <summary>
		/// Tells if the operation list should be displayed instead of the
		/// web service list.
		/// </summary>
		/// <returns> boolean if true, operation list should be displayed, if false
		/// 	the web service list should be dipslayed. </returns>

		public virtual bool IsShowOperations()
		{
			String showOperations = GetNavigationStateAttribute(STATE_SHOW_OPERATIONS);

			if(showOperations == null)
			{
				showOperations = "true";
			}

			// A missing attribute counts as true, so the operation list is the default view.
			return JBoolean.ValueOf(showOperations).BooleanValue();
		}

		/// <summary>
		/// Specifies if the operation list should be displayed instead of the
		/// web service list.
		/// </summary>

		public virtual void SetShowOperations(bool showOperations)
		{
			SetNavigationStateAttribute(STATE_SHOW_OPERATIONS, new JBoolean(showOperations).ToString());
		}

		/// <summary>
		/// Returns if the list of web service managed by this application
		/// is empty.
		/// </summary>
		/// <returns> true if the list is empty, false otherwise. </returns>

		public virtual bool IsWebServiceListEmpty()
		{
			return KuiModel.GetNbWebServices() == 0;
		}

		/// <summary>
		/// Returns the number of web services managed by this application.
		/// </summary>
		/// <returns> int the number of managed web services. </returns>
		public virtual int GetNbWebServicesManaged()
		{
			// Passes true, unlike IsWebServiceListEmpty, so the two may count different sets of
			// services.
			return KuiModel.GetNbWebServices(true);
		}
	}
}
