// The page framework's common script (linked by AwpxHtmlHeadTag): the submit of a form for an
// action, the highlight of dialog buttons, and the lookup of an element.

var AWPX_TRUE = true;
var AWPX_FALSE = false;

// Functions called with the form before it is submitted (a document builder puts its text in its
// field).
var awpxSubmitHooks = [];

function awpxGetElement(id) {
  return document.getElementById(id);
}

// Submits the form formId for the encoded action (field formId~action). The optional parameters
// (navigation state, as a query string) become the query of the form's URL; with a confirm text,
// the user is asked first.
function awpxSubmitHandler(event, formId, action, parameters, confirmText) {
  if (event && event.preventDefault) {
    event.preventDefault();
  }
  if (confirmText && !window.confirm(confirmText)) {
    return false;
  }
  var form = awpxGetElement(formId);
  for (var i = 0; i < awpxSubmitHooks.length; i++) {
    awpxSubmitHooks[i](form);
  }
  awpxGetElement(formId + '~action').value = action;
  if (parameters) {
    form.action = form.action.split('?')[0] + '?' + parameters;
  }
  form.submit();
  return false;
}

function awpxHighlight(on, element) {
  element.style.textDecoration = on ? 'underline' : '';
}
