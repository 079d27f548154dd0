/*
 * Criterion comparing two query objects as strictly less-than, named by the ap:lessThan element
 * passed to the base constructor.
 */
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Model.Log
{
public class LTCriterion : KomQueryCriterion {

  //##################################################
  //# Necessary constructors
  //##################################################

  public LTCriterion (KomQueryObject left, KomQueryObject right)
    : base ( left , right , "ap:lessThan") {
  }
}
}
