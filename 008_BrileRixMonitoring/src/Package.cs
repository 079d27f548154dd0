using BrileRix.Framework;
using BrileRix.Util.Text;

namespace BrileRix.Monitoring
{
    /// <summary>
    /// This package contains the classes required to implement monitoring. This class contains
    /// constant values used by the monitoring package.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// This name identifies the component and keys its error catalogue.
        /// </summary>
        public const string NAME = "com.brilerix.agent.monitoring";
        public readonly static TextManager Errors;

        static Package()
        {
            // Error texts not found under this package's name fall back to the agent's own
            // catalogue, so agent messages stay available here.
            Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof(Package));
        }
    }
}
