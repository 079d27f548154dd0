namespace BrileRix.Awpx.Framework.Common {
using System;

// <summary> Placeholder for a null value that displays as "*NULL*".</summary>
public class NullObject {

  public static NullObject NULL = new NullObject();
  const String DISPLAY_VALUE = "*NULL*";

  NullObject() {}

  // <returns> always the display value "*NULL*"</returns>
  public override String ToString() {
	return DISPLAY_VALUE;
  }

  public override Boolean Equals(Object obj) {
	if(obj == NULL) {
	  return true;
	}
	// Matches the singleton or the display string "*NULL*", the same text the dump writes for
	// null.
	if((obj is String) && obj.Equals(DISPLAY_VALUE)) {
	  return true;
	} else {
	  return false;
	}
  }

  public override Int32 GetHashCode() {
	return base.GetHashCode();
  }
}
}
