/*
 * Truncation codes returned by KomQueryResultImpl.IsQueryTruncated, from none (0) through possible
 * (1) to definite (2).
 */
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Model.Log
{
public abstract class KomQueryResult_Constants {
  public const int NO_QUERY_TRUNCATION = 0;
  public const int POSSIBLE_QUERY_TRUNCATION = 1;
  public const int DEFINITE_QUERY_TRUNCATION = 2;
}
}
