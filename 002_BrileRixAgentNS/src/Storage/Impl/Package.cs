/*
 * Holds the package name that FileStorage prefixes to its logger name.
 */
namespace BrileRix.AgentNS.Storage.Impl {
  public class Package {
    public const string NAME = "com.brilerix.agent.storage.impl";
  }
}
