/*
 * DataHolderImpl subtype built from a DataHolderClass.
 */
namespace BrileRix.DataStore.Support
{
  using BrileRix.DataStore.Data;

  public class DObject : DataHolderImpl
  {
    /// <summary>
    /// The base constructor's second argument is always false here.
    /// </summary>
    public DObject(DataHolderClass clazz) : base(clazz, false) {
    }
  }
}
