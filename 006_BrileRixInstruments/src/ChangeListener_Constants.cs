/*
 * Holds the change-type strings that ChangeNotification uses as message element names and to spot
 * threshold crossings.
 */
using System;

namespace BrileRix.Instruments
{
    public abstract class ChangeListener_Constants
	{
		public const System.String VALUE_CHANGE = "valueChange";
		public const System.String STATE_CHANGE = "stateChange";
		public const System.String THRESHOLD_CROSSING = "thresholdCrossing";

		protected ChangeListener_Constants()
		{
		}
	}
}
