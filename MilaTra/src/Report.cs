using MilaTra.Models;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MilaTra
{
    /// <summary>
    /// Per-report settings serialized from the import XML. ReportStyleId is XmlIgnore, so it is not
    /// persisted and must be set in code. FutureStartDate and FutureEndDate follow the same
    /// month-snapping rule as ImportConfig. A CSV date, when present, is used unchanged. Otherwise
    /// FutureStart and FutureEnd must hold a value, or the (int) cast throws
    /// InvalidOperationException. For example, with today in mid-June 2024, FutureStart = 1 and
    /// FutureEnd = 12 give 1 July 2024 00:00:00 and 30 June 2025 23:59:59. The dates are recomputed
    /// from today's date on every read.
    /// </summary>
    public class Report
    {
        /// <summary>
        ///  Report name.
        /// Report names must be unique within the Goorooo account.
        /// </summary>
        /// <value>
        /// The name of the report.
        /// </value>
        [XmlElement(ElementName = "ReportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// Report description.
        /// </summary>
        /// <value>
        /// The report description.
        /// </value>
        public string ReportDescription { get; set; }

        /// <summary>
        /// Report style type in string. Report styles are classes in the Goorooo API.
        /// </summary>
        /// <value>
        /// The report style.
        /// </value>
        public string ReportStyle { get; set; }

        /// <summary>
        /// Unique ID of the previously uploaded Dataset (Leave this blank for new dataset upload and tool will populate with value for next time using same Dataset folder).
        /// This should be the same value as "DataId" value in the Demonstration.XML
        /// </summary>
        /// <value>
        /// The dataset unique identifier.
        /// </value>
        [XmlIgnore]
        public Guid ReportStyleId { get; set; }

        /// <summary>
        /// Is this report used to update the dataset server or just for reporting?
        /// Note: Set to false if you don't want this report to be the last report built on the dataset server folder.
        /// </summary>
        /// <value>
        /// If false, the report data set is not persisted after the performance calculations complete.
        /// </value>
        public bool IsValid { get; set; }

        /// <summary>
        /// if set the report will be updated and mirrored for use by embedded analytics dashboards
        /// </summary>
        /// <value>
        /// The analytics identifier.
        /// </value>
        public Guid AnalyticsId { get; set; }

        /// <summary>
        /// On past start date = today's date add the value of this property in months.
        /// This value is used if FutureStartDateCSV property is not available.
        /// </summary>
        /// <value>
        /// The past start date.
        /// </value>
        public int? FutureStart { get; set; }

        /// <summary>
        /// On end date = today's date add the value of on the this property in months.
        /// This value is used if FutureEndDateCSV property is not available.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public int? FutureEnd { get; set; }

        /// <summary>
        /// CSV file value. Used if all reports have the same start future date value.
        /// If this is available, the FutureStart value is ignored.
        /// </summary>
        /// <value>
        /// The past start date CSV.
        /// </value>
        public DateTime? FutureStartDateCSV { get; set; }

        /// <summary>
        /// CSV file value. Used if all reports have the same end future date value.
        /// If this is available, the FutureEnd value is ignored.
        /// </summary>
        /// <value>
        /// The past end date CSV.
        /// </value>
        public DateTime? FutureEndDateCSV { get; set; }

        /// <summary>
        /// Gets the past start date property.
        /// Today's date will be the set to first day of the month.
        /// </summary>
        /// <value>
        /// The past start date property.
        /// </value>
        [XmlIgnore]
        public DateTime FutureStartDate => FutureStartDateCSV ?? new DateTime(DateTime.Today.AddMonths((int)FutureStart).Year, DateTime.Today.AddMonths((int)FutureStart).Month, 1, 0, 0, 0);

        /// <summary>
        /// Gets the future end date property.
        /// Today's date will be the set to last hour of the month.
        /// </summary>
        /// <value>
        /// The past end date property.
        /// </value>
        [XmlIgnore]
        public DateTime FutureEndDate => FutureEndDateCSV ?? new DateTime(DateTime.Today.AddMonths((int)FutureEnd).Year, DateTime.Today.AddMonths((int)FutureEnd).Month, DateTime.DaysInMonth(DateTime.Today.AddMonths((int)FutureEnd).Year, DateTime.Today.AddMonths((int)FutureEnd).Month), 23, 59, 59);

        /// <summary>
        /// Email address(s) with whom the report will be shared in collaboration with the report owner.
        /// Assumes that the shared users have a Goorooo account.
        /// Set email address seperated by a comma.
        /// Note: Report specific field. This setting must be specified per Report objects parent object ReportItem.cs.
        /// </summary>
        /// <value>
        /// The share report distribution list.
        /// </value>
        public string ShareReportDistributionList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether permission to Copy data in share report distribution list. True if allowed.
        /// Note: Report specific field. This setting must be specified per Report objects parent object ReportItem.cs.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [share report copy permission]; otherwise, <c>false</c>.
        /// </value>
        public bool ShareReportCopyPermission { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether permission to Edit data in share report distribution list through Web UI.
        /// Note: Report specific field. This setting must be specified per Report objects parent object ReportItem.cs.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [share report edit permission]; otherwise, <c>false</c>.
        /// </value>
        public bool ShareReportEditPermission { get; set; }

        //*************************** Goorooo API 1.0 - Planning Settings Only

        /// <summary>
        /// Additions Report Type: Total additions as a percentage of existing demand.
        /// Description: The AddRate setting, which refers exclusively to additions of new patients, controls the overall level of demand from new patients.Represents the total additions in a specialty as a percentage of existing demand.
        /// </summary>
        /// <value>
        /// The set add rate.
        /// </value>
        public int? SetAddRate { get; set; }

        ///<summary>
        /// Growth Report Type: Total annual demand growth as a %  i.e. from historical uploads.
        /// Description: The SetAddRateV setting controls the level of demand growth as extrapolated from historical weeks excluding previously scheduled appointments and open slots.
        /// </summary>
        /// <value>
        /// The configure in report settings.
        /// </value>
        public float? SetAddRateV { get; set; }

        /// <summary>
        /// Additions Report Type: DClass Demand Workload Limit.
        /// Only available with none Wait List Management method. Under Wait List Management, additions (not DClass) are determined by additions[R2]. DClass (by default) consists of long waits[R4] and must be worked off before new work can be started.
        /// Numerically, this should be less than or equal to SetMinWL[R4].
        /// DClass workload specifies how much patient demand is worked off from the demand workload (Wdq) before new work is started. Only available under non–WLM. Ignored if wait[R4] &lt;&#61; WDQ.DW.
        /// Description: The SetDQAddCap is the number of weeks as measured by its own workload (e.g. wait = 4, wdq = 2 workload = 2*2 = 4 hours).
        /// If set to 0 no care is started until demand workload is [Wdq] is cleared. For example, if set to 1 one week will be treated as a cap and no additions will be planned until Wdq is less than 1 week.
        /// </summary>
        /// <value>
        /// The set dq add cap.
        /// </value>
        public int SetDQAddCap { get; set; }

        /// <summary>
        /// Additions Report Type: DClass Wait List Limit.
        /// </summary>
        /// <value>
        /// The set dq add cap value.
        /// </value>
        public float SetDQAddCapV { get; set; }

        /// <summary>
        /// Additions Report Type: Duration class limit.
        /// Wl &lt;=DW; planning horizon beyond which A is unlimited. May be used to overwrite the (DurationClass) column in the dataset file(ND, OV and WL) which specifies the duration class of a Goorooo data row.If blank, the Goorooo.xml file specifies the duration class.
        /// </summary>
        /// <value>
        /// The set dq add down wait list.
        /// </value>
        public int SetDQAddDnWL { get; set; }

        /// <summary>
        /// Removals Report Type: Future Demand Life. Selectable range 1 to 56 weeks. At 100% appointment booking rate. Applies to both Constant and Wait List Management methods.
        /// If set, applies to all report types. Lifetime after entering the book, during which cancelations and no-shows may occur, and open slots are created.
        /// </summary>
        ///  <value>
        /// The SetFutActiv.
        /// </value>
        public int SetFutActiv { get; set; }

        /// <summary>
        /// Constant Report Type: Specified Future Removals. Future removals every week. Caused by cancellations and no-shows.
        /// Normally a total number of removals in a specified time.
        /// Not applicable under Wait List Management.
        /// Applies to all report types.
        /// Description: Using CCP, which specifies the future removals always set to 0.1 .
        /// </summary>
        /// <value>
        /// The set fut remv cap.
        /// </value>
        public int? SetFutRemvCap { get; set; }

        /// <summary>
        /// Constant Report Type: Specified Future Removals Value. Future removals every week. Caused by cancellations and no-shows.
        /// Normally a total number of removals in a specified time.
        /// Not applicable under Wait List Management.
        /// </summary>
        /// <value>
        /// The set fut remv cap value.
        /// </value>
        public float? SetFutRemvCapV { get; set; }

        /// <summary>
        /// Constant Report Type: Annual Demand Growth.
        /// Description: Normally, these are calculated by extrapolating known demand from the dataset.
        /// </summary>
        /// <value>
        /// The set growth cap.
        /// </value>
        public int? SetGrowthCap { get; set; }

        /// <summary>
        /// Constant Report Type: Annual Demand Growth value.
        /// Description: Normally, these are calculated by extrapolating known demand from the dataset.
        /// </summary>
        /// <value>
        /// The set growth cap value.
        /// </value>
        public float? SetGrowthCapV { get; set; }

        /// <summary>
        /// Constant Report Type: Knock-ons Adjustment.
        /// Normally Workload is maintained at a constant level after non-cancelable patients are removed.
        /// UB or 1 maintain workload after urgent pts have been removed. 0 never maintain workload after urgent pts have been removed. LB or ‑1 maintain workload after urgent and routine pts have been removed.How and when the effective Actual Capacity changes as a result of patients with an end time
        /// less than the last week of the planning horizon.Because workload requires capacity, when a mea(earlier ActivityBasedEFH type the workload no longer exists until routine patients are introduced) sure of workload occurs and then an appointment is removed, the effective level of capacity must be adjusted downwards. The adjustment applies to the appointments nega(earlier ActivityBasedEFH type the is only a null measure of workload, so no adjustment is required) tively treated as new routine appointments  (-1,0,1).
        /// </summary>
        /// <value>
        ///  The set knock ons.
        /// </value>
        public int? SetKnockOns { get; set; }

        /// <summary>
        /// Constant Report Type: Workload Cap level for non wait list planning methods.
        /// </summary>
        /// <value>
        /// The set maximum workload cap (wlc) value.
        /// </value>
        public int? SetMaxPri { get; set; }

        /// <summary>
        /// Constant Report Type: Workload Cap value for non wait list planning methods.
        /// </summary>
        /// <value>
        /// The set maximum workload cap (wlc) value.
        /// </value>
        public float? SetMaxPriV { get; set; }

        /// <summary>
        /// Activity Based Report Type:	Min Wait List (Workload Limit).
        /// Available for Wait List Management and Variable Time to see(earlier ActivityBasedEFH type the) methods.
        /// Description: SetMinWL workload limit expressed in time e.g.4 weeks x 30 hours per week = 120 hours.Wait[R4]
        /// Works with option WlH. AIM$WaitListFilter.
        /// </summary>
        /// <value>
        /// The set minimum wait list.
        /// </value>
        public int? SetMinWL { get; set; }

        /// <summary>
        /// Activity Based Report Type:	Min Wait List (Workload Limit) value.
        /// Available for Wait List Management and Variable Time to see(earlier ActivityBasedEFH type the) methods.
        /// Description: SetMinWL workload limit expressed in time e.g.4 weeks x 30 hours per week = 120 hours.
        /// </summary>
        /// <value>
        /// The set minimum wait list value.
        /// </value>
        public float? SetMinWLV { get; set; }

        /// <summary>
        /// Constant Report Type: Remove from the dataset after x (applies to all planning methods).
        /// If set, exclude e.g. WL or DR with wait times greater than this value.
        /// Returns the above percentage of patients at planning horizon.
        /// </summary>
        /// <value>
        /// The set past remove cap.
        /// </value>
        public int? SetPastRemvCap { get; set; }

        /// <summary>
        /// Constant Report Type: Remove from the dataset after x (applies to all planning methods). Percentage.
        /// If set, exclude e.g. WL or DR with wait times greater than this value.
        /// Returns the above percentage of patients at planning horizon.
        /// </summary>
        /// <value>
        /// The set past remove cap value.
        /// </value>
        public float? SetPastRemvCapV { get; set; }

        /// <summary>
        /// Constant Report Type: Demand Arrival Rate. Normally generate a file (DatasetZZ.csv), specifying regular demand for many years in the future (Stationarity is best achieved in the long-term demand forecast this allows large numbers of waiting patients to be created far in the future (49 wks, 104 wks) e.g. for planning checks if something is strained in the future.Remove EndDateTime field. For global need a file with more features specifying demand which is not regular, for example in slots allocated to a specific subspecialty.
        /// Works with: CreateNewRecords[R4] = True.
        /// </summary>
        /// <value>
        /// The set constant capacity profile.
        /// </value>
        public int? SetConstCapProfile { get; set; }

        /// <summary>
        /// Constant Report Type: Essential (Hypothetical) Capacity Profiles.
        /// The profile must include sufficient capacity to clear routine patients overdue for treatment (if any) over time, and serve future routine patients (who appear and are planned) with only a "normal" amount of delay. The minimum capacity required to serve "current" routine patients (i.e. set the Wait values to zero) with no additional delay is e.g. SetConstCapHeaders="Spec1,Spec2,Spec3,Spec4" values='10,5,0,10'.  When a patient has capacity constraining characteristics the appointment will indeed only start in the 2nd slot. The workload calculations already include patients (as before).
        /// </summary>
        /// <value>
        /// The set constant capacity headers.
        /// </value>
        public string SetConstCapHeaders { get; set; }

        /// <summary>
        /// Constant Report Type: Workload cap for the throughout methods (variable time to see(earlier ActivityBasedEFH type the) and variable tts with pwl)
        /// </summary>
        /// <value>
        /// The set target throughout.
        /// </value>
        public short? SetTgtThroughout { get; set; }

        /// <summary>
        /// Constant Report Type:Number of weeks in future to train Holt-Winters model
        /// </summary>
        /// <value>
        ///   The set simple exponential forecast up to wks.
        /// </value>
        public int? SetSimpleExpFcastUpToWks { get; set; }

        /// <summary>
        /// Constant Report Type: Minumum number of weeks data to be used in Holt-Winters model
        /// </summary>
        /// <value>
        /// The set  minimum number of time series weeks.
        /// </value>
        public int? SetMinTimeSeriesWksHW { get; set; }

        /// <summary>
        /// The set planning method (different from the global planning method setting)
        /// 1 = Wait List
        /// 2 = Activity Based
        /// 3 = Demand Based
        /// </summary>
        /// <value>
        /// The set planning method.
        /// </value>
        public int SetPlanMethod { get; set; }
    }
}
