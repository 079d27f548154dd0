// The page framework's field validation (linked by AwpxHtmlHeadTag): the formatters' client
// validators (GetJavaScriptValidator) call these with the field, its type, its bounds (0 and 0:
// none), the pattern the server checks too and the text that describes it.

var AWPX_NO_ESCAPE = 0;
var AWPX_TYPE_STRING = 'string';
var AWPX_TYPE_BYTE = 'byte';
var AWPX_TYPE_SHORT = 'short';
var AWPX_TYPE_LONG = 'long';
var AWPX_TYPE_DOUBLE = 'double';

// True when the field's value matches the pattern and, for a number type, is a number within the
// bounds.
function awpxValidate(element, type, min, max, regex, description) {
  var value = element.value;
  if (!regex.test(value)) {
    return false;
  }
  if (type == AWPX_TYPE_STRING) {
    return true;
  }
  var number = parseFloat(value);
  return !isNaN(number) && (min == max || (number >= min && number <= max));
}

// As awpxValidate; a refused value is told to the user with the message (AWPX_NO_ESCAPE: as it is)
// and the description.
function awpxValidateWithDialog(element, message, escape, type, min, max, regex, description) {
  if (awpxValidate(element, type, min, max, regex, description)) {
    return true;
  }
  window.alert(message ? message + ' (' + description + ')' : description);
  return false;
}
