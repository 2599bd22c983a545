/*
 * Holds the progress of one tracked job: an id, status text, a decimal percentage, completion and
 * error flags, and row and report totals. Callers move it forward with Update and record failures
 * with UpdateError, and both overwrite Status.
 */
using System;

namespace MilaTra.Models
{
    public class ProgressIndicator
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public string Filename { get; set; }
        public decimal Percentage { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsException { get; set; }
        public string ExceptionMessage { get; set; }
        public int TotalRows { get; set; }
        public int TotalReports { get; set; }

        public ProgressIndicator()
        {
            // Both totals start at zero, and the two-argument constructor chains here before it
            // sets Id and Status.
            TotalRows = 0;
            TotalReports = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressIndicator"/> class.
        /// </summary>
        /// <param name="progressId">The identifier.</param>
        /// <param name="status">The status.</param>
        public ProgressIndicator(int progressId, string status) : this()
        {
            Id = progressId;
            Status = status;
            Percentage = 0;
        }

        /// <summary>
        /// A percentage increase takes priority over newPercentage. With Percentage at 20,
        /// Update(s, 5, 90) gives 25. If both are null, only Status changes.
        /// </summary>
        public void Update(string status, double? percentageIncrease = null, double? newPercentage = null)
        {
            Status = status;

            if (percentageIncrease != null)
            {
                Percentage = Percentage + (decimal)percentageIncrease;
            }
            else if (newPercentage != null)
            {
                Percentage = (decimal)newPercentage;
            }
        }

        /// <summary>
        /// Updates the error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="percentage">The percentage.</param>
        /// <param name="isCompleted">if set to <c>true</c> [is completed].</param>
        public void UpdateError(Exception exception, decimal? percentage = null, bool isCompleted = false)
        {
            Status = exception.Message;
            ExceptionMessage = exception.Message;
            IsException = true;
            // IsCompleted is overwritten on every call, so a call without isCompleted sets it back
            // to false. Percentage keeps its value when percentage is null.
            IsCompleted = isCompleted;
            if (percentage != null)
            {
                Percentage = (decimal)percentage;
            }
        }
    }
}
