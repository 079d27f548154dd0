/*
 * Listener lifecycle contract: Init, Start and Stop each receive the AgentConfig; Dispose takes
 * none.
 */
namespace BrileRix.AgentNS {
	public interface AgentMessageListener {
		void Init(AgentConfig conf);
		void Start(AgentConfig conf);
		void Stop(AgentConfig conf);
		void Dispose();
	}
}
