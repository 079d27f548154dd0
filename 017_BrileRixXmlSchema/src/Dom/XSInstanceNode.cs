/*
 * Base for nodes that pair a DOM node with schema type information and turn its raw text into a
 * typed value. The first call to GetLegalValue or IsIllegalValue parses once and caches both the
 * value and an illegal flag. Parsing goes from the subclass's base type name through union and
 * list handling down to a simple type QName, which two static tables map first by namespace, then
 * by local name, to a target code that selects the parser. FormatValue turns such values back into
 * display text for subclass ToString methods.
 */
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

using BrileRix.Framework.Util;
using System.Xml;

using System;

using BrileRix.Framework.Lang;

using BrileRix.System_Mappings;

using BrileRix.Framework.Text;


using BrileRix.DOM;

using BrileRix.Util;
namespace BrileRix.XmlSchema.Dom{
    public abstract class XSInstanceNode{

        /// <summary>
        /// Target codes stored in the lookup tables; each one selects a branch of the switch in
        /// ParseLegalValue and so the kind of object produced.
        /// </summary>
        private const  int TARGET_STRING = 1;

        private const  int TARGET_STRING_ARRAY = 2;

        private const  int TARGET_BOOLEAN = 3;

        private const  int TARGET_BYTE = 4;

        private const  int TARGET_SHORT = 5;

        private const  int TARGET_INTEGER = 6;

        private const  int TARGET_LONG = 7;

        private const  int TARGET_FLOAT = 8;

        private const  int TARGET_DOUBLE = 9;

        private const  int TARGET_BINARY_FROM_HEX = 10;

        private const  int TARGET_BINARY_FROM_BASE64 = 11;

        private const  int TARGET_DURATION = 12;

        private const  int TARGET_DATE = 13;

        private const  int TARGET_GDAY = 14;

        private const  int TARGET_GMONTH = 15;

        private  IJMap _schemaMap;

        private  XmlNode _domNode;

        /// <summary>
        /// Set when parsing throws, when a boolean text is not recognised, or when no union member
        /// parses.
        /// </summary>
        private  bool _illegalValue;

        /// <summary>
        /// Parsed value cached after the first extraction; its type follows the target code, for
        /// example a list object for list types.
        /// </summary>
        private  object _legalValue;

        /// <summary>
        /// Guards the one-time parse; once set, later calls return the cached result even if the
        /// DOM text changes.
        /// </summary>
        private  bool _valueExtracted;

        private  static readonly IJMap XSD_PARSER_LOOKUP;

        /// <summary>
        /// Maps a namespace URI to a table of local type names and target codes; types from a
        /// namespace without a table parse to null.
        /// </summary>
        private  static readonly IJMap PARSER_LOOKUP_BY_NS;
        protected internal XSInstanceNode(IJMap schemaMap, XmlNode domNode) {
            _schemaMap = schemaMap;
            _domNode = domNode;
            _illegalValue = false;
            _legalValue = null;
            _valueExtracted = false;
        }

        public virtual  XmlNode GetDomNode() {
            return _domNode;
        }

        protected internal virtual  IJMap GetSchemaMap() {
            return _schemaMap;
        }
        public abstract  string GetXPathExpression(XPathExpressionOptions options);

        public virtual  object GetLegalValue() {
            ExtractLegalValue();
            return _legalValue;
        }

        public virtual  bool IsIllegalValue() {
            ExtractLegalValue();
            return _illegalValue;
        }

        /// <summary>
        /// Any exception from parsing is printed to the console and leaves the value null and the
        /// node illegal; the extracted flag is set either way, so a failing parse is not retried.
        /// </summary>
        private  void  ExtractLegalValue() {
            if (!_valueExtracted) {
                try {
                    _legalValue = ParseLegalValue(GetRawValue());
                } catch (Exception e) {
                    ThrowableSupport.printStackTraceToConsole(e);
                    _legalValue = null;
                    _illegalValue = true;
                }
                _valueExtracted = true;
            }
        }

        /// <summary>
        /// A null raw value or a node without type information yields null while the illegal flag
        /// stays false.
        /// </summary>
        private  object ParseLegalValue(string rawValue) {
            if (rawValue == null) {
                return null;
            }
            if (IsTypeAvailable()) {
                return ParseLegalValue(GetBaseTypeName(),rawValue);
            }
            return null;
        }

        private  object ParseLegalValue(XSBaseTypeName typeName, string rawValue) {
            if (typeName != null) {
                // Union members are tried in order and the first that returns without throwing
                // wins, even with null; a throwing member is skipped, and only when every member
                // throws is the node marked illegal.
                if (typeName.IsUnion()) {
                    var it = ((IJCollection)typeName.GetUnionBaseTypeNames()).Iterator();
                    while (it.HasNext()) {
                        try {
                            XSBaseTypeName xbtn = (XSBaseTypeName)it.Next();
                            return ParseLegalValue(xbtn,rawValue);
                        } catch (Exception) {
                            _illegalValue = false;
                        }
                    } // while
                    _illegalValue = true;
                    return null;
                } else if (typeName.IsList()) {
                    var values = new JArrayList();
                    var tokenizer = new JStringTokenizer(rawValue);
                    while (tokenizer.HasMoreTokens()) {
                        ((IJCollection)values).Add(ParseLegalValue(typeName.GetBaseName(), tokenizer.NextToken()));
                    } // while
                    return values;
                } else {
                    return ParseLegalValue(typeName.GetBaseName(),rawValue);
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Looks the QName's namespace up in PARSER_LOOKUP_BY_NS and its local name in the returned
        /// table; for example the XML Schema "int" gives code 6, and the trimmed text goes to
        /// JInteger.ValueOf. An unknown namespace or name returns null without marking the node
        /// illegal.
        /// </summary>
        private  object ParseLegalValue(QName baseType, string rawValue) {
            var lookupOfParserInt = (IJMap)PARSER_LOOKUP_BY_NS.Get(baseType.GetNamespace());
            if (lookupOfParserInt != null) {
                var parserInteger = (JInteger)lookupOfParserInt.Get(baseType.GetLocalname());
                if (parserInteger != null) {
                    switch (parserInteger.IntValue())
                        {
                        case TARGET_STRING:
                            return rawValue;
                        // Returns the tokens as a string array, unlike list types, which return a
                        // list object.
                        case TARGET_STRING_ARRAY:
                            rawValue = rawValue.Trim();
                            var list = new JArrayList();
                            var tokenizer = new  JStringTokenizer(rawValue);
                            while (tokenizer.HasMoreTokens()) {
                                ((IJCollection)list).Add(tokenizer.NextToken());
                            }
                            return (string[])(object[])((IJCollection)list).ToArray(new string[0]);
                        case TARGET_BOOLEAN:
                            rawValue = rawValue.Trim();
                            // Only "true" and "false", in any letter case, and "1" and "0" are
                            // accepted; anything else is flagged illegal here without throwing.
                            if (StringSupport.EqualsIgnoreCase("true", rawValue) || "1".Equals(rawValue)) {
                                return JBoolean.TRUE;
                            }
                            if (StringSupport.EqualsIgnoreCase("false", rawValue) || "0".Equals(rawValue)) {
                                return JBoolean.FALSE;
                            }
                            _illegalValue = true;
                            return null;
                        // Numeric texts are trimmed first; a parser that throws on bad text sends
                        // the failure to ExtractLegalValue or to the union loop.
                        case TARGET_BYTE:
                            return JByte.ValueOf(rawValue.Trim());
                        case TARGET_SHORT:
                            return JShort.ValueOf(rawValue.Trim());
                        case TARGET_INTEGER:
                            return JInteger.ValueOf(rawValue.Trim());
                        case TARGET_LONG:
                            return JLong.ValueOf(rawValue.Trim());
                        case TARGET_FLOAT:
                            return JFloat.ValueOf(rawValue.Trim());
                        case TARGET_DOUBLE:
                            return JDouble.ValueOf(rawValue.Trim());
                        case TARGET_BINARY_FROM_HEX:
                            return FromHex(rawValue.Trim());
                        case TARGET_BINARY_FROM_BASE64:
                            return Radix64.Radix64ToBytes(rawValue.Trim());
                        // The dateTime, time, date, gYearMonth and gMonthDay types all come back
                        // from the date parser as one date object.
                        case TARGET_DATE:
                            var dateParser = new  XSDateParser(rawValue.Trim());
                            return dateParser.GetDate();
                        // Only the day of month is kept from the parsed date, as an integer.
                        case TARGET_GDAY:
                            var gdayParser = new  XSDateParser(rawValue.Trim());
                            var gDate = JCalendar.GetInstance();
                            gDate.SetTime(gdayParser.GetDate());
                            return new JInteger(gDate.Get(JCalendar.DAY_OF_MONTH));
                        case TARGET_GMONTH:
                            var gMonthParser = new  XSDateParser(rawValue.Trim());
                            var gMonthCalendar = JCalendar.GetInstance();
                            gMonthCalendar.SetTime(gMonthParser.GetDate());
                            // The month field is zero-based, so 1 is added; a value in the first
                            // month gives 1.
                            return new JInteger(gMonthCalendar.Get(JCalendar.MONTH)+1);
                        case TARGET_DURATION:
                            var durationParser = new  XSDurationParser(rawValue.Trim());
                            return durationParser.GetDuration();
                        default:
                            return null;
                        }
                } else {
                    return null;
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, so "0aff" gives two bytes, 10 and 255 cast to
        /// a byte.
        /// </summary>
        private  byte[] FromHex(string hex) {
            var len = hex.Length;
            var data = new byte[len/2];
            for (var i=0; i<len; i+=2) {
                var hexStr = StringSupport.Substring(hex,i,i+2);
                data[i/2] = (byte) JInteger.ParseInt(hexStr,16);
            }
            return data;
        }

        /// <summary>
        /// Turns a parsed value into display text: strings as they are, byte arrays through
        /// CreateString rather than back to hex, string arrays joined by single spaces; anything
        /// unmatched falls back to ToString, which covers the list objects built for list types.
        /// </summary>
        protected internal virtual  string FormatValue(object value) {
            if (value == null) {
                return null;
            } else if (value is string) {
                return (string)value;
            } else if (value is byte[]) {
                return StringSupport.CreateString((byte[])value);
            } else if (value is string[]) {
                var array = (string[])value;
                var text = new System.Text.StringBuilder();
                for (var i=0; i<array.Length; i++) {
                    if (i > 0) {
                        StringBuilder.append(text, ' ');
                    }
                    StringBuilder.append(text, array[i]);
                }
                return text.ToString();
            } else if (value is JDate) {
                var calendar = JCalendar.GetInstance();
                calendar.SetTime((JDate)value);
                var buffer = new System.Text.StringBuilder();
                StringBuilder.append(StringBuilder.append(buffer, calendar.Get(JCalendar.YEAR)),'-');
                StringBuilder.append(StringBuilder.append(buffer, ZeroPad2(calendar.Get(JCalendar.MONTH)+1)),'-');
                StringBuilder.append(StringBuilder.append(buffer, ZeroPad2(calendar.Get(JCalendar.DAY_OF_MONTH))),' ');
                StringBuilder.append(StringBuilder.append(buffer, ZeroPad2(calendar.Get(JCalendar.HOUR_OF_DAY))),':');
                StringBuilder.append(StringBuilder.append(buffer, ZeroPad2(calendar.Get(JCalendar.MINUTE))),':');
                StringBuilder.append(StringBuilder.append(buffer, ZeroPad2(calendar.Get(JCalendar.SECOND))),'.');
                StringBuilder.append(buffer, ZeroPad2(calendar.Get(JCalendar.MILLISECOND)));
                // Only the zone offset field, in milliseconds, is read; zero prints Z, otherwise
                // sign, hours and minutes follow, so 19800000 gives zoneHour 5, zoneMinute
                // (19800000 - 18000000) / 60000 = 30 and "+05:30".
                var offset = calendar.Get(JCalendar.ZONE_OFFSET);
                if (offset == 0) {
                    StringBuilder.append(buffer,'Z');
                } else {
                    if (offset < 0) {
                        offset = -offset;
                        StringBuilder.append(buffer,'-');
                    } else {
                        StringBuilder.append(buffer,'+');
                    }
                    var zoneHour = offset/3600000;
                    var zoneMinute = (offset-zoneHour*3600000)/60000;
                    StringBuilder.append(StringBuilder.append(buffer,ZeroPad2(zoneHour)),':');
                    StringBuilder.append(buffer,ZeroPad2(zoneMinute));
                }
                return buffer.ToString();
            } else if (value is JNumber) {
                var number = ((JNumber)value);
                // Float and double values print with two decimals, so 3.14159 becomes "3.14";
                // other numbers print as whole numbers through their long value.
                if (number is JFloat || number is JDouble) {
                    var format = new JDecimalFormat("0.00");
                    return format.Format(number.DoubleValue());
                } else {
                    var format = new JDecimalFormat("0");
                    return format.Format(number.LongValue());
                }
            } else {
                return value.ToString();
            }
        }

        /// <summary>
        /// Values below 10 get one leading zero, so 7 gives "07"; larger values print unchanged.
        /// </summary>
        private  string ZeroPad2(int value) {
            if (value < 10) {
                return "0" + value;
            }
            return JInteger.ToString(value);
        }
        /// <summary>
        /// Gates parsing: when false, ParseLegalValue returns null without calling GetBaseTypeName.
        /// </summary>
        public abstract  bool IsTypeAvailable();

        public abstract  bool IsSimpleContent();

        public abstract  QName GetName();

        public abstract  XSBaseTypeName GetBaseTypeName();

        public abstract  string ToString(bool useLegalValue);

        /// <summary>
        /// Text read by the one-time parse; a null return makes the legal value null.
        /// </summary>
        public abstract  string GetRawValue();

        public abstract  int GetIndex();
        /// <summary>
        /// Builds the lookup tables once. Several schema types share a code: decimal uses the same
        /// code as double; unsignedInt, unsignedShort and unsignedByte use the next wider parser,
        /// so an unsignedByte 255 parses as a short; gYear parses as an integer. Names not listed
        /// parse to null without being illegal.
        /// </summary>
        static XSInstanceNode() {
            XSD_PARSER_LOOKUP = new JHashMap();
            XSD_PARSER_LOOKUP.Put("string", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("boolean", new JInteger(TARGET_BOOLEAN));
            XSD_PARSER_LOOKUP.Put("decimal", new JInteger(TARGET_DOUBLE));
            XSD_PARSER_LOOKUP.Put("float", new JInteger(TARGET_FLOAT));
            XSD_PARSER_LOOKUP.Put("double", new JInteger(TARGET_DOUBLE));
            XSD_PARSER_LOOKUP.Put("duration", new JInteger(TARGET_DURATION));
            XSD_PARSER_LOOKUP.Put("dateTime", new JInteger(TARGET_DATE));
            XSD_PARSER_LOOKUP.Put("time", new JInteger(TARGET_DATE));
            XSD_PARSER_LOOKUP.Put("date", new JInteger(TARGET_DATE));
            XSD_PARSER_LOOKUP.Put("gYearMonth", new JInteger(TARGET_DATE));
            XSD_PARSER_LOOKUP.Put("gYear", new JInteger(TARGET_INTEGER));
            XSD_PARSER_LOOKUP.Put("gMonthDay", new JInteger(TARGET_DATE));
            XSD_PARSER_LOOKUP.Put("gDay", new JInteger(TARGET_GDAY));
            XSD_PARSER_LOOKUP.Put("gMonth", new JInteger(TARGET_GMONTH));
            XSD_PARSER_LOOKUP.Put("hexBinary", new JInteger(TARGET_BINARY_FROM_HEX));
            XSD_PARSER_LOOKUP.Put("base64Binary", new JInteger(TARGET_BINARY_FROM_BASE64));
            XSD_PARSER_LOOKUP.Put("anyURI", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("QName", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("NMTOKEN", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("NMTOKENS", new JInteger(TARGET_STRING_ARRAY));
            XSD_PARSER_LOOKUP.Put("ID", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("IDREF", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("IDREFS", new JInteger(TARGET_STRING_ARRAY));
            XSD_PARSER_LOOKUP.Put("ENTITY", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("ENTITIES", new JInteger(TARGET_STRING_ARRAY));
            XSD_PARSER_LOOKUP.Put("normalizedString", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("token", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("language", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("Name", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("NCName", new JInteger(TARGET_STRING));
            XSD_PARSER_LOOKUP.Put("integer", new JInteger(TARGET_LONG));
            XSD_PARSER_LOOKUP.Put("nonPositiveInteger", new JInteger(TARGET_LONG));
            XSD_PARSER_LOOKUP.Put("negativeInteger", new JInteger(TARGET_LONG));
            XSD_PARSER_LOOKUP.Put("long", new JInteger(TARGET_LONG));
            XSD_PARSER_LOOKUP.Put("int", new JInteger(TARGET_INTEGER));
            XSD_PARSER_LOOKUP.Put("short", new JInteger(TARGET_SHORT));
            XSD_PARSER_LOOKUP.Put("byte", new JInteger(TARGET_BYTE));
            XSD_PARSER_LOOKUP.Put("nonNegativeInteger", new JInteger(TARGET_LONG));
            XSD_PARSER_LOOKUP.Put("unsignedLong", new JInteger(TARGET_LONG));
            XSD_PARSER_LOOKUP.Put("unsignedInt", new JInteger(TARGET_LONG));
            XSD_PARSER_LOOKUP.Put("unsignedShort", new JInteger(TARGET_INTEGER));
            XSD_PARSER_LOOKUP.Put("unsignedByte", new JInteger(TARGET_SHORT));
            XSD_PARSER_LOOKUP.Put("positiveInteger", new JInteger(TARGET_LONG));
            // The XML Schema namespace is the only one registered, so only its built-in type names
            // reach a parser.
            PARSER_LOOKUP_BY_NS = new JHashMap();
            PARSER_LOOKUP_BY_NS.Put("http://www.w3.org/2001/XMLSchema", XSD_PARSER_LOOKUP);
        }
    }
}
