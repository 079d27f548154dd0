/*
 * Holds the resource keys that the Deved pages pass to text lookups such as GetTextOrKey and
 * GetTextOrNull. Each constant is a lookup key, not display text, so the wording users see comes
 * from the localized resources. The class is abstract and has only constants, so it is used only
 * through its static members.
 */
namespace BrileRix.Products.Deved.Ui.Common {
	/// <summary> An in lined implementation of constants for interfaces.</summary>
	public abstract class DevedI18N_Constants {
		/// <summary>
		/// GetProductVersion looks up this same key as a literal string, so a change here must also
		/// be made there.
		/// </summary>
		public const string I18N_APPLICATION_NAME = "application.name";
		public const string I18N_WINDOW_TITLE = "window.title";
		public const string I18N_BUTTON_CANCEL = "button.label.cancel";
		public const string I18N_BUTTON_RESOURCES = "button.label.resources";
		/// <summary>
		/// This holds the same key as I18N_BUTTON_RESOURCES, so the window title and the button
		/// label look up the same text.
		/// </summary>
		public const string I18N_WINDOW_TITLE_RESOURCES = "button.label.resources";
		/// <summary>
		/// GetFlashLocale uses this entry as a switch. When the entry is missing or no longer than
		/// three characters, Flash gets an empty locale; otherwise Flash gets the request locale.
		/// </summary>
		public const string I18N_LOCALIZE_FLASH = "control.localize_flash";
		public const string I18N_WEB_SERVICE = "label.webService";
		public const string I18N_OPERATION = "label.operation";
		/// <summary>
		/// Days, hours and minutes each have a separate singular key and plural key.
		/// </summary>
		public const string I18N_DAY = "label.day";
		public const string I18N_DAYS = "label.days";
		public const string I18N_HOUR = "label.hour";
		public const string I18N_HOURS = "label.hours";
		public const string I18N_MINUTE = "label.minute";
		public const string I18N_MINUTES = "label.minutes";
		public const string I18N_REQUEST = "label.request";
		public const string I18N_RESPONSE = "label.response";
		public const string I18N_FAULT = "label.fault";
		public const string I18N_TAB_PERFORMANCE = "tab.label.performance";
		public const string I18N_TAB_MESSAGES = "tab.label.messages";
		public const string I18N_ERROR_LOG_DISPLAY_TITLE = "log.display.title";
		public const string I18N_ERROR_LOG_DISPLAY_FILE = "log.display.file";
		public const string I18N_ERROR_LOG_CANNOT_OPEN = "log.display.cannotOpenFile";
		/// <summary>
		/// The keys from here through I18N_XML_REQUEST_FORMAT_ERROR share the error prefix.
		/// DevedExceptionPageHandler passes the text for I18N_DISCOVERY_ERROR to
		/// TotalDisplayDevedException when rediscovery fails.
		/// </summary>
		public const string I18N_ERROR_WINDOW_TITLE = "error.windowTitle";
		public const string I18N_INTERNAL_ERROR = "error.label.internalError";
		public const string I18N_OPERATION_NOT_FOUND = "error.label.operationNotFound";
		public const string I18N_WEB_SERVICE_NOT_FOUND = "error.label.webServiceNotFound";
		public const string I18N_WEB_SERVICE_NOT_FOUND_FOR_OPERATION = "error.label.webServiceNotFoundForOperation";
		public const string I18N_GET_OPERATION_METRICS_ERROR = "error.label.getOperationMetrics";
		public const string I18N_GET_WEB_SERVICE_METRICS_ERROR = "error.label.getWebServiceMetrics";
		public const string I18N_GET_OPERATION_MESSAGES_ERROR = "error.label.getOperationMessages";
		public const string I18N_GET_WEB_SERVICE_MESSAGES_ERROR = "error.label.getWebServiceMessages";
		public const string I18N_FLASH_INTERACTION_ERROR = "error.label.flashInteractionError";
		public const string I18N_DISCOVERY_ERROR = "error.label.discoveryError";
		public const string I18N_CANNOT_SHOW_FIRST_WEB_SERVICE = "error.label.cannotShowFirstWebService";
		public const string I18N_NO_OPERATION_TO_SEND_MESSAGE_ERROR = "error.label.noOperationToSendMessage";
		public const string I18N_ACTIVATION_ERROR = "error.label.activationError";
		public const string I18N_CANNOT_GET_DEPLOYMENT_ERROR = "error.label.cannotGetDeploymentError";
		public const string I18N_LOG_LEVEL_ERROR = "error.label.logLevelError";
		public const string I18N_URL_FORMAT_ERROR = "error.label.urlFormatError";
		public const string I18N_INVALID_MESSAGE_COUNT_ERROR = "error.label.invalidMessageCountError";
		public const string I18N_TRANSPORT_EXCEPTION = "error.label.transportException";
		public const string I18N_XML_REQUEST_FORMAT_ERROR = "error.label.xmlRequestFormatError";
		/// <summary>
		/// The manager keys use their own manager.label prefix, separate from the error keys.
		/// </summary>
		public const string I18N_MANAGER_NO_CONTAINER = "manager.label.noContainer";
		public const string I18N_MANAGER_UNKNOWN_ACTION = "manager.label.unknownAction";
		public const string I18N_MANAGER_DEPLOYMENT_NOT_FOUND = "manager.label.deploymentNotFound";
		public const string I18N_MANAGER_EXCEPTION = "manager.label.exception";
		public const string I18N_MANAGER_OK = "manager.label.ok";
	}
}
