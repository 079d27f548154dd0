/*
 * Declares checks, given the pool, for creating or reusing items, plus creation itself.
 */
namespace BrileRix.Util.Pool
{
  public interface PoolablePolicy
  {
    bool        CanCreate( Pool pool );
    bool        CanReuse( Pool pool, Poolable item );
    Poolable    Create( Pool pool );    
  }
}
