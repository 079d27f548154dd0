/*
 * Writes the span between a start and an end date as localized text of days, hours within the day
 * and minutes within the hour. Execute checks that at least one date was given and hands both to
 * an ElapsedTimeCalculator. It then appends each part preceded by a space, choosing the singular
 * label when the count is 1.
 */
using System.Text;

using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Tags;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Util;

namespace BrileRix.Products.Deved.Ui.Tags
{
    public class ElapsedTimeTag : AwpxBaseTag
    {
        /// <summary>
        /// Held as object and cast to JDate in Execute; a value of any other type fails there with
        /// a cast error.
        /// </summary>
        private object StartTime = null;
        private object EndTime = null;

        /**
         * Return the valid value for the startime property
         */
        public virtual object GetStartTime() {
            return StartTime;
        }
        /**
         * Sets the date at which to start the calculation.
         *
         * @param startTime The startTime to set.
         */
        public virtual void SetStartTime(object startTime) {
            StartTime = startTime;
        }

        /**
         * Return the valid value for the endtime property
         */
        public virtual object GetEndTime() {
            return EndTime;
        }
        /**
         * Sets the date at which to end the calculation.
         *
         * @param endTime The endTime to set.
         */
        public virtual void SetEndTime(JDate endTime) {
            EndTime = endTime;
        }

        public override void Execute() {
            ElapsedTimeCalculator elapsedTime = null;
            // Only the case where both dates are missing is rejected; a single null date is passed
            // on to the calculator as it is.
            if(null == StartTime) {
                if(null == EndTime) {
                    throw new TagEngineException("Please specify a either a startTime or and endTime");
                }
            }
            elapsedTime = new ElapsedTimeCalculator((JDate)StartTime,(JDate)EndTime);
            StringBuilder buffer = new StringBuilder();
            int elapsed = elapsedTime.GetElapsedDays();
            // Zero days and zero hours are left out entirely, so 0 days, 3 hours and 0 minutes
            // prints just " 3" and the hours label.
            if(elapsed != 0) {
                buffer.Append(" ").Append(elapsed).Append(" ");
                if(elapsed == 1) {
                    buffer.Append(PageContext.GetTextOrKey("label.day"));
                } else {
                    buffer.Append(PageContext.GetTextOrKey("label.days"));
                }
            }
            elapsed = elapsedTime.GetElapsedHoursInDay();
            if (elapsed != 0) {
                buffer.Append(" ").Append(elapsed).Append(" ");
                if(elapsed == 1) {
                    buffer.Append(PageContext.GetTextOrKey("label.hour"));
                } else {
                    buffer.Append(PageContext.GetTextOrKey("label.hours"));
                }
            }
            elapsed = elapsedTime.GetElapsedMinutesInHour();
            // Minutes are also printed when they are zero but days and hours are zero as well, so
            // the output is never empty. Less than a minute gives " 0 minutes", while 1 day, 0
            // hours and 5 minutes gives " 1 day 5 minutes".
            if (elapsed != 0 || (elapsed == 0 && elapsedTime.GetElapsedHoursInDay() == 0 && elapsedTime.GetElapsedDays() == 0)) {
                buffer.Append(" ").Append(elapsed).Append(" ");
                if(elapsed == 1) {
                    buffer.Append(PageContext.GetTextOrKey("label.minute"));
                } else {
                    buffer.Append(PageContext.GetTextOrKey("label.minutes"));
                }
            }
            this.Out.Write(buffer.ToString());
        }
    }
}
