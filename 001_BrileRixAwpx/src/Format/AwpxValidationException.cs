using System;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Format;

namespace BrileRix.Awpx.Format
{
 /// <summary>
 /// Indicates that an invalid type or value is used with an {@link AwpxFormat},
 /// or with a method in {@link AwpxConverter}. The validation errors are
 /// collected in a {@link JMap} that maps each key to its value.
 /// </summary>
 [Serializable]
 public class AwpxValidationException : AwpxException 
 {
  private IJMap ValidationErrors = null;

  public AwpxValidationException(System.String key, System.String value,
    System.Exception nested) : base(nested) {
   // The map must exist before Put, since the field initializer leaves it null.
   _AP_Init();
   ValidationErrors.Put(key, value);
  }

  public AwpxValidationException(System.String key, System.String value)
    : this(key, value, null) {
  }

  public AwpxValidationException(IJMap errors, System.Exception nested)
    : base(nested) {
   _AP_Init();
   ValidationErrors.PutAll(errors);
  }

  public AwpxValidationException(IJMap errors) : this(errors, null) {
  }

  /// <summary>
  /// Returns the live map, not a copy, so changes a caller makes show up in this exception.
  /// </summary>
  public virtual IJMap GetValidationErrors() {
   return ValidationErrors;
  }
  void _AP_Init() {
   ValidationErrors = new JHashMap();   
  }
 } // end of class AwpxValidationException
}
