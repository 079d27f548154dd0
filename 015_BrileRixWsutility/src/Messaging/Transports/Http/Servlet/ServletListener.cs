/*
 * Message listener named "servlet" whose Init and Dispose do nothing, so it serves only to supply
 * that name.
 */
using BrileRix.Framework.Servlet;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Service;


namespace BrileRix.Wsutility.Messaging.Transports.Http.Servlet {
	public class ServletListener : MessageListener {
		public virtual string GetName() {
			return "servlet";
		}

		public virtual void Init(MessageService service) {
		}


		public virtual void Dispose() {

		}
	}
}
