using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MilaTra
{
    /// <summary>
    /// Properties to set when importing a dataset file (i.e. WaitList, Additions and Activity Based data)
    /// </summary>
    public class DataSetFile
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        [XmlElement(ElementName = "FileName")]
        public string Filename { get; set; }

        /// <summary>
        /// Goorooo data import definition. This is used to parse the dataset CSV files.
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        public GaldanexDataType GaldanexDataType { get; set; }

        /// <summary>
        /// <para>
        /// Setting a data row based on the following order of defined key column.
        /// WaitListUpdate(UpdateDQ) => BelnezaQID, VendorMID, SpecialtyMID, CreationDate (Upload Date)
        /// WaitListUpdate(ND) => ExternalQID, SpecialtyMID, CreationDate (Upload Date)
        /// WaitListUpdate(OV) => ExternalQID, SpecialtyMID, CreationDate(Upload Date)
        ///
        /// AdditionsUploadStartingWks(UpdateDQ) => BelnezaQID, VendorMID, SpecialtyMID, YearsMinus1,
        /// AdditionsUploadStartingWks(ND) => ExternalQID, SpecialtyMID, YearsMinus1
        /// AdditionsUploadStartingWks(OV) => ExternalQID, SpecialtyMID, YearsMinus1
        ///
        /// ActivityBased(AveragingWeeks,ActivtiyEndingTime,ActivityTime ) => YearsMinus1, Hours, WeekType, WeekNumber
        ///
        /// GaldanexDataRow => ExternalQID, SpecialtyMID, DateEntered
        /// </para>
        /// <para>
        /// Added:
        /// Aug. 21, 2022
        /// This field will be used for "Append new records only" option. This setting will append new records to the dataset regardless of how the file import definition CSV format is set
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if [create new records]; otherwise, <c>false</c>.
        /// </value>
        public bool CreateNewRecords { get; set; }

        /// <summary>
        /// <para>This setting will overwrite all existing data in Goorooo regardless of how the file import definition CSV format is set(i.e. CSV file will determine how to overwrite existing data). </para>
        /// Aug. 21,2022
        /// This field will be used for "Replace ALL existing data" option
        /// </summary>
        /// <value>
        ///   <c>true</c> if [overwrite existing data]; otherwise, <c>false</c>.
        /// </value>
        public bool OverwriteExistingData { get; set; }

        /// <summary>
        /// Time (hrs) a new patient is expected to be seen.
        /// </summary>
        /// <value>
        /// The fut pri time.
        /// </value>
        public float? FutPriTime { get; set; }

        /// <summary>
        /// W – Expect FutWait to be given in weeks;
        /// D – Expect FutWait to be given in terms of next available appointment slots.
        /// </summary>
        /// <value>
        /// The fut wait units.
        /// </value>
        public char FutWaitUnits { get; set; }

        /// <summary>
        /// <para>
        /// <para>If FutWaitUnits = "W", Week Column:</para>
        /// None
        /// </para>
        /// <para>
        /// <para>If FutWaitUnits = "D", Day Column:</para>
        /// <para> 1,3 – next appointment in 1st and 3rd available slots.</para>
        /// <para> 5-7 – next appointment in 5th, 6th and 7th available slots.</para>
        /// <para> 1+3 – care episode lasting for 2 slots with a remaining wait of 3 slots(4 – 5). (Not allowed when Units = “TF”).</para>
        /// <para> 8- – the first 7 available slots would be unavailable for new patients  (Not allowed when Units = "TF").</para>
        /// <para> 8-10,10-12 – 2 continuous scheduled care episodes within which the first 3 slots would be unavailable for new patients.</para>
        /// </para>
        /// </summary>
        /// <value>
        /// The fut wait times.
        /// </value>
        public List<float> FutWaitTimes { get; set; }

        /// <summary>
        /// <para> Adds existing patients whose waits start in the first week to be used for performance evaluation (if blank, the tool assumes that the performance period starts at the first of the month of the latest upload).</para>
        /// <para> Only used for Wait List Management.</para>
        /// <para>This will overwrite the "RFbriefingDate" field value in the GaldanexImport.xml file.</para>
        /// </summary>
        /// <value>
        /// The performance start month.
        /// </value>
        public int? PerformanceStart { get; set; }

        /// <summary>
        /// <para> Ignores existing patients whose waits starts after this week to be used for performance evaluation(see above) (if blank, the tool assumes that the performance period ends at the last of the month of the latest upload).</para>
        /// <para> Only used for Wait List Management.</para>
        ///  <para> This will overwrite the "RFbriefingDate" field value in the GaldanexImport.xml file.</para>
        /// </summary>
        /// <value>
        /// The performance end month.
        /// </value>
        public int? PerformanceEnd { get; set; }

        /// <summary>
        /// Csv file value. Used if all dataset files have the same value for performance period start date.
        /// Comes from debugger csv file.
        /// If this has value, "PerformanceStart" config value is ignored.
        /// will overwrite the "RFbriefingDate" field value in the GaldanexImport.xml file.
        /// </summary>
        /// <value>
        /// The performance start month CSV.
        /// </value>
        public DateTime? PerformanceStartCSV { get; set; }

        /// <summary>
        ///  <para> Csv file value. Used if all dataset files have the same value for performance period end date. </para>
        ///  <para>Comes from debugger csv file. </para>
        /// <para>If this has value, "PerformanceEnd" config value is ignored. </para>
        /// <para> will overwrite the "RFbriefingDate" field value in the GaldanexImport.xml file. </para>
        /// </summary>
        /// <value>
        /// The performance end month CSV.
        /// </value>
        public DateTime? PerformanceEndCSV { get; set; }

        /// <summary>
        /// Gets the performance start date.
        /// </summary>
        /// <value>
        /// The performance start date.
        /// </value>
        [XmlIgnore]
        public DateTime PerformanceStartDate
        {
            // A CSV date, when present, wins and is returned unchanged. Otherwise the date is
            // snapped to the first day of the month that is PerformanceStart months from today.
            get
            {
                if (PerformanceStartCSV != null)
                {
                    return (DateTime)PerformanceStartCSV;
                }
                // PerformanceStart must hold a value here, or the cast throws
                // InvalidOperationException. For example, with today on 15 June 2024 and
                // PerformanceStart = -3, the start is 1 March 2024 00:00:00.
                var dt = DateTime.Today.AddMonths((int)PerformanceStart);
                dt = new DateTime(dt.Year, dt.Month, 1, 0, 0, 0);
                return dt;
            }
        }

        /// <summary>
        /// Gets the performance end date.
        /// </summary>
        /// <value>
        ///   The performance end date.
        /// </value>
        [XmlIgnore]
        public DateTime PerformanceEndDate
        {
            // Mirrors PerformanceStartDate, but snaps to the last second of the target month.
            get
            {
                if (PerformanceEndCSV != null)
                {
                    return (DateTime)PerformanceEndCSV;
                }
                // PerformanceEnd must hold a value when PerformanceEndCSV is null, or the cast
                // throws InvalidOperationException.
                var dt = DateTime.Today.AddMonths((int)PerformanceEnd);
                // DaysInMonth handles month length and leap years. For example, an offset landing
                // in February 2024 gives 29 February 2024 23:59:59, and one landing in February
                // 2023 gives 28 February 2023 23:59:59.
                dt = new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month), 23, 59, 59);
                return dt;
            }
        }
    }
}
