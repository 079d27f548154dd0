namespace BrileRix.AgentNS.Subscribe
{
	/// <summary>
	/// A named message receiver that can be sent raw bytes and terminated.
	/// </summary>
	public interface Subscriber
    {
        string GetName();

        void Send (byte[] message);

        bool IsValid();
        void Terminate();
    }
}
