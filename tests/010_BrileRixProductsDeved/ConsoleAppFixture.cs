using BrileRix.Tests.Awpx;

namespace BrileRix.Tests.Deved
{
    /// <summary>
    /// The console's web application and the agent's application it manages (with the test
    /// service Echo.asmx), started with 010_BrileRixProductsDeved/webapp/start.sh; the console's
    /// deployment is set to the agent's application.
    /// </summary>
    public class ConsoleAppFixture : PageAppFixture
    {
        public ConsoleAppFixture()
            : base("010_BrileRixProductsDeved/webapp/start.sh", "brilerix-console-test", "tests/002_BrileRixAgentNS/webapp",
                   "/ui/main.xhtml", "BrileRix Express", "BRILERIX_PORT", "8120", "BRILERIX_FCGI_PORT", "9120",
                   "BRILERIX_AGENT_PORT", "8121", "BRILERIX_AGENT_FCGI_PORT", "9121")
        {
        }
    }
}
