/*
 * Query sentinels: -1 means unlimited counts or the latest timestamp, 0 or null mean no limit, and
 * 0 to 2 select the search direction.
 */
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Model.Log
{
public abstract class KomQuery_Constants {
  public const int MAXIMUM_RETURNED_UNLIMITED = -1;
  public const int MAXIMUM_SEARCHED_UNLIMITED = -1;
  public const long TIMESTAMP_LATEST = -1;
  public const long TIMESTAMP_NONE = 0;
  public const string ID_NONE = null;
  public const int SEARCH_FORWARD = 0;
  public const int SEARCH_BACKWARD = 1;
  public const int SEARCH_CENTERED = 2;
}
}
