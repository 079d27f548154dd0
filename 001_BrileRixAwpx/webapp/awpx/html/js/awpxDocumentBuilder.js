// The document builder's script (AwpxDocumentBuilder.xhtml): the types the handler defines
// (SimpleType, ComplexType, AttributeType) and the instance it builds from them (soapBody and
// its children), written out as the XML of a SOAP envelope in a text area that the user edits.
// On submit the text goes, URL-encoded, into the handler's encodedXmlString field.

var AWPX_SOAP_ENV_NS = 'http://schemas.xmlsoap.org/soap/envelope/';
var AWPX_MAX_DEPTH = 8;

function awpxUnescape(value) {
  return decodeURIComponent(value.replace(/\+/g, ' '));
}

function AttributeType(name, valueType, value) {
  this.name = name;
  this.valueType = valueType;
  this.value = (value == null) ? '' : value;
}

function SimpleType(name, valueType, value, namespace) {
  this.name = name;
  this.valueType = valueType;
  this.value = (value == null) ? '' : value;
  this.namespace = namespace;
  this.attributes = [];
  this.children = [];
}

function ComplexType(name, namespace) {
  this.name = name;
  this.namespace = namespace;
  this.attributes = [];
  this.children = [];
}

SimpleType.prototype.addAttribute = ComplexType.prototype.addAttribute = function (attribute) {
  this.attributes.push(attribute);
};

SimpleType.prototype.addChild = ComplexType.prototype.addChild = function (type) {
  this.children.push(type);
};

// An element of the instance. A child named only (the handler's template call) is built from its
// type with the type's children; a child given with its value, flags and namespace is one of a
// document's elements, whose own children follow.
function AwpxElement(name, namespace, value) {
  this.name = name;
  this.namespace = namespace;
  this.value = (value == null) ? '' : value;
  this.attributes = [];
  this.children = [];
  this.types = [];
}

AwpxElement.prototype.addChildFromType = function (name, value, isElement, hasValue, isInstance, namespace) {
  var localName = name.substring(name.indexOf(':') + 1);
  var type = null;
  for (var i = 0; i < this.types.length; i++) {
    if (this.types[i].name == localName) {
      type = this.types[i];
    }
  }
  if (arguments.length > 1) {
    var element = new AwpxElement(name, namespace, value);
    element.types = type ? type.children : [];
    this.children.push(element);
    return element;
  }
  if (type == null) {
    // The operation's wrapper: its children are the body's types.
    type = new ComplexType(localName, awpxTargetNamespace);
    type.children = this.types;
  }
  var child = awpxElementFromType(type, 0);
  this.children.push(child);
  return child;
};

AwpxElement.prototype.addAttributeFromType = function (name, value) {
  this.attributes.push(new AttributeType(name, 'string', value));
};

function awpxElementFromType(type, depth) {
  var element = new AwpxElement(type.name, type.namespace, type.value);
  element.attributes = type.attributes;
  element.types = type.children;
  if (depth < AWPX_MAX_DEPTH) {
    for (var i = 0; i < type.children.length; i++) {
      element.children.push(awpxElementFromType(type.children[i], depth + 1));
    }
  }
  return element;
}

function awpxXmlEscape(text) {
  return String(text).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
}

function awpxElementXml(element, parentNamespace, indent) {
  var xml = indent + '<' + element.name;
  if (element.name.indexOf(':') < 0 && element.namespace != null && element.namespace != parentNamespace) {
    xml += ' xmlns="' + awpxXmlEscape(element.namespace) + '"';
  }
  for (var i = 0; i < element.attributes.length; i++) {
    xml += ' ' + element.attributes[i].name + '="' + awpxXmlEscape(element.attributes[i].value) + '"';
  }
  var namespace = (element.name.indexOf(':') < 0 && element.namespace != null) ? element.namespace : parentNamespace;
  if (element.children.length == 0) {
    return xml + '>' + awpxXmlEscape(element.value) + '</' + element.name + '>\n';
  }
  xml += '>\n';
  for (var j = 0; j < element.children.length; j++) {
    xml += awpxElementXml(element.children[j], namespace, indent + '  ');
  }
  return xml + indent + '</' + element.name + '>\n';
}

// The envelope with the namespaces the handler declared on soapEnvType, and the body's children.
function awpxDocumentXml(envelopeType, body) {
  var xml = '<soapenv:Envelope xmlns:soapenv="' + AWPX_SOAP_ENV_NS + '"'
    + ' xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema"';
  for (var i = 0; i < envelopeType.attributes.length; i++) {
    xml += ' ' + envelopeType.attributes[i].name + '="' + awpxXmlEscape(envelopeType.attributes[i].value) + '"';
  }
  xml += '>\n  <soapenv:Body>\n';
  for (var j = 0; j < body.children.length; j++) {
    xml += awpxElementXml(body.children[j], null, '    ');
  }
  return xml + '  </soapenv:Body>\n</soapenv:Envelope>\n';
}

// Shows the document in the text area of the builder's block, and hands the text on at submit.
function awpxDocumentBuilder(block, envelopeType, body) {
  var text = block.getElementsByTagName('textarea')[0];
  var field = block.getElementsByTagName('input')[0];
  text.value = awpxDocumentXml(envelopeType, body);
  awpxSubmitHooks.push(function (form) {
    if (form.contains(block)) {
      field.value = encodeURIComponent(text.value);
    }
  });
}
