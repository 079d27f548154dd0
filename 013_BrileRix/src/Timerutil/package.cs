/*
 * Holds the timer utility package name and creates its Errors text manager, which
 * AgentTimerException uses to look up messages.
 */
using BrileRix.Util.Text;

namespace BrileRix.Timerutil
{
    public class Package
    {
        public const string NAME = "com.brilerix.agent.timerutil";
        
        public static readonly TextManager Errors;
        static Package()
        {
            Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof(BrileRix.Timerutil.Package));
        }
    }
}
