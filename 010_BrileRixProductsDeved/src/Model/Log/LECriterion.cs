/*
 * Criterion comparing two query objects as less-or-equal, named by the ap:lessOrEquals element
 * passed to the base constructor.
 */
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Model.Log
{
public class LECriterion : KomQueryCriterion {

  //##################################################
  //# Necessary constructors
  //##################################################

  public LECriterion (KomQueryObject left, KomQueryObject right)
    : base ( left , right , "ap:lessOrEquals") {
  }
}
}
