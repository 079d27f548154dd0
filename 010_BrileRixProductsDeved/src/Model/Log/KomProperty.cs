/*
 * Names a log property so it can be one operand of a query criterion, and writes it as an
 * ap:property element carrying only the name. The value type is kept for callers but is never
 * written into the XML.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Products.Deved.Model.Log
{

public class KomProperty : KomQueryObject {

  private string _name;

  private System.Type _valueType;

  //##################################################
  //# Necessary constructors
  //##################################################

  public KomProperty (string name, System.Type valueType) {
  #region AP_Constructor 
    
    _AP_Init ();

  #endregion 
    
    _name = name; 
    _valueType = valueType;

    // The fields are set before this check, but a rejected type still throws, so no instance is
    // returned. A null valueType fails the check, and reading its FullName then throws instead.
    if ( ! ( KomQueryValue.IsAcceptableValueType ( valueType ) )) {
      throw new ArgumentException ( "Illegal value type '" + 
                                    valueType.FullName + "'.  "
                                    + "Acceptable value types: " +
                                    Arrays.AsList (KomQueryValue.ALLOWED_VALUE_TYPES) );
    }
  }

  //##################################################
  //# Public methods
  //##################################################

  public virtual string GetName () {
    return _name;
  }

  public virtual System.Type GetValueType () {
    return _valueType;
  }

  //##################################################
  //# IMPLEMENTATION
  //##################################################

  public override void ToXML (XMLCreator xc) {
    xc.BeginElement ( "ap:property");
    xc.AddAttr ( "name" , GetName ());
    xc.EndElement ();
  }
  
  #region AP_Attribute 
  private void _AP_Init () {
    _name = null;
    _valueType = null;
  }

  #endregion 
}
}
