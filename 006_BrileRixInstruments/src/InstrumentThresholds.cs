using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Instruments;

using Boolean = System.Boolean;
using String = System.String;

/**
 * The thresholds for instrumentation values
 */
namespace BrileRix.Instruments
{
    /// <summary>
    /// Holds named thresholds and, once set, their numeric values, and reports which ones a change
    /// in value crossed.
    /// </summary>
    public class InstrumentThresholds
    {
        private const string CLASS_LOCAL = "InstrumentThresholds";
        private static readonly String CLASS_NAME =
            Framework.Support.ToString ("com.brilerix.util.instruments") + '.' + Framework.Support.ToString(CLASS_LOCAL);
        private static TextManager Errors = Package.Errors;
        protected internal static Logger M_logger =
            Logger.GetLogger(CLASS_NAME);

        private String[] M_thresholds;
        private String M_thresholdsAsString;
        private JHashMap M_thresholdValueMap;
        private JTreeMap M_valueThresholdMap;     

        /**
         * Constructs an InstrumentThresholds object with the given thresholds.
         *
         * @param thresholds the instrument thresholds
         */
        public InstrumentThresholds(String[] thresholds)
        {
            if (thresholds == null)
                throw new
                    SystemException(Errors.GetText("null-threshold"));

            // At least one threshold name is required.
            if (thresholds.Length == 0)
                throw new
                    SystemException(Errors.GetText("req-threshold"));

            M_thresholds = thresholds;
            M_thresholdValueMap = new JHashMap();
            M_valueThresholdMap = new JTreeMap();
        }

        /**
         * Constructs an InstrumentThresholds object based on the given
         * InstrumentThresholds object.
         *
         * @param basedOn the thresholds to base this object on
         */
        public InstrumentThresholds(InstrumentThresholds basedOn)
        {
            // Only the names are shared with basedOn; the values start empty and must be set
            // again.
            M_thresholds = basedOn.GetThresholds ();
            M_thresholdValueMap = new JHashMap();
            M_valueThresholdMap = new JTreeMap();
        }

        /**
         * Sets the value for the given threshold.
         *
         * @param threshold the name of the threshold
         *
         * @param value the value to which to set the threshold
         */
        public virtual void SetThresholdValue(String threshold,
                                              JDouble value)
        {
            // Both maps are updated under one lock so they stay in step for a single call.
            lock (this) 
            {
                Boolean found = false;

                if (value == null)
                    throw
                        new SystemException
                        (Errors.GetText("null-threshold-value"));

                // Only names given to the constructor are accepted; any other name throws, listing
                // the known names.
                for (int i = 0; i < M_thresholds.Length; i++)
                    if (threshold.Equals (M_thresholds[i]))
                    {
                        found = true;
                        break;
                    }

                if (found)
                {
                    JDouble oldValue = (JDouble)M_thresholdValueMap.Put (threshold, value);
                    // The reverse map is keyed by value, so two thresholds set to the same value
                    // leave only the later name here. Resetting a threshold drops its old value.
                    if (oldValue != null && threshold.Equals (M_valueThresholdMap.Get (oldValue)))
                        M_valueThresholdMap.Remove (oldValue);
                    M_valueThresholdMap.Put (value, threshold);
                }
                else
                    throw new
                        SystemException(Errors.GetText("unknown-threshold-name",
                                                       threshold,
                                                       GetThresholdsAsString()));
            }
        }


        /**
         * Gets a comma-separate {@link java.lang.String} of the thresholds.
         *
         * @return the thresholds
         */
        public virtual String GetThresholdsAsString()
        {
            // Built once and cached; the name array is never replaced, so the cache stays valid.
            if (M_thresholdsAsString == null)
            {
                M_thresholdsAsString = "";
                for (int i = 0; i < M_thresholds.Length; i++)
                {
                    M_thresholdsAsString += M_thresholds[i];
                    if (i < M_thresholds.Length - 1)
                        M_thresholdsAsString += ",";
                }
            }
            return M_thresholdsAsString;
        }

        /**
         * This method returns the value for the given threshold.
         *
         * @return the value for the given threshold
         */
        public virtual JDouble GetThresholdValue (string threshold)
        {
            return ((JDouble)M_thresholdValueMap.Get (threshold));
        }

        /**
         * Gets the threshold names.
         *
         * @return the threshold names
         */
        public virtual String[] GetThresholds()
        {
            return M_thresholds;
        }

        /**
         * Gets an iterator for this instance's threshold values.
         *
         * @return the iterator
         */
        public virtual IJIterator Iterator() 
        {
            return M_thresholdValueMap.KeySet().Iterator();
        }

        public virtual IJMap GetThresholdValueMap()
        {
            return M_thresholdValueMap;
        }

        /**
         * This method checks to see if the new value has crossed any of the
         * thresholds defined in the thresholds object.
         */
        public virtual IJList Evaluate(JDouble newValue,
                                       JDouble oldValue)
        {
            IJList result = new JArrayList();
            Boolean loggable = M_logger.IsLoggable(Level.FINEST);
            // An unchanged value, or NaN on either side, crosses nothing and yields an empty list.
            if (!newValue.Equals (oldValue) &&
                !oldValue.IsNaN () && !newValue.IsNaN ())
            {
                // lower and higher hold the smaller and larger of the two readings so the scan below
                // can run in ascending order either way.
                bool rising = newValue.CompareTo(oldValue) > 0;
                JDouble lower = oldValue;
                JDouble higher = newValue;
                if (!rising)
                {
                    lower = newValue;
                    higher = oldValue;
                }
                if (loggable)
                    M_logger.Log(Level.FINEST,
                                 Errors.GetText("log-threshold-start",
                                                lower,
                                                higher,
                                                new JBoolean(rising)));
                // The tree map yields threshold values in ascending order, letting the scan stop
                // once a value lies above the higher reading.
                IJIterator iterator = M_valueThresholdMap.KeySet().Iterator();
                Boolean passedNewValue = false;
                while (iterator.HasNext() && !passedNewValue)
                {
                    JDouble threshold = (JDouble)iterator.Next();
                    if (loggable)
                        M_logger.Log(Level.FINEST,
                                     Errors.GetText("log-threshold-current",
                                                    threshold,
                                                    M_valueThresholdMap.Get(threshold)));
                    int fromCompare = threshold.CompareTo(lower);
                    int toCompare = threshold.CompareTo(higher);
                    // A threshold strictly between the readings counts; one equal to a reading
                    // counts only when it equals the reading being moved to. For example, rising
                    // 10 to 20 includes thresholds 20 and 15 but not 10; falling 20 to 10 includes
                    // 10 but not 20.
                    if (fromCompare >= 0 && toCompare <= 0 &&
                        (((fromCompare > 0 && toCompare < 0) || (fromCompare == 0 && !rising)
                           || (toCompare == 0 && rising))))
                    {
                        // Rising changes list names in ascending order; falling changes insert at
                        // the front so the list runs in the order the value crossed them, highest
                        // first.
                        if (rising)
                            result.Add(M_valueThresholdMap.Get(threshold));
                        else
                            result.Add(0,M_valueThresholdMap.Get(threshold));
                        if (loggable)
                            M_logger.Log(Level.FINEST,
                                         Errors.GetText("log-threshold-includes",
                                                        M_valueThresholdMap.Get (threshold),
                                                        new JInteger (fromCompare),
                                                        new JInteger (toCompare)));
                    }
                    else if (threshold.CompareTo(higher) > 0)
                    {
                        passedNewValue = true;
                    }
                }
            }
            return result;
        }
    }
}
