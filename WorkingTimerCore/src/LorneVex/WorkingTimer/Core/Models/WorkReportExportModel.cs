using System;
using System.Collections.Generic;
using LorneVex.WorkingTimer.Core.Enums;

namespace LorneVex.WorkingTimer.Core.Models
{
    /// <summary>
    /// Model to export Work report as PDF or XLSX. This one is split by date
    /// 
    /// </summary>
    public class WorkReportExportModel
    {
        /// <summary>
        /// Year
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Month (1..12)
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// Number of working hours worked / to work
        /// </summary>
        public int Worktime { get; set; }

        /// <summary>
        /// Profile name
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// Contains list of workDays in given month, key is string represantion of separated date - "10-15-2018"
        /// </summary>
        public Dictionary<String, WorkDayGroupModel> WorkDays { get; set; }
        /// <summary>
        /// Weekend mode (mon-fri, mon-sat, mon-sun)
        /// </summary>
        public LorneVex.WorkingTimer.Core.Enums.WeekendMode WeekendMode { get; set; }

        /// <summary>
        /// Wage as String, eq: $10/hr
        /// </summary>
        public string Wage { get; set; }
    }
}
