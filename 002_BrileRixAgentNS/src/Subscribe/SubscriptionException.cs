namespace BrileRix.AgentNS.Subscribe {
    ///<summary>Signals an error in the Subscription Module.</summary>

    [System.Serializable]
    public class SubscriptionException:System.Exception {
    /// <summary>
    /// Needed because Publisher.AddSubscriber throws this exception when the source does not exist.
    /// </summary>
    public SubscriptionException() { }
    public SubscriptionException(string s):base(s) { }
    }
}
