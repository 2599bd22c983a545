using System;

namespace MilaTra
{
    /// <summary>
    /// Names which date window a DateSettings row describes. The member order fixes the underlying
    /// values 0, 1 and 2, so reordering changes any value stored as a number.
    /// </summary>
    public enum DateSettingType
    {
        PastPeriod,
        DatasetPerformancePeriod,
        ReportFuturePeriod
    }

    /// <summary>
    /// One date window read from the date settings CSV. ItemNumber ties the row to a dataset or
    /// report item. InclEndDate is meant to be inclusive, so a whole-day end should carry 23:59:59
    /// rather than midnight of the next day.
    /// </summary>
    public class DateSettings
    {
        /// <summary>
        /// Gets or sets the type of the date setting.
        /// </summary>
        /// <value>
        /// The type of the date setting.
        /// </value>
        public DateSettingType Setting { get; set; }

        /// <summary>
        /// Dataset or Report item number in the Goorooo.xml file.
        /// </summary>
        /// <value>
        /// The item number.
        /// </value>
        public int ItemNumber { get; set; }

        /// <summary>
        /// Start Date
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End Date assumes 23:59:59 time value is included.
        /// </summary>
        /// <value>
        /// The include end date.
        /// </value>
        public DateTime InclEndDate { get; set; }
    }
}
