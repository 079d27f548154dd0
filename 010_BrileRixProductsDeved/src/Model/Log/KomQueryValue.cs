/*
 * Wraps a constant used in query criteria and checks its declared type against three allowed
 * types. It coerces the raw value into the string written as an ap:const element, together with a
 * matching XML type name. The bool, int and string constructors box their argument into JBoolean,
 * JInteger or String and delegate to the general constructor. That constructor validates the
 * arguments and calls Coerce once. No member changes the stored string afterwards.
 */
using System;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Products.Deved.Model.Log
{
public class KomQueryValue : KomQueryObject {
  /// <summary>
  /// Only membership matters: IsAcceptableValueType scans the whole array. KomProperty validates
  /// against the same list.
  /// </summary>
  public static readonly Type[] ALLOWED_VALUE_TYPES = 
                                  new Type[] { 
                                                typeof (System.String) , 
                                                typeof (BrileRix.Framework.Lang.JInteger) , 
                                                typeof (BrileRix.Framework.Lang.JBoolean) };

  private System.Type _valueType = null;

  private object _rawValue = null;

  /// <summary>
  /// Text written as the value attribute, filled once by Coerce; _rawValue keeps the caller's
  /// original object.
  /// </summary>
  private string _value = null;

  //##################################################
  //# Necessary constructors
  //##################################################

  public KomQueryValue ( bool rawValue ) : this (
      typeof (BrileRix.Framework.Lang.JBoolean), (( rawValue ) ? 
                                                              BrileRix.Framework.Lang.JBoolean.TRUE : BrileRix.Framework.Lang.JBoolean.FALSE) ) {
  }

  public KomQueryValue ( int rawValue ) : this (
      typeof (BrileRix.Framework.Lang.JInteger), new BrileRix.Framework.Lang.JInteger ( rawValue )) {
  }

  public KomQueryValue ( string rawValue ) : this ( typeof (System.String), rawValue ) {
  }

  public KomQueryValue ( System.Type valueType , object rawValue ) {
  #region AP_Constructor 
    
    _AP_Init ();

  #endregion 
    
    _valueType = valueType;
    _rawValue = rawValue;

    // Null is checked before the type, so a null raw value reports this error even when the type
    // is also illegal.
    if ( rawValue == null ) {
      throw new System.NullReferenceException ("Raw value cannot be null");
    }

    if ( ! ( KomQueryValue.IsAcceptableValueType ( valueType ) )) {
      throw new System.ArgumentException ( "Illegal value type '" + 
                                            valueType.FullName + "'.  "
                                            + "Acceptable value types: " +
                                            Arrays.AsList (KomQueryValue.ALLOWED_VALUE_TYPES) );
    }
    
    // For coercing the value into the XML types
    Coerce (); 
  }

  //##################################################
  //# IMPLEMENTATION
  //##################################################

  private void Coerce () {
    // A String type accepts any raw object through its ToString, so a String-typed value built
    // from a JInteger does not throw.
    if ( _valueType == typeof (System.String) ) {
      _value = _rawValue.ToString ();
    } 
    else if ( _valueType == typeof (BrileRix.Framework.Lang.JInteger) ) {
      BrileRix.Framework.Lang.JInteger i = null;
      // An integer comes either from a string parsed by the JInteger constructor or from any
      // JNumber narrowed through IntValue. Any other raw type leaves i null and throws below.
      if ( _rawValue is System.String ) {
        i = new BrileRix.Framework.Lang.JInteger ( (System.String) _rawValue );
      } else if ( _rawValue is BrileRix.Framework.Lang.JNumber ) {
        i = new BrileRix.Framework.Lang.JInteger ( ((BrileRix.Framework.Lang.JNumber) _rawValue).IntValue () );
      }
      if ( i == null ) {
        throw new System.ArgumentException ("Cannot coerce '" + _rawValue + "' into an integer value");
      }
      _value = i.ToString ();
    }
    else if ( _valueType == typeof (BrileRix.Framework.Lang.JBoolean) ) {
      BrileRix.Framework.Lang.JBoolean b = null;
      if ( _rawValue is BrileRix.Framework.Lang.JBoolean ) {
        b = (BrileRix.Framework.Lang.JBoolean) _rawValue;
      } else if ( _rawValue is System.String ) {
        // Only the exact lower-case strings "true" and "false" are accepted. "TRUE" or "yes" leave
        // b null and cause the ArgumentException below.
        if ( "true".Equals ( _rawValue ) || "false".Equals ( _rawValue ) ) {
          b = new BrileRix.Framework.Lang.JBoolean ( (System.String) _rawValue );
        }
      } else if (_rawValue is BrileRix.Framework.Lang.JFloat || _rawValue is BrileRix.Framework.Lang.JDouble) {
        // JFloat and JDouble are tested before the general JNumber branch so a fraction is judged
        // as a double. For example, 0.5 is nonzero and becomes true.
        double d = ((BrileRix.Framework.Lang.JNumber) _rawValue).DoubleValue();
        b = new BrileRix.Framework.Lang.JBoolean ( ! ( d == 0 ));
      } else if ( _rawValue is BrileRix.Framework.Lang.JNumber ) {
        // Other numbers are tested as longs: 3 gives true and 0 gives false.
        long l = ((BrileRix.Framework.Lang.JNumber) _rawValue).LongValue ();
        b = new BrileRix.Framework.Lang.JBoolean ( ! ( l == 0 ));
      }
      if ( b == null ) {
        throw new System.ArgumentException ("Cannot coerce '" + _rawValue + "' into a boolean value");
      }
      _value = b.ToString ();
    }
  }

  /// <summary>
  /// Requires an exact Type match against the list. Null matches nothing and returns false.
  /// </summary>
  public static bool IsAcceptableValueType (System.Type valueType) {
    bool isAccept = false;
    for ( int i = 0; i < ALLOWED_VALUE_TYPES.Length; i++ ) 
      if ( valueType == ALLOWED_VALUE_TYPES [i])
        isAccept = true;
    return isAccept;
  }

  public virtual System.Type GetValueType () {
    return _valueType;
  }

  /// <summary>
  /// Null can only come from a type outside the allowed list, which the constructor rejects. A
  /// constructed value therefore always maps to one of the three names.
  /// </summary>
  public virtual string GetXMLType () {
    if ( _valueType == typeof (System.String) ) {
      return "string";
    }
    else if ( _valueType == typeof (BrileRix.Framework.Lang.JInteger) ) {
      return "integer";
    }
    else if ( _valueType == typeof (BrileRix.Framework.Lang.JBoolean) ) {
      return "boolean";
    }
    return null;
  }

  public virtual object GetRawValue () {
    return _rawValue;
  }

  public virtual string GetValue () {
    return _value;
  }

  //##################################################
  //# IMPLEMENTATION
  //##################################################

  public override void ToXML (XMLCreator xc) {
    // Emits an ap:const element whose type and value come from GetXMLType and the coerced string.
    // For example, KomQueryValue(true) writes type "boolean".
    xc.BeginElement ( "ap:const");
    xc.AddAttr ( "type" , GetXMLType ());
    xc.AddAttr ( "value" , GetValue ());
    xc.EndElement ();
  }

  #region AP_Attribute 
  private void _AP_Init () {
    _valueType = null;
    _rawValue = null;
    _value = null;
  }

  #endregion 
}
}
