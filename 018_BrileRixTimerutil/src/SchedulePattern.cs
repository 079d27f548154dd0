using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;

using BrileRix.System_Mappings;
using String = System.String;
using Object = System.Object;
namespace BrileRix.Timerutil
{
	/**
    * A container for the pattern values of a single schedule.
    * This Class is not synchronized but is meant to be immutable after translation
    * from a Schedule. Indeed, the pattern isn't complete until the min and max constants have been initialized
    * (at Schedule instantiation)
    */
    public class SchedulePattern 
    {
	    public const int	NUMBER_OF_PATTERNS	= 8;
	    public const int	SECONDS_PATTERN		= 0;
	    public const int	MINUTES_PATTERN		= 1;
	    public const int	HOURS_PATTERN		= 2;
	    public const int	DAY_WEEK_PATTERN	= 3;
	    public const int	DAY_MONTH_PATTERN	= 4;
	    public const int	WEEKS_PATTERN		= 5;
	    public const int	MONTHS_PATTERN		= 6;
	    public const int	YEARS_PATTERN		= 7;

	    public const int	MIN_SECOND		= 0;
	    public const int	MAX_SECOND		= 59;
	    public const int	MIN_MINUTE		= 0;
	    public const int	MAX_MINUTE		= 59;
	    public const int	MIN_HOUR		= 0;
	    public const int	MAX_HOUR		= 23;
	    public const int	SUNDAY			= 0;
	    public const int	SUNDAY_HIGH		= 7;		// sunday may be stored as lower or high
	    public const int	MIN_DOW			= SUNDAY;
	    /// <summary>
	    /// The range runs from 0 to 7 because Sunday may come in as 7; AddOne stores it as 0, so at
	    /// most seven distinct values are kept.
	    /// </summary>
	    public const int	MAX_DOW			= SUNDAY_HIGH;
	    public const int	MIN_DOM			= 1;
	    public const int	MAX_DOM			= 31;
	    public const int	MIN_MONTH		= 1;
	    public const int	MAX_MONTH		= 12;
	    public const int	MIN_ABBREV_YEAR	= 0;
	    public const int	MAX_ABBREV_YEAR	= 99;
	    public const int	MIN_YEAR		= 2000;
	    public const int	MAX_YEAR		= 3000;
	    public const int	MAX_PATTERN_VAL	= 3000;

	    /// <summary>
	    /// Indexed by the *_PATTERN constants. The weeks slot holds -1 in both the min and max
	    /// tables, so ContainsAll and FindMultiple take their range as -1 - -1 + 1 = 1 for weeks.
	    /// </summary>
	    public static readonly int[] SMinValues = {	// indici store corresponding mins
		    MIN_SECOND, MIN_MINUTE, MIN_HOUR, MIN_DOW,
		    MIN_DOM, -1, MIN_MONTH, MIN_YEAR
	    };
    	
	    public static readonly int[] SMaxValues = {	// indici store corresponding maxs
		    MAX_SECOND, MAX_MINUTE, MAX_HOUR, MAX_DOW,
		    MAX_DOM, -1, MAX_MONTH, MAX_YEAR
	    };
    	
	    /// <summary>
	    /// Clock unit per pattern, passed to TimerConsts.ClockUnitToMsec in CalcOffset. Day of week
	    /// and day of month share the same unit.
	    /// </summary>
	    public static readonly int[] SClockUnits = {		// indici store corresponding clock units
		    10, 9, 8, 4,
		    4, 3, 2, 1
	    };

	    //----------	-----	-----	-----	-----	-----	-----	-----	-----
	    //----------	-----	-----	-----	-----	-----	-----	-----	-----

	    //
	    //  public utility
	    // 

	    /**
	    * Calendar day of week values 1 (sun) to 7 (sat) are translated to
	    * 0 (sun) to 6 (sat); any other value gives -1.
	    */

	    public static int CalDOWToPatternVal(int calDOW)
	    {
		    int pattVal = -1;
		    switch (calDOW) {
		    case JCalendar.SUNDAY:
			    pattVal = 0;
			    break;
		    case JCalendar.MONDAY:
			    pattVal = 1;
			    break;
		    case JCalendar.TUESDAY:
			    pattVal = 2;
			    break;
		    case JCalendar.WEDNESDAY:
			    pattVal = 3;
			    break;
		    case JCalendar.THURSDAY:
			    pattVal = 4;
			    break;
		    case JCalendar.FRIDAY:
			    pattVal = 5;
			    break;
        case JCalendar.SATURDAY:
			    pattVal = 6;
			    break;
		    }
        	
		    return pattVal;
	    }

	    //----------	-----	-----	-----	-----	-----	-----	-----	-----

	    //
	    //  schedule resolution
	    //

	    public static int NextHigherPattern(int which)
	    {
		    int next = -1;
		    switch (which) {
		    case MONTHS_PATTERN:
			    next = YEARS_PATTERN;
			    break;
		    case DAY_WEEK_PATTERN:
			    next = WEEKS_PATTERN;
			    break;
		    case DAY_MONTH_PATTERN:
			    next = MONTHS_PATTERN;
			    break;
		    case HOURS_PATTERN:
			    next = DAY_MONTH_PATTERN;
			    break;
		    case MINUTES_PATTERN:
			    next = HOURS_PATTERN;
			    break;
		    case SECONDS_PATTERN:
			    next = MINUTES_PATTERN;
			    break;
		    }
		    return next;
	    }

	    /// <summary>
	    /// Seconds and years have no case and return -1. Both day patterns step down to hours.
	    /// </summary>
	    public static int NextLowerPattern(int which)
	    {
		    int next = -1;
		    switch (which) {
		    case MONTHS_PATTERN:
			    next = DAY_MONTH_PATTERN;
			    break;
		    case WEEKS_PATTERN:
			    next = DAY_WEEK_PATTERN;
			    break;
		    case DAY_WEEK_PATTERN:
		    case DAY_MONTH_PATTERN:
			    next = HOURS_PATTERN;
			    break;
		    case HOURS_PATTERN:
			    next = MINUTES_PATTERN;
			    break;
		    case MINUTES_PATTERN:
			    next = SECONDS_PATTERN;
			    break;
		    }
		    return next;
	    }

	    //----------	-----	-----	-----	-----	-----	-----	-----	-----
	    //----------	-----	-----	-----	-----	-----	-----	-----	-----

	    /**
	    * Create a container for the discrete schedule pattern values for the given pattern
	    * type.
	    */
	    
	    public SchedulePattern ( int which )
	    {
		    _AP_Init();
		    MWhich = which;
	    }

	    //----------	-----	-----	-----	-----	-----	-----	-----	-----
	    //----------	-----	-----	-----	-----	-----	-----	-----	-----

	    /**
    	* Add all pattern values within the given range, inclusive on both ends. Maintains a sorted
	    * array of distinct values.
	    *
	    * @see #add(int)
    	*/
	    
	    public virtual void Add ( int fromVal, int toVal )
	    {
		    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
		    if (isLoggable)
		    {
			    SLogger.Log(Level.FINEST, "adding pattern vals from {0} to {1}", JInteger.ToString(fromVal), JInteger.ToString(toVal));
		    }

		    // Capacity is reserved for the whole range in one step, so the loop never reallocates.
		    // A reversed range (toVal below fromVal) adds nothing.
		    EnsureCapacity(MNelems + toVal-fromVal + 1);

		    // Holding the last insert index lets a run of consecutive values skip the binary
		    // search, since each value lands right after the one before.
		    int prevIndex = -1;		// optimization for Wildcard * patterns
		    for ( int val = fromVal ; val <= toVal ; val++ ) {
			    prevIndex = AddOne(val, prevIndex);
		    }
	    }

	    /**
	    * Add the given pattern value.
	    * Will not add duplicate values; maintains sorted array.
	    * 
	    * @see #add(int,int)
	    */
	    
	    public virtual void Add ( int value )
	    {
		    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
		    if ( isLoggable ) {
			    SLogger.Log(Level.FINEST, "adding pattern val {0}", JInteger.ToString(value));
		    }

		    EnsureCapacity(MNelems + 1);

		    AddOne(value, -1);
	    }

	    /**
	    * NOTICE hacks for two-digit years and the high sunday value.
	    * @return index of insertion, for optimization
	    */
	    
	    private int AddOne(int value, int prevIndex)
	    {
		    if (value  > MAX_PATTERN_VAL)
		    {
                throw new System.ArgumentException("value too large: " + Support.ToString(JInteger.ToString(value)));
		    }
		    
		    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
		    // Year values 0 to 99 are taken as two-digit years, so 25 becomes 2025. The
		    // MAX_PATTERN_VAL check runs before this shift.
		    if ( MWhich == YEARS_PATTERN && value <= MAX_ABBREV_YEAR ) {
			    if ( isLoggable ) {
				    SLogger.Finest("adjusting 'yy style year input");
			    }
			    value += MIN_YEAR;
		    }
		    if ( MWhich == DAY_WEEK_PATTERN && value == SUNDAY_HIGH ) {
			    if ( isLoggable ) {
				    SLogger.Finest("adjusting sunday 'high' value");
			    }
			    value = SUNDAY;
		    }

		    int insertIndex = -1;	// index into which insertion happens
		    // This shortcut assumes the previous value was just inserted at prevIndex. The slot
		    // after it is either the next stored value or the filler above MAX_PATTERN_VAL, so the
		    // read stays inside the array.
		    if ( prevIndex != -1 && MValues[prevIndex] == (value - 1) ) {
			    insertIndex = (MValues[prevIndex+1] == value)
				    ? -1 : (prevIndex+1);
		    } else {
			    // The whole array is searched, including the filler slots past MNelems. These only
			    // work because the filler (3001) is larger than any stored value.
			    int index = System.Array.BinarySearch(MValues, value);
			    if ( index < 0 ) {
				    // A negative result encodes the insertion point as -(point)-1.
				    insertIndex = -index-1;
			    } else {
				    insertIndex = -1;
			    }
		    }
		    if ( insertIndex != -1 ) {
			    if ( insertIndex != MNelems ) {
				    OpenIndex(insertIndex);
			    }
			    MValues[insertIndex] = value;
			    MNelems++;
		    } else {
			    if ( isLoggable ) {
				    SLogger.Log(Level.FINEST, "eliminating dup pattern {0}",
					    JInteger.ToString(value));
			    }
		    }

		    return insertIndex;
	    }

	    /**
	    * Open up a hole in the array of pattern values at the desired index.
	    */
	    
	    private void OpenIndex(int index)
	    {
		    // Shifts elements right by one into slot MNelems; the caller must have made room
		    // through EnsureCapacity.
		    if ( index < MNelems ) {
			    for ( int i=MNelems; i > index; i-- ) {
				    MValues[i] = MValues[i-1];
			    }
		    }
	    }

	    /**
	    * Make sure this schedule pattern is instantiated to hold in it's interal array at least
	    * 'len' amount of values. 
	    */
	    
	    private void EnsureCapacity(int len)
	    {
		    if ( MValues.Length >= len ) {
			    return;
		    }
		    // Unused slots are filled with 3001, which is above MAX_PATTERN_VAL, so the array
		    // stays sorted for binary search over its full length. DEFAULT_CAPACITY extra slots
		    // are added to cut down on later growth.
		    int[] newarr = new int[len + DEFAULT_CAPACITY];
		    Arrays.Fill(newarr, MNelems, newarr.Length, MAX_PATTERN_VAL+1);
		    JSystem.Arraycopy(MValues, 0, newarr, 0, MNelems);
		    MValues = newarr;
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

	    /**
	    * Return true if this pattern has no values.
	    */
	    
	    public virtual bool IsEmpty()
	    {
		    return (MNelems == 0);
	    }

	    /**
	    * Return true if the pattern is a wildcard, containing all values possible for
	    * the unit this pattern is parameterizing.
	    */
	    
	    public virtual bool ContainsAll()
	    {
		    // An empty pattern counts as a wildcard, the same as a full one.
		    return IsEmpty()
		    || MNelems == RangeSize();
	    }

	    private int RangeSize()
	    {
		    // Sunday is stored once, so day of week holds at most seven distinct values.
		    return (MWhich == DAY_WEEK_PATTERN) ? (SUNDAY_HIGH - MIN_DOW)
			    : (SMaxValues[MWhich] - SMinValues[MWhich] + 1);
	    }

	    /**
	    * Return the pattern value iterator.
	    */
	    
	    public virtual PatternIterator Iterator()
	    {
		    return new PatternIterator(this);
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

	    /**
	    * If all of the pattern values within this schedule pattern container
	    * represent a multiple of a lower resolution schedule then return that
	    * multiplier. Ex: pattern values of {0, 20} are multiple of minutes
	    * where, in minutes, schedule pattern is ( {0,20,40}, -1, -1, -1);
	    *
	    * @return schedule pattern multiple, else -1 if no multiple found.
	    */
	    
	    public virtual int FindMultiple()
	    {
		    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
		    // A full range means every unit matches, which gives a step of 1.
		    if ( MNelems == RangeSize() ) {
			    if (isLoggable) {
				    SLogger.Finest("pattern multiple: 1");
			    }
			    return 1;
		    }
		    PatternIterator iter = Iterator();
		    // Needs at least two values, or PrimNext throws InvalidOperationException.
		    int first = iter.PrimNext();
		    int last  = iter.PrimNext();
		    int delta = last - first;

		    while ( iter.HasNext() ) {
			    int prev = last;
			    last = iter.PrimNext();
			    if ( last - prev != delta ) {
				    delta = -1;
				    break;
			    }
		    }
		    // The step must also wrap around the range. For example, with minutes {0,20,40} and a
		    // range of 60, 40+20-60 = 0, which equals the first value, so the step is 20. With
		    // {0,20}, 20+20-60 is not 0, so the result is -1.
		    int maxval = RangeSize();
		    if ( last + delta - maxval != first ) {
			    delta = -1;
		    }
		    if ( isLoggable ) {
			    SLogger.Log(Level.FINEST, "pattern multiple: {0}", JInteger.ToString(delta));
		    }
		    return delta;
	    }

	    /**
	    * Return the number of pattern values contained in this pattern.
	    */
	    
	    public virtual int NumValues()
	    {
		    return MNelems;
	    }

	    /**
	    * Return the the difference in milliseconds from this schedule's start,
	    * which implies the version of this method accepting a parameter and
	    * the appropriate start value.
	    *
	    * @see #calcOffset(int)
	    */
	    
	    public virtual long CalcOffset()
	    {
		    // An empty pattern has no first value and gives an offset of 0.
		    return (MNelems == 0) ? 0 : CalcOffset(MValues[0]);
	    }

	    /**
	    * Return a millisecond offset from the first pattern
	    * value of this schedule pattern container.
	    * @see #calcOffset()
	    */
	    
	    public virtual long CalcOffset(int value)
	    {
		    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
		    if ( MNelems == 0 ) {
			    return 0;
		    }

		    // The offset is measured from the pattern minimum. For example, hour 5 gives 5 × the
		    // hour clock unit in ms. The product is computed in int before it widens to long.
		    int vdiff = value - SMinValues[MWhich];
		    long msecDiff = vdiff * TimerConsts.ClockUnitToMsec(SClockUnits[MWhich]);
		    if ( isLoggable ) {
			    SLogger.Log(Level.FINEST, "pattern offset: {0}", JLong.ToString(msecDiff));
		    }
		    return msecDiff;
	    }

	    /**
	    * Return true if this pattern contains the given pattern value.
	    * @see #search(int)
	    */
	    
	    public virtual bool Contains(int value)
	    {
		    return Search(value) >= 0;
	    }

	    /**
	    * Perform a binary search for the given pattern value and return
	    * the index of where it is in this container.
	    */
	    
	    public virtual int Search(int value)
	    {
		    return System.Array.BinarySearch(MValues, value);
	    }

	    /**
	    * Return the pattern value at the given index; there have been methods
	    * of the container factored out.
	    */
	    
	    public virtual int Get(int index)
	    {
		    return MValues[index];
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

	    /**
	    * Return an XML representation of this schedule pattern.
	    */
	    
	    public virtual String ToXML()
	    {
		    // Wildcard and empty patterns write no element at all.
		    if ( ContainsAll() ) {
			    return "";
		    }

		    System.Text.StringBuilder buf = new System.Text.StringBuilder();
		    String element = null;

		    switch (MWhich) {
		    case YEARS_PATTERN:
			    element = "year";
			    break;

		    case MONTHS_PATTERN:
			    element = "month";
			    break;

		    case WEEKS_PATTERN:
			    element = "week";
			    break;

		    case DAY_WEEK_PATTERN:
			    element = "dayOfWeek";
			    break;
    			
		    case DAY_MONTH_PATTERN:
			    element = "dayOfMonth";
			    break;

		    case HOURS_PATTERN:
			    element = "hour";
			    break;

		    case MINUTES_PATTERN:
			    element = "minute";
			    break;

		    case SECONDS_PATTERN:
			    element = "second";
			    break;
		    }

		    if ( null != element ) {
			    StringBuilder.append(buf, "<ap:" + Support.ToString(element) + ">");
			
			    // Despite its name, this flag becomes true after the first value and puts a comma
			    // before each later value.
			    bool first = false;
			    for (int i=0; i < MNelems; i++) {
				    if ( first ) {
                        StringBuilder.append(buf, ",");
                    }
				    StringBuilder.append(buf, MValues[i]);
				    first = true;
			    }
			    StringBuilder.append(buf, "</ap:" + Support.ToString(element) + ">\n");
		    }

		    return buf.ToString();
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

	    private void _AP_Init()
	    {
		    MValues = new int[0];
		    MNelems	= 0;
	    }
	    
	    private static Logger SLogger = Logger.GetLogger("com.brilerix.agent.timers.SchedulePattern");
	    
	    protected internal static int DEFAULT_CAPACITY = 16;

	    //
	    //  MEMBERS
	    // 
	    private int		MNelems;
	    private int[]	MValues;
	    private int		MWhich;

	    #region Nested Types
	    //----------	-----	-----	-----	-----	-----	-----	-----	-----
	    //----------	-----	-----	-----	-----	-----	-----	-----	-----
	    
	    public class PatternIterator : IJIterator
	    {
		    public PatternIterator(SchedulePattern outer)
		    {
			    this._AP_this = outer;
			    _AP_Init();
		    }

        /**
		    * Return true if iteration has more elements.
		    */

		    public virtual bool HasNext()
		    {
			    // The iterator reads the live array with no copy, so values added during iteration
			    // become visible to it.
			    return MIndex < this._AP_this.MNelems;
		    }

		    /**
		    * Return the next element as a primitive int.
		    */
        
		    public virtual int PrimNext()
		    {
			    if ( MIndex >= this._AP_this.MNelems ) {
				    throw new InvalidOperationException();
			    }

			    int value = this._AP_this.MValues[MIndex];
			    MIndex++;

			    return value;
		    }

    		
		    /**
		    * Return the next element as an integer.
		    */
		    
		    public virtual Object Next()
		    {
			    return new JInteger(PrimNext());
		    }

		    /**
		    * Unsupported optional operation.
		    */
		    
		    public virtual void Remove()
		    {
			    throw new NotSupportedException();
		    }

		    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
		    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

		    private void _AP_Init()
		    {
			    MIndex = 0;
		    }

		    private SchedulePattern _AP_this;
		    private int MIndex;
	    }
	    #endregion
    }
}
