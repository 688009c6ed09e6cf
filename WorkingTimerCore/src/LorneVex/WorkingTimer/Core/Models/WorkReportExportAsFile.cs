namespace LorneVex.WorkingTimer.Core.Models
{
    /// <summary>
    /// Used when exporting and sending via email (Nov. 2018)
    /// !!! If the object is changed on Frontend, the changes need to be
    /// !!! done in Backend also
    /// </summary>
    public class WorkReportExportAsFile : WorkReportExportModel
    {
        /// <summary>
        /// Device Info
        /// </summary>
        public DeviceInfoModel DeviceInfo { get; set; }

        /// <summary>
        /// Format of report, pdf or xlsx
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Custom note in the report
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Email address of the report recipient
        /// </summary>
        public string Recipient { get; set; }
    }

}
