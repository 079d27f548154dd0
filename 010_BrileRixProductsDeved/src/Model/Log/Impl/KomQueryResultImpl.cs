using System;
using static BrileRix.Products.Deved.Model.Log.KomQueryResult_Constants;

using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Model.Log.Impl
{
/// <summary>
/// Holds one query's exchanges with the log's first and last message times, and judges whether the
/// results may be incomplete.
/// </summary>
public class KomQueryResultImpl : KomQueryResult {

  private KomQueryImpl _query;

  private IJList _results;

  private long _startLogTime;

  private long _endLogTime;

  public KomQueryResultImpl (
      KomQueryImpl  query ,
      IJList        results , 
      long          startLogTime , 
      long          endLogTime) {
  #region AP_Constructor 
    
    _AP_Init ();

  #endregion 
    _query   = query;  
    _results = results;
    _startLogTime = startLogTime;
    _endLogTime = endLogTime;
  }

  //##################################################
  //# Public methods
  //##################################################

  ///<summary>
  /// Returns a reference to the query (if any) that produced these results.
  ///</summary>
  public virtual KomQuery GetQuery () {
    return _query;
  }

  public virtual long GetStartLogTime () {
    return _startLogTime;
  }

  /** Returns the timestamp of the start of the queried log.
   * @return <code>null</code> if there is no data in the log            */
  public virtual JDate GetStartLogDate () {
    // A time of 0 or less means the log reported no limit, so null is returned instead of a date.
    if ( _startLogTime > 0 ) return new JDate (_startLogTime); else return null;
  }

  public virtual long GetEndLogTime () {
    return _endLogTime;
  }

  /** Returns the timestamp of the end of the queried log.               
   * @return <code>null</code> if there is no data in the log            */
  public virtual JDate GetEndLogDate () {
    if ( _endLogTime > 0 ) return new JDate (_endLogTime); else return null;
  }

  ///<summary>
  /// Returns a list of {@link KomExchange} instances.
  ///</summary>    
  public virtual IJList GetResults () {
    return _results;
  }

  ///<summary>
  /// Returns an integer indicating whether the underlying query has been
  /// truncated and, if so, whether this has occurred <i>definitely</i> or
  /// <i>possibly</i>.  This method will return one of the following values:
  ///<ul>
  ///<li><code>Query.NO_QUERY_TRUNCATION</code>: indicates that definitely no
  ///<li>query truncation has occurred.<p>
  ///<li><code>Query.POSSIBLE_QUERY_TRUNCATION</code>: indicates that the query
  ///<li>specified a time limit (via {@link Query#setStartTime(long)} or
  ///<li>{@link Query#setEndTime(long)}) before the beginning of the audit
  ///<li>trail, so the query <i>may</i> have been truncated due to the query
  ///<li>search reaching the end of the available logs.  If a search limit is
  ///<li>all that was specified, then this method will never return this value
  ///<li>&mdash; rather, it will return {@link
  ///<li>Query#DEFINITE_QUERY_TRUNCATION} (if truncation definitely occurred) or
  ///<li>{@link Query#NO_QUERY_TRUNCATION} (if truncation definitely did not
  ///<li>occurr).<p>
  ///<li><code>Query.DEFINITE_QUERY_TRUNCATION</code>: indicates than query
  ///<li>truncation has occurred <i>definitely</i> &mdash; the query did not
  ///<li>find the "first" record it was looking for.<p>
  ///</ul>
  ///</summary>
  public virtual int IsQueryTruncated () {
    // A 0 log time means the agent sent no history limits, taken as a log with no data, which is
    // reported as definite truncation.
    if ( _startLogTime == 0 || _endLogTime == 0 ) {
      return DEFINITE_QUERY_TRUNCATION;
    }

    // The whole log begins after the requested end time, so nothing requested can be there.
    if ( _query.GetEndTime () != 0 ) {
      if ( _startLogTime > _query.GetEndTime () ) {
        return DEFINITE_QUERY_TRUNCATION;
      }
    }
    // The requested start lies before the log's first message, so older data may have been dropped
    // from the log.
    if ( _query.GetStartTime () != 0 ) {
      if ( _startLogTime > _query.GetStartTime () ) {
        return POSSIBLE_QUERY_TRUNCATION;
      }
    }
    // Forward and centered searches must find their start ID among the results; a backward search
    // must find its end ID instead.
    if ( _query.GetSearchDirection () == KomQuery_Constants.SEARCH_FORWARD ||
         _query.GetSearchDirection () == KomQuery_Constants.SEARCH_CENTERED   
        ) {
      if ( _query.GetStartId () != null ) {
        if ( ! ( this.Exists ( _query.GetStartId () ))) {
          return DEFINITE_QUERY_TRUNCATION;
        }
      }
    } else {
      if ( _query.GetEndId () != null ) {
        if ( ! ( this.Exists ( _query.GetEndId () ))) {
          return DEFINITE_QUERY_TRUNCATION;
        }
      }   
    }

    return NO_QUERY_TRUNCATION;
  }

  //##################################################
  //# IMPLEMENTATION
  //##################################################
  private bool Exists (string id) {
    // Linear search over the results; every element must be a KomExchange with a non-null ID.
    IJIterator i = _results.Iterator ();
    while (i.HasNext()) {
      KomExchange exchange = (KomExchange) i.Next ();
      if ( exchange.GetId().Equals (id) ) {
        return true;
      }
    }
    return false;
  }

  #region AP_Attribute 
  private void _AP_Init () {
    _query = null;
    _results = null;
    _startLogTime = 0;
    _endLogTime = 0;
  }

  #endregion 
}
}
