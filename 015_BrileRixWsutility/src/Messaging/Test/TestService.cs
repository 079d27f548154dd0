/*
 * Message service for tests that hands out a new TestMessageProcessor for each request, bound to
 * this service, the listener and the request path.
 */
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Wsutility.Messaging.Service;

namespace BrileRix.Wsutility.Messaging.Test
{
    public class TestService : MessageService
    {
        public TestService()
        {
        }

        public virtual MessageProcessor StartRequest(MessageListener listener, string path)
        {
            string lname = listener.GetName();
            string id = Support.ToString(lname) + "::" + Support.ToString(path);
            return new TestMessageProcessor(this, listener, path);
        }
    }
}
