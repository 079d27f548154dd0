/*
 * Exception carrying a message and optional cause, catchable as DataStoreException.
 */
namespace BrileRix.DataStore.Store
{
  using System;

[Serializable]
  public class StoreConfigException : DataStoreException
  {
    public StoreConfigException(String msg) : base(msg) {
    }

    /// <summary>
    /// Keeps the underlying exception as the cause.
    /// </summary>
    public StoreConfigException(String s, Exception throwable) : base(s,throwable) {
    }
  }
}
