/*
 * Turns field values into SQL literal text for generated statements. Strings are quoted with
 * embedded quotes doubled, integer and long targets become bare decimal numbers, and date targets
 * become formatted dates wrapped in quotes or in a configured syntax template. The constructor
 * reads the date format and the optional date syntax from the DBMS store configuration, and
 * Convert uses them on each call. A null value always yields the null literal, and an unsupported
 * target type is logged and raised as a DataStoreException.
 */
using System;
using System.Globalization;
using System.Text;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.Framework.Lang;
using BrileRix.DataStore.Util;
using BrileRix.System_Mappings;
using StringBuilder = System.Text.StringBuilder;
namespace BrileRix.DataStore.Broker.DBMS {
	using Common = BrileRix.DataStore.Util.Common;
    public class DBMSTypeConverter : TypeConverter {
        #region Instance Fields
        private string _stringDelimiter;

        /// <summary>
        /// Wraps integer literals only when non-null; SQL_INTEGER_DELIMITER is null, so numbers are
        /// emitted bare.
        /// </summary>
        private string _integerDelimiter;

        /// <summary>
        /// Parses date strings bound for a numeric column, and formats dates bound for a date
        /// column.
        /// </summary>
        private JSimpleDateFormat _dateFormatter;

        /// <summary>
        /// Optional template with a {0} placeholder for the formatted date; when it is null, dates
        /// are quoted with _stringDelimiter instead.
        /// </summary>
        private string _dateSyntax;

        #endregion Instance Fields

        #region Constructors
        public DBMSTypeConverter(BrileRix.DataStore.Store.StoreConfig config): base(config) {
            // Must run before the config reads below, because it resets _dateFormatter and
            // _dateSyntax to null and would otherwise erase them.
            InitializeInstanceFields();

            var dateFormat = ((BrileRix.DataStore.Store.DBMS.DBMSConfig) config).GetDateFormat();

            // Falls back to the base class default when Common.IsDefined rejects the configured
            // format.
            if (!Common.IsDefined(dateFormat)) {
                dateFormat = DEFAULT_DATE_FORMAT;
            }

            _dateFormatter = new JSimpleDateFormat(dateFormat);

            // The same local is reused for the date syntax; an undefined syntax leaves _dateSyntax
            // null.
            dateFormat = ((BrileRix.DataStore.Store.DBMS.DBMSConfig) config).GetDateSyntax();

            if (Common.IsDefined(dateFormat)) {
                _dateSyntax = dateFormat;
            }
        }

        #endregion Constructors

        #region Public Methods
        public override object Convert(System.Type fromType, System.Type toType, object value) {
            // This test runs before any target check, so null gives the unquoted null literal for
            // every target type, even one that would otherwise be rejected.
            if (value == null) {
                return SQL_NULL;
            }
            else if (toType == typeof(string)) {
                var text = value.ToString();

                // Doubling single quotes keeps the text inside the literal; for example O'Neil
                // becomes 'O''Neil'.
                if (text.IndexOf('\'') != -1) {
                    text = UtilityMethods.ReplaceAll(text, "'", "''");
                }

                return new StringBuilder(_stringDelimiter).Append(text).Append(_stringDelimiter).ToString();

            }
            else if (toType == typeof(JInteger) ||
                     toType == typeof(JLong)) {

                // A date held as a string is parsed with the configured format so that it can be
                // stored as its millisecond time value.
                if (value is string &&
                    fromType == typeof(JDate)) {
                    try {
                        value = _dateFormatter.Parse((string) value);
                    } catch (JParseException e) {
                        System.Exception exc = e;
                        var text = TxtMgr.GetText("failed-converting-string-to-date-err", value);

                        TraceHelper.Error(Logger, text);

                        System.Exception dbmsExc = new DataStoreException(text, e);

                        if (dbmsExc == exc) {
                            throw;
                        }

                        throw dbmsExc;
                    }
                }

                if (value is JDate) {
                    value = JLong.ToString((((JDate) value).GetTime()));
                }

                long number;

                // JInteger and JLong targets are both parsed as long with invariant culture;
                // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
                // decimal point, so " +007 " becomes 7, while "12.5" or a value beyond the long
                // range is rejected.
                if (!long.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) {
                    var message = TxtMgr.GetText("conversion-type-not-supported-err", toType.FullName, GetType().FullName);

                    TraceHelper.Error(Logger, message);

                    throw new DataStoreException(message);
                }

                // Reformatting normalizes the text, so the literal is plain digits with an
                // optional minus sign.
                var numberText = number.ToString(CultureInfo.InvariantCulture);

                if (_integerDelimiter == null) {
                    return numberText;
                }

                return new StringBuilder(_integerDelimiter).Append(numberText).Append(_integerDelimiter).ToString();
            }
            else if (toType == typeof(JDate)) {

                JDate date = null;

                // Only JDate, JLong milliseconds and strings handled by ConvertToDate are
                // accepted; any other type, or a null result from ConvertToDate, leaves date null.
                if (value is JDate) {
                    date = (JDate) value;
                }
                else if (value is JLong) {
                    date = new JDate(((JLong) value).LongValue());
                }
                else if (value is string) {
                    date = ConvertToDate((string) value);
                }

                if (date == null) {
                    var text = TxtMgr.GetText("failed-converting-date-to-SQL-err", fromType, Common.ObjectValue(value));

                    TraceHelper.Error(Logger, text);

                    throw new DataStoreException(text);
                }

                var formatter = _dateFormatter;

                var str = formatter.Format(date);

                // With a template such as X({0}), the result is X(formatted date), and no quotes
                // are added.
                if (_dateSyntax != null) {
                    return UtilityMethods.ReplaceAll(_dateSyntax, "{0}", str);
                }

                return new StringBuilder(_stringDelimiter).Append(str).Append(_stringDelimiter).ToString();
            }

            // toType can be null here only with a non-null value, so the message then shows the
            // null literal as the type name.
            var txt = TxtMgr.GetText("conversion-type-not-supported-err", toType == null ? SQL_NULL : toType.FullName, GetType().FullName);

            TraceHelper.Error(Logger, txt);

            throw new DataStoreException(txt);
        }

        public const string SQL_INTEGER_DELIMITER = null;

        public const string SQL_NULL = "null";

        public const string SQL_STRING_DELIMITER = "'";
        #endregion Public Methods

        #region Fields
        private static readonly TextManager TxtMgr;
        #endregion Fields

        #region Methods
        /// <summary>
        /// Loads the error text manager from Package, which runs Package's static setup first, then
        /// creates the logger named after the class.
        /// </summary>
        static DBMSTypeConverter() {
            CLASS_NAME = "com.brilerix.datastore.broker.dbms" + ".DBMSTypeConverter";
            TxtMgr = Package.Errors;
            Logger = Logger.GetLogger(CLASS_NAME);
        }
        #endregion Methods

        #region Fields
        private static readonly string CLASS_NAME;

        private static Logger Logger;
        #endregion Fields

        #region Methods
        /// <summary>
        /// Sets the delimiter defaults; the constructor calls this first and then fills the date
        /// fields from configuration.
        /// </summary>
        private void InitializeInstanceFields() {
            _stringDelimiter = SQL_STRING_DELIMITER;
            _integerDelimiter = SQL_INTEGER_DELIMITER;

            _dateFormatter = null;
            _dateSyntax = null;
        }
        #endregion Methods
    }
}
