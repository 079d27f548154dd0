namespace BrileRix.AgentNS.Subscribe {
    /// <summary>
    /// Interface implemented by subscriber objects.
    /// </summary>
    public interface Subscriber {
        /// <summary>
        ///Returns the name of the subscriber, for internal purposes.
        ///</summary>
        string GetName();

        /// <summary>
        ///Tells whether this subscriber is still considered to be valid.
        ///Check here whether it is appropriate to remove an unresponsive subscriber.
        ///</summary>
        bool IsValid();
        
        /// <summary>
        ///Sends a sequence of bytes to the subscriber.
        ///</summary>
        void Send(byte[] bytes);

        /// <summary>
        ///Called when subscriber is no longer needed. Can be used to free up resources.
        ///</summary>
        void Terminate();
    }
}
