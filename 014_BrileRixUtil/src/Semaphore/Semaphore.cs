namespace BrileRix.Util.Semaphore
{
  /// <summary>
  /// Multi-process semaphore.
  /// 
  /// An interface to describe a multi-process Semaphore.  The term multi-process
  /// here means that any number of processes can use it to communicate with each
  /// other via the same shared semaphore.
  /// 
  /// A semaphore can have a value assigned to it.  The default value will be zero. 
  /// An instance of a processes can be in two states with respect to the Semaphore: 
  /// waiting to acquire it or has the Semaphore and being free to modify its value.
  /// 
  /// The ID is meaningful to the underlying Semaphore implementation.  Acquiring a
  /// semaphore in only possible in a "round-robin"/FIFO order.
  /// 
  /// The operations on the Semaphore do not support any timeouts at this point.
  /// 
  /// </summary>
  public interface Semaphore
  {
    /// <summary>
    /// Identifier meaningful to the underlying implementation, shared by every process using this
    /// semaphore.
    /// </summary>
    int GetId();

    // blocking operation
    bool Acquire();
    /// <summary>
    /// Must follow a successful Acquire, handing the semaphore on in FIFO order.
    /// </summary>
    void Release();    
  }
}
