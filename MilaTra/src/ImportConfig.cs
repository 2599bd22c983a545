using MilaTra.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MilaTra
{
    /// <summary>
    /// Settings read from and written back to the import XML file. Properties marked XmlIgnore are
    /// never serialized, so DataId and PlanMethod must be set in code on each run. The
    /// PastStartDateProp and PastEndDateProp windows are computed from today's date on every read,
    /// so two reads either side of midnight at a month end can differ. When the CSV value is null,
    /// PastStartDate and PastEndDate must hold a value, or the (int) cast in the getters throws
    /// InvalidOperationException. Months are applied with DateTime.AddMonths, which clamps the day.
    /// For example, with today on 31 March and an offset of -1, the date is 28 or 29 February. Only
    /// the year and month are kept, so the clamp never shifts the month. With PastStartDate = -12
    /// and today in mid-June 2024, the start is 1 June 2023 00:00:00. With PastEndDate = -1, the
    /// end is 31 May 2024 23:59:59. A CSV value is returned exactly as given, with no snapping to a
    /// month boundary.
    /// </summary>
    public class ImportConfig
    {
        /// <summary>
        /// Goorooo web API Url.
        /// </summary>
        /// <value>
        /// Goorooo web API Url.
        /// </value>
        public string ServiceAddress { get; set; }

        /// <summary>
        /// Goorooo API login username. Use your current email address.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get; set; }

        /// <summary>
        /// Goorooo API login password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Folder path containing the import file(s) as specified in the GaldanexImport.xml config file.
        /// </summary>
        /// <value>
        /// The filename path.
        /// </value>
        public string DataPath { get; set; }

        /// <summary>
        /// Result folder path.
        /// </summary>
        /// <value>
        /// The filename path.
        /// </value>
        public string WritePath { get; set; }

        /// <summary>
        /// Goorooo dataset (product server) name.
        /// </summary>
        /// <value>
        /// The dataset name.
        /// </value>
        public string DatasetName { get; set; }

        /// <summary>
        /// Goorooo dataset description.
        /// </summary>
        /// <value>
        /// The dataset description.
        /// </value>
        public string DatasetDescription { get; set; }

        /// <summary>
        /// On past start date = today's date add the value of this property in months.
        /// </summary>
        /// <value>
        /// The days past start date.
        /// </value>
        public int? PastStartDate { get; set; }

        /// <summary>
        /// On past end date = today's date add the value of on the this property in months.
        /// </summary>
        /// <value>
        /// The days past end date.
        /// </value>
        public int? PastEndDate { get; set; }

        /// <summary>
        /// CSV file value. Used if all dataset files have the same value for past start date.
        /// If this has value, "PastStartDate" config value is ignored.
        /// </summary>
        /// <value>
        /// The past start date if string was in date format.
        /// </value>
        public DateTime? PastStartDateCSV { get; set; }

        /// <summary>
        /// CSV file value. Used if all dataset files have the same value for past end date.
        /// If this has value, "PastEndDate" config value is ignored.
        /// </summary>
        /// <value>
        /// The past end date if string was in date format.
        /// </value>
        public DateTime? PastEndDateCSV { get; set; }

        /// <summary>
        /// Gets the past start date property.
        /// Today's date will be the set to first day of the month.
        /// </summary>
        /// <value>
        /// The past start date property.
        /// </value>
        public DateTime PastStartDateProp => PastStartDateCSV ?? new DateTime(DateTime.Today.AddMonths((int)PastStartDate).Year, DateTime.Today.AddMonths((int)PastStartDate).Month, 1, 0, 0, 0);

        /// <summary>
        /// Gets the past end date property.
        /// Today's date will be the set to last hour of the month.
        /// </summary>
        /// <value>
        /// The past end date property.
        /// </value>
        public DateTime PastEndDateProp => PastEndDateCSV ?? new DateTime(DateTime.Today.AddMonths((int)PastEndDate).Year, DateTime.Today.AddMonths((int)PastEndDate).Month, DateTime.DaysInMonth(DateTime.Today.AddMonths((int)PastEndDate).Year, DateTime.Today.AddMonths((int)PastEndDate).Month), 23, 59, 59);

        /// <summary>
        /// Dataset will expire after this number of empty months after the most recent report attached to this dataset is read.
        /// </summary>
        /// <value>
        /// The expire after months count.
        /// </value>
        public int ExpireAfterMonths { get; set; }

        /// <summary>
        /// If True, a suffix will be attached to the folder path for the dataset server.
        /// </summary>
        /// <value>
        /// true if [generate suffix]; otherwise, <c>false</c>.
        /// </value>
        public bool GenerateSuffix { get; set; }

        /// <summary>
        /// If true, an email will be sent from "Report Email" address.
        /// </summary>
        /// <value>
        /// true if [email report]; otherwise, <c>false</c>.
        /// </value>
        public bool EmailReport { get; set; }

        /// <summary>
        /// Shows the prompt for the OS key if false. Otherwise, assumes that a default value is generated and continues.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [run unattended]; otherwise, <c>false</c>.
        /// </value>
        public bool RunUnattended { get; set; }

        /// <summary>
        /// Gets or sets the dataset file list.
        /// </summary>
        /// <value>
        /// The dataset file list.
        /// </value>
        public List<DataSetFile> DatasetFileList { get; set; }

        /// <summary>
        /// Gets or sets the report list.
        /// </summary>
        /// <value>
        /// The report list.
        /// </value>
        public List<Report> Reports { get; set; }

        /// <summary>
        /// Goorooo dataset Id. Set value here to make subsequent upload to the same dataset ID.
        /// Leave empty to make a new dataset upload.
        /// Note: Every upload, this will be populated with value generated by Goorooo API indicating where the dataset was uploaded to. This is useful if you want to overwrite the same dataset next time you run this tool.
        /// </summary>
        /// <value>
        /// The data unique identifier.
        /// </value>
        [XmlIgnore]
        public Guid DataId { get; set; }

        /// <summary>
        /// Planning Method
        /// 1 = Wait List, 2 = Activity Based, 3 = Demand Based
        /// </summary>
        /// <value>
        /// This property is applied for backwards compatibility as add-on was previously setup with a checkbox that pass a boolean true/false value to indicate Activity Based or Wait List method.
        /// </value>
        [XmlIgnore]
        public int PlanMethod { get; set; }
    }
}
