using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Packagings.Dime
{
  /// <summary>
  /// A message carried in a DIME record, owning its content.
  /// </summary>
  public interface DimeMessage : Message, MessageContentOwner {
  }
}
