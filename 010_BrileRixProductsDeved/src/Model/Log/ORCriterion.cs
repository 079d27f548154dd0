/*
 * Disjunction of two criteria, plus a helper that folds an array of criteria into a single
 * left-nested OR chain.
 */
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Model.Log
{
public class ORCriterion : KomQueryCriterion {

  //##################################################
  //# Necessary constructors
  //##################################################

  public ORCriterion (KomQueryCriterion left, KomQueryCriterion right)
    : base ( left , right , "ap:or") {
  }

  //##################################################
  //# IMPLEMENTATION
  //##################################################

  public static KomQueryCriterion Join ( KomQueryCriterion[] array ) {
    if ( array == null || array.Length == 0 ) return null;

    KomQueryCriterion result = null;
    // Null entries are skipped, and a lone non-null entry is returned unwrapped. For example, [a,
    // null, b, c] yields OR(OR(a, b), c), while an all-null array returns null.
    for ( int i = 0; i < array.Length; i++ ) {
      if ( array [i] != null ) {
        if ( result != null ) {
          result = new ORCriterion ( result , array [i]);
        } else {
          result = array [i];
        }
      }
    }

    return result;
  }
}
}
