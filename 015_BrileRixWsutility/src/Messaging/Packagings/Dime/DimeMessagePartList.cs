using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Packagings.Dime
{
  /// <summary>
  /// The parts of a DIME-packaged message.
  /// </summary>
  public interface DimeMessagePartList : MessagePartList {
  }
}
