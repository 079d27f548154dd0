namespace BrileRix.Products.Deved.Ui.Common
{
    /// <summary> Action and command constants for page handlers that pass control to the MainPageHandler.</summary>
    public abstract class ToolPageHandlerInterface_Constants
    {
        /// <summary>
        /// Action names that page handlers use when handing control back to the MainPageHandler.
        /// </summary>
        public const string ACTION_DONE = "done";
        public const string ACTION_CANCEL = "cancel";
        /// <summary>
        /// Value that marks a command as on.
        /// </summary>
        public const string CMD_ON = "1";
    }
}
