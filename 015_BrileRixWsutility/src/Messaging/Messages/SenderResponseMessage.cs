namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <summary>
  /// The response a sender received from the endpoint a request was forwarded to.
  /// </summary>
  public interface SenderResponseMessage : ResponseMessage {
  }
}
