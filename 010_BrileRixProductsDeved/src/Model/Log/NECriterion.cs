/*
 * Criterion comparing two query objects for inequality, named by the ap:notEquals element passed
 * to the base constructor.
 */
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Model.Log
{
public class NECriterion : KomQueryCriterion {

  //##################################################
  //# Necessary constructors
  //##################################################

  public NECriterion (KomQueryObject left, KomQueryObject right)
    : base ( left , right , "ap:notEquals") {
  }
}
}
