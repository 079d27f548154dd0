using System;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.DataStore.Store;
namespace BrileRix.DataStore.Broker{public abstract class TypeConverter
{
   /// <summary>
   /// Dates are written and read with this one pattern, 24-hour clock to the second, e.g.
   /// 2020-01-05 14:03:09.
   /// </summary>
   public const String DEFAULT_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
   protected internal StoreConfig _config;

   /// <summary>
   /// Class constructor.
   /// </summary>
   ///<param name="config">Represents the data store configuration</param>
   public TypeConverter(StoreConfig config)
   {
      _AP_Init();
      this._config = config;
      _dateParser = new BrileRix.Framework.Text.JSimpleDateFormat(DEFAULT_DATE_FORMAT);
   }
   /// <summary>
   ///    Attempts to convert a fromValue instance of fromType to an 
   ///    instance of toType. If no conversion is appropriate return
   ///    null.
   /// </summary>
   ///<param name="fromType">
   ///  The data type to convert from
   ///</param>
   ///<param name="toType">
   ///   The data type to convert to
   ///</param>
   /// <param name="value">
   ///   The value to convert
   ///</param>
   /// <returns>
   ///   A converted value or <b>null</b>. In the case when <b>null</b> is 
   ///   returned that indicates that no conversion was possible.
   /// </returns>
   public virtual Object Convert(Type fromType, Type toType, Object value)
   {
      // The base class only converts non-null values to String; every other pair returns null,
      // meaning no conversion.
      if (toType == typeof(String) && value != null)
      { 
         return value.ToString();
      }
      return null;
   }

   public virtual String ConvertToString(JDate date)
   {
      return _dateParser.Format(date);
   }

   /// <summary>
   /// A parse failure is rethrown as a DataStoreException carrying the input text and the original
   /// exception.
   /// </summary>
   public virtual JDate ConvertToDate(String s)
   {
      try
      {
         return _dateParser.Parse(s);
      }
      catch (BrileRix.Framework.Text.JParseException cx)
      {
         String s_msg = TxtMgr.GetText("failed-converting-string-to-date-err", s);
         TraceHelper.Error(Logger, s_msg);
         throw new DataStoreException(s_msg,cx);
      }
   }
   
   private static readonly string CLASS_NAME = "com.brilerix.datastore.broker" +".TypeConverter";
   private static readonly BrileRix.Util.Text.TextManager TxtMgr = Package.Errors;
   private static readonly BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
   protected internal BrileRix.Framework.Text.JSimpleDateFormat _dateParser;

   /// <summary>
   /// Called before the constructor sets the parser, so the field is null only until construction
   /// finishes.
   /// </summary>
   private void _AP_Init()
   {
      _dateParser = null;
   }
}
}
