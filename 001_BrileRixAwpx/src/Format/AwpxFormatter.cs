using System;
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Format 
{
  /// <summary>
  /// Implementation of this interface are used to convert a
  /// String into an Object and vice versa. During submit, if the
  /// <code>AwpxParam</code> has a formatter attached to it, then
  /// the request parameter String is converted to its Object representation
  /// based on the rules defined in the formatter.
  /// </summary>
  public interface AwpxFormatter 
  {
    /// <summary>
    /// Formats a value into a String
    /// </summary>
    ///  <param name="context">context to process the request</param>
    /// <param name="value">value to format</param>
    /// <returns>formatted String</returns>
    /// <exception cref="AwpxError">thrown if there is an error formatting.</exception>
    String Format(AwpxRequestContext context, Object value);

    /// <summary>
    /// Converts a String into an Object equivalent.
    /// </summary>
    /// <param name="context">context to process the request</param>
    /// <param name="formattedValue">the String value to be parsed</param>
    /// <exception cref="AwpxError">thrown if there is an error parsing.</exception>
    /// <returns>the Object representing the specified <code>formattedValued</code></returns>
    Object Parse(AwpxRequestContext context, String formattedValue);

    /// <summary>
    /// Returns JavaScript function to be used to validate a given element name.
    /// The function returned takes one parameter - 'element' that holds the
    /// dom element to be validates and that function is supposed to validate
    /// the element and return true if the validation is successful, false
    /// otherwise. For example, when called against a date text field, the function will
    /// make sure that 'element' is a valid date and return false if
    /// invalid, true otherwise.
    /// </summary>
    /// <param name="context">context that holds request driver context to be used to
    /// format any errors occured during validation
    /// </param>
    /// <param name="interactive">flag to indicate whether the validation is
    /// performed during interactive mode (while filling the form) or post mortem (when
    /// submitting the form), based on which error message can be formatted in different
    /// ways
    /// </param>
    /// <param name="elementName">name of the element to be validated on client side</param>
    String GetJavaScriptValidator(AwpxRequestContext context, bool interactive, String elementName);
  }
}
