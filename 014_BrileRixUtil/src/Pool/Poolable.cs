/*
 * Declares the state changes a pooled item exposes: in use, idle, destroyed.
 */
namespace BrileRix.Util.Pool
{
  public interface Poolable
  {
    void   MarkInUse();
    void   MarkIdle();
    void   Destroy();
  }
}
