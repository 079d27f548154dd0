using System;
using static BrileRix.Products.Deved.Model.Log.KomQuery_Constants;
using System.Xml;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Metadata.Impl;
using BrileRix.Products.Deved.Model.Impl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;

namespace BrileRix.Products.Deved.Model.Log.Impl
{
/// <summary>
/// Describes one search over a web service's traffic log; ToXML turns it into the agent request and
/// Execute sends it and builds a KomQueryResultImpl.
/// </summary>
[System.Serializable]
public class KomQueryImpl : KomQuery {
 
  private bool _startInclusive;

  private bool _endInclusive;

  private string _endId;

  private string _startId;

  private long _endTime;

  private long _startTime;

  private int _direction;

  private int _maxReturned;

  private int _maxSearched;

  private KomQueryCriterion _criterion;

  private KomLogImpl _log;

  private KomAgentImpl _agent;

  private KomWebServiceImpl _webService;

  //##################################################
  //# Necessary constructors
  //##################################################

  public KomQueryImpl (KomQueryCriterion crit, KomLogImpl log) {
  #region AP_Constructor 
    
    // Defaults are set first so the assignments below override them: forward search, 20 results,
    // unlimited searched, both limits inclusive.
    _AP_Init ();

  #endregion 
    
    _criterion = crit; 
    _log       = log;
    // The web service and agent are taken from the log, so log must not be null; the deployment
    // must be a KomDeploymentBase or the cast throws.
    _webService= _log.GetWebServiceImpl ();
    _agent     = ((KomDeploymentBase)_webService.GetDeployment ()).GetAgent ();

  }

  public KomQueryImpl (KomLogImpl log)
    : this ( null , log) {
  }

  //##################################################
  //# Public methods
  //##################################################

  public override string ToString () {
    return ToXML ();
  }

  /// <summary>
  /// Builds the readFromMessageHistory request; element order here is the order the agent receives,
  /// and every BeginElement needs its matching EndElement.
  /// </summary>
  public virtual string ToXML () {
    XMLCreator xc = new XMLCreator ( false );
    xc.BeginElement ( "ap:readFromMessageHistory");
    xc.AddNamespaceAttr ( "ap" , "http://namespace.brilerix.com/amf" );

    xc.WriteElement ( "ap:trafficLogName" , _log.GetName ());

    xc.BeginElement ( "ap:search" );
    // The unlimited marker -1 is sent as Int32.MaxValue, because the request always carries a
    // maxReturned attribute.
    if ( _maxReturned == -1 )
      xc.AddAttr ( "maxReturned" , JInteger.ToString ( Int32.MaxValue ));
    else
      xc.AddAttr ( "maxReturned" , JInteger.ToString ( _maxReturned ));
    // Unlike maxReturned, an unlimited maxSearched is sent by leaving the attribute out entirely.
    if ( _maxSearched != -1 )
      xc.AddAttr ( "maxSearched" , JInteger.ToString ( _maxSearched ));

    // A direction outside the three constants writes no direction element; SetSearchDirection
    // keeps the field inside that set.
    switch ( _direction ) {
      case SEARCH_FORWARD:
        xc.WriteElement ( "ap:direction" , "forward");
        break;
      case SEARCH_BACKWARD:
        xc.WriteElement ( "ap:direction" , "backward");
        break;
      case SEARCH_CENTERED:
        xc.WriteElement ( "ap:direction" , "centered");
        break;
    }

    xc.BeginElement ( "ap:limits" );
    // A message ID wins over a time; a time of 0 means no start limit, so no start element is
    // written.
    if ( _startId != null ) {
      xc.BeginElement ( "ap:start" );
      xc.AddAttr ( "inclusive" , new JBoolean ( _startInclusive ).ToString ());
      xc.AddAttr ( "messageID" , _startId );
      xc.EndElement ();

    } else if ( _startTime != 0 ) {
      xc.BeginElement ( "ap:start" );
      xc.AddAttr ( "inclusive" , new JBoolean ( _startInclusive ).ToString ());
      xc.AddAttr ( "time" , JLong.ToString ( _startTime ));
      xc.EndElement ();
    }

    // The end limit follows the same rule: the ID first, then a non-zero time, otherwise no end
    // element.
    if ( _endId != null ) {
      xc.BeginElement ( "ap:end" );
      xc.AddAttr ( "inclusive" , new JBoolean ( _endInclusive ).ToString ());
      xc.AddAttr ( "messageID" , _endId );
      xc.EndElement ();

    } else if ( _endTime != 0 ) {
      xc.BeginElement ( "ap:end" );
      xc.AddAttr ( "inclusive" , new JBoolean ( _endInclusive ).ToString ());
      xc.AddAttr ( "time" , JLong.ToString ( _endTime ));
      xc.EndElement ();
    }

    xc.EndElement ();  // limits
    xc.EndElement ();  // search
  
    xc.BeginElement ( "ap:constraints" );
    // With no criterion the constraints element is still written, only empty.
    if ( _criterion != null ) _criterion.ToXML ( xc );
    xc.EndElement ();  // constraints

    xc.EndElement ();  // readFromMessageHistory

    return xc.ToString ();
  }

  ///<summary>
  /// Adds the specified expression to this query.
  ///</summary>
  public virtual void AddConjunct (KomQueryCriterion criterion) {
    // Join is handed the current criterion, which may be null, together with the new one, so the
    // first conjunct added to an empty query becomes the whole criterion.
    _criterion = ANDCriterion.Join ( new KomQueryCriterion[] { _criterion, criterion });
  }

  ///<summary>
  /// Sets the constraining criterion of this query to the specified
  /// criterion, wiping out the existing criteria.
  ///</summary>
  public virtual void SetCriterion (KomQueryCriterion criterion) {
    _criterion = criterion;
  }

  public virtual KomQueryCriterion GetCriterion () {
    return _criterion;
  }

  ///<summary>
  /// Sets the maximum number of results this query should return.  Provide
  /// <code>-1</code> for unlimited results.
  ///</summary>
  public virtual void SetMaximumReturned (int max) {
    _maxReturned = max;
  }

  public virtual int GetMaximumReturned () {
    return _maxReturned;
  }

  ///<summary>
  /// Sets the maximum number of results this query should search.  Provide
  /// <code>-1</code> for unlimited results.
  ///</summary>
  public virtual void SetMaximumSearched (int max) {
    _maxSearched = max;
  }

  public virtual int GetMaximumSearched () {
    return _maxSearched;
  }

  ///<summary>
  /// Sets the starting (i.e., earliest) date limit for this query (inclusive)
  /// to the specified date.  Any previously-set start message ID will be wiped
  /// out.
  ///</summary>
  public virtual void SetStartTime (long t) {
    // Start time and start ID exclude each other; setting one clears the other so ToXML never has
    // to pick between them.
    _startTime = t;
    _startId = null;
  }

  public virtual long GetStartTime () {
    return _startTime;
  }

  ///<summary>
  /// Sets the ending (i.e., latest) date limit for this query (inclusive) to
  /// the specified date.  Any previously-set end message ID will be wiped out.
  ///</summary>
  public virtual void SetEndTime (long t) {
    _endTime = t;
    _endId = null;
  }

  public virtual long GetEndTime () {
    return _endTime;
  }

  ///<summary>
  /// Sets the starting message ID limit for this query (inclusive) to the
  /// specified message ID.  Any previously-set start date will be wiped out.
  ///</summary>
  public virtual void SetStartId (string id) {
    // Clears the start time so that an ID set after a time is not followed by a stale time once
    // the ID is cleared with null.
    _startId = id;
    _startTime = 0;
  }

  public virtual string GetStartId () {
    return _startId;
  }

  ///<summary>
  /// Sets the ending message ID limit for this query (inclusive) to the
  /// specified message ID.  Any previously-set end date will be wiped out.
  ///</summary>
  public virtual void SetEndId (string id) {
    _endId = id;
    _endTime = 0;
  }

  public virtual string GetEndId () {
    return _endId;
  }

  ///<summary>
  /// Specifies whether the start of the search range (as specified in {@link
  /// #setStartTime} or {@link #setStartId}) is inclusive or exclusive.
  ///</summary>
  public virtual void SetStartInclusive (bool value) {
    _startInclusive = value;
  }

  ///<summary>
  /// Returns <code>true</code> if the start of the search range is inclusive,
  /// <code>false</code> if it is exclusive.
  ///</summary>
  public virtual bool IsStartInclusive () {
    return _startInclusive;
  }

  ///<summary>
  /// Specifies whether the end of the search range (as specified in {@link
  /// #setEndTime} or {@link #setEndId}) is inclusive or exclusive.
  ///</summary>
  public virtual void SetEndInclusive (bool value) {
    _endInclusive = value;
  }

  ///<summary>
  /// Returns <code>true</code> if the end of the search range is inclusive,
  /// <code>false</code> if it is exclusive.
  ///</summary>
  public virtual bool IsEndInclusive () {
    return _endInclusive;
  }

  ///<summary>
  /// Sets the direction that this query should progress from the starting
  /// limit.  This value must be one of the following: {@link #SEARCH_FORWARD},
  /// {@link #SEARCH_BACKWARD}, {@link #SEARCH_CENTERED}.
  ///</summary>
  public virtual void SetSearchDirection (int direction) {
    // Only the three direction constants are accepted; anything else throws and the current
    // direction is kept.
    if ( direction == KomQuery_Constants.SEARCH_FORWARD ||
         direction == KomQuery_Constants.SEARCH_BACKWARD ||
         direction == KomQuery_Constants.SEARCH_CENTERED  )
      _direction = direction;
    else
      throw new ArgumentException (
          "Illegal search direction value: " + direction );
  }

  public virtual int GetSearchDirection () {
    return _direction;
  }

  ///<summary>
  /// Executes this query, which consists of performing the search specified
  /// by this query against the web server message log specified by this
  /// query builder.
  ///</summary>
  public virtual KomQueryResult Execute () {
    // Sends the request to the agent and turns every returned exchange element into a
    // KomExchangeImpl; any failure is wrapped in KomQueryException.
    IJList results = new JLinkedList ();

    try {
      NamespaceMap ns = new NamespaceMap ();
      ns.Add ( "ap"      , "http://namespace.brilerix.com/amf"        );
      ns.Add ( "soap"    , "http://schemas.xmlsoap.org/wsdl/soap/"      );
      ns.Add ( "soapenv" , "http://schemas.xmlsoap.org/soap/envelope/"  );

      string xml = ToXML ();
      XMLContext agentRes = _agent.SendSOAPMessage ( xml );

      // The historyLimits element holds the log's first and last message times; when it is missing
      // both stay 0, which the result later reads as definite truncation.
      XPathExpression limitsExpr = XPathExpressionFactory.Create( "//ap:historyLimits" , ns);
      XPathExpression exchangeExpr = XPathExpressionFactory.Create ( "//ap:exchange" , ns);

      // Log start/end time info.
      long startLogTime = 0;
      long endLogTime = 0;
      XPathObject limitsResult = agentRes.Evaluate ( limitsExpr );
      NodeIterator itr = limitsResult.AsNodeSet ();
      XmlElement el = (XmlElement)itr.NextNode ();
      if ( el != null )
      {
        string sStartLogTime = el.GetAttribute ("firstMessageTime");
      
        // GetAttribute on an absent attribute gives an empty string, so the length test keeps 0
        // rather than trying to parse it.
        if ( sStartLogTime != null && sStartLogTime.Length > 0 )
        {
          startLogTime = JLong.ParseLong (sStartLogTime.Trim ());
        }
        
        string sEndLogTime   = el.GetAttribute ("lastMessageTime");
      
        if ( sEndLogTime != null && sEndLogTime.Length > 0 )
        {
          endLogTime = JLong.ParseLong (sEndLogTime.Trim ());
        }
      }

      XPathObject exchangesResult = agentRes.Evaluate ( exchangeExpr );

      NodeIterator nodeIter = exchangesResult.AsNodeSet ();
      for ( XmlElement elem = (XmlElement)nodeIter.NextNode (); elem != null; elem = (XmlElement) nodeIter.NextNode ()) {
        string id        = elem.GetAttribute ("messageID" , "http://namespace.brilerix.com/amf");
        string username  = elem.GetAttribute ("userName" , "http://namespace.brilerix.com/amf");
        // An empty user name is stored as null so that a blank attribute and an absent one look
        // the same.
        if ( username != null && username.Length == 0 )
          username = null;

        string operation = elem.GetAttribute ("operation" , "http://namespace.brilerix.com/amf");
        string faultCode = elem.GetAttribute ("faultCode" , "http://namespace.brilerix.com/amf");

        // elapsedTime, isFault and messageTime have no empty check, so a missing one throws from
        // the parse and fails the whole query.
        long elapsedTime = JLong.ParseLong (   elem.GetAttribute ( "elapsedTime" , "http://namespace.brilerix.com/amf"));
        bool isFault     = new JBoolean (      elem.GetAttribute ( "isFault" , "http://namespace.brilerix.com/amf")).BooleanValue ();
        long time        = JLong.ParseLong (   elem.GetAttribute ( "messageTime" , "http://namespace.brilerix.com/amf"));

        int statusCode = 0;
        // Status code is 1 for a fault and 0 otherwise; no other values are produced here.
        if ( isFault ) statusCode = 1;

        long requestSize = 0;
        string requestSizeStr = elem.GetAttribute ("requestSize" , "http://namespace.brilerix.com/amf");

        // The sizes are optional and default to 0 when blank.
        if ( requestSizeStr != null && requestSizeStr.Trim().Length > 0 ) {
          requestSize = JLong.ParseLong ( requestSizeStr.Trim() );
        }

        long responseSize = 0;
        string responseSizeStr = elem.GetAttribute ("responseSize" , "http://namespace.brilerix.com/amf");

        if ( responseSizeStr != null && responseSizeStr.Trim().Length > 0 ) {
          responseSize = JLong.ParseLong ( responseSizeStr );
        }

        string clientAddress = elem.GetAttribute("clientAddress"        , "http://namespace.brilerix.com/amf");
        string protocol      = elem.GetAttribute("protocol"             , "http://namespace.brilerix.com/amf");
        string method        = elem.GetAttribute("method"               , "http://namespace.brilerix.com/amf");
        string reqCT         = elem.GetAttribute("requestContentType"   , "http://namespace.brilerix.com/amf");
        string soapAction    = elem.GetAttribute("soapAction"           , "http://namespace.brilerix.com/amf");
        string respCT        = elem.GetAttribute("responseContentType"  , "http://namespace.brilerix.com/amf");
        string respStatus    = elem.GetAttribute("responseStatus"       , "http://namespace.brilerix.com/amf");

        JHashMap propMap = new JHashMap ();
        propMap.Put ( "clientAddress" , clientAddress );
        // The service name comes from this query's web service, not from the exchange element, so
        // every result carries the same service.
        propMap.Put ( "webServiceName" , KomUtils.GetServiceName (_webService.GetId()));
        propMap.Put ( "operationName" , KomUtils.GetOperationName (operation));
        propMap.Put ( "id" , id );
        propMap.Put ( "username" , username );
        propMap.Put ( "faultCode" , faultCode );
        propMap.Put ( "protocol" , protocol );
        propMap.Put ( "method" , method );
        propMap.Put ( "requestContentType" , reqCT );
        propMap.Put ( "responseContentType" , respCT );
        propMap.Put ( "soapAction" , soapAction );
        propMap.Put ( "responseStatus" , respStatus );
        results.Add ( new KomExchangeImpl (
                        _log,
                        _webService.GetId (),
                        operation,
                        propMap,
                        time,
                        elapsedTime,
                        statusCode,
                        ExtractMessage ( elem , true , requestSize ), ExtractMessage ( elem , false , responseSize )));
      }
      // Returns even when no exchanges matched; the list is then empty, never null.
      return new KomQueryResultImpl ( this , results, startLogTime, endLogTime );

    }
    catch ( System.Exception e )
    {
      // The request XML is added to the message so a failing query can be reproduced; the original
      // exception stays as the inner cause.
      System.Exception e2 = new KomQueryException ( "Error executing query: " + 
          ((e.Message == null) ? "" : e.Message) + 
          "\n\nMESSAGE: " + ((ToXML () == null) ? "" : ToXML ()) , e ); 
      throw e2;
    }
  }

  /// <summary>
  /// Returns the first direct child named request or response in the amf namespace, or null when
  /// the exchange has none.
  /// </summary>
  private KomMessageImpl ExtractMessage ( XmlElement el , bool request , long size ) 
  {
    string type = ( request ) ? "request" : "response";
    
    for ( XmlNode node = el.FirstChild; node != null; node = node.NextSibling )
    {
      if ( type.Equals ( node.LocalName ) &&
           "http://namespace.brilerix.com/amf".Equals ( NodeSupport.GetNamespaceURI ( node ) ))
      {
        string nodeXML = XMLUtils.GetNodeString (node);
        return new KomMessageImpl ( _log.GetWebServiceImpl () , nodeXML , request , size );
      }
    }
    return null;
  }

  //##################################################
  //# IMPLEMENTATION
  //##################################################

  #region AP_Attribute 
  private void _AP_Init () {
    _startInclusive = true;
    _endInclusive = true;
    _endId = null;
    _startId = null;
    _endTime = 0;
    _startTime = 0;
    _direction = SEARCH_FORWARD;
    _maxReturned = 20;
    _maxSearched = -1;
    _criterion = null;
    _log = null;
    _agent = null;
    _webService = null;
  }

  #endregion 
}
}
