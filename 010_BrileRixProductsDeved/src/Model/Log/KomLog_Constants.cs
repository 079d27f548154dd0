/*
 * Integer codes for a log's logging level, from -1 for an unknown level through 2 for logging only
 * faults.
 */
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Impl;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Products.Deved.Model.Log.Impl;

namespace BrileRix.Products.Deved.Model.Log
{
public abstract class KomLog_Constants {
  public const int LOG_LEVEL_UNKNOWN = -1;
  public const int LOG_LEVEL_NONE = 0;
  public const int LOG_LEVEL_ALL = 1;
  public const int LOG_LEVEL_FAULTS_ONLY = 2;
}
}
