/*
 * Fixed set of named exchange properties that query criteria can compare against, each pairing an
 * "ap:"-prefixed name with the type of value it holds. Each instance is a static singleton built
 * through KomProperty's constructor, so every type argument is checked against
 * KomQueryValue.ALLOWED_VALUE_TYPES when this class is initialized. A type outside that list would
 * throw during type initialization. When serialized, each property writes only its name inside an
 * ap:property element.
 */
using System;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;

namespace BrileRix.Products.Deved.Model.Log
{
/// <summary>
/// The class is sealed and its constructor is protected internal, so new instances can only be
/// created inside this assembly.
/// </summary>
public sealed class KomPredefinedProperty : KomProperty {

  private static readonly IJMap PROPERTY_TYPES = new JHashMap ();

  public static readonly KomPredefinedProperty USERNAME = 
        new KomPredefinedProperty ( "ap:username" , typeof (System.String)); 
  public static readonly KomPredefinedProperty ENCODING = 
        new KomPredefinedProperty ( "ap:encoding" , typeof (System.String)); 
  public static readonly KomPredefinedProperty OPERATION = 
        new KomPredefinedProperty ( "ap:operation" , typeof (System.String)); 
  public static readonly KomPredefinedProperty MESSAGE_ID = 
        new KomPredefinedProperty ( "ap:messageID" , typeof (System.String)); 
  public static readonly KomPredefinedProperty FAULT_CODE = 
        new KomPredefinedProperty ( "ap:faultCode" , typeof (System.String)); 
  public static readonly KomPredefinedProperty CLIENT_ADDRESS = 
        new KomPredefinedProperty ( "ap:clientAddress" , typeof (System.String)); 
  /// <summary>
  /// Elapsed time and both message sizes are typed JInteger. A constant built with
  /// KomQueryValue(int) serializes with the matching "integer" type.
  /// </summary>
  public static readonly KomPredefinedProperty ELAPSED_TIME = 
        new KomPredefinedProperty ( "ap:elapsedTime" , typeof (BrileRix.Framework.Lang.JInteger)); 
  public static readonly KomPredefinedProperty REQUEST_SIZE = 
        new KomPredefinedProperty ( "ap:requestSize" , typeof (BrileRix.Framework.Lang.JInteger)); 
  public static readonly KomPredefinedProperty RESPONSE_SIZE = 
        new KomPredefinedProperty ( "ap:responseSize" , typeof (BrileRix.Framework.Lang.JInteger)); 
  public static readonly KomPredefinedProperty IS_FAULT = 
        new KomPredefinedProperty ( "ap:isFault" , typeof (BrileRix.Framework.Lang.JBoolean)); 

  //##################################################
  //# Necessary constructors
  //##################################################

  protected internal KomPredefinedProperty ( string name , System.Type valueType )
    : base ( name , valueType ) {
  }
}
}
