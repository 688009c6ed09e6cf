/*
 * Backs up and restores the app's profiles, work days, notes, finance models, period info and
 * projects as files in a "workingTimer" folder under a storage root chosen by a directory index.
 * Export reads every store and writes one JSON file, or a legacy sectioned CSV file that can also
 * be emailed. Import reads the JSON file first and falls back to the CSV file when that fails. A
 * successful import writes the records back inside one database transaction, giving each record a
 * new id and pointing child records at the new ids of their profiles. Automatic backups use their
 * own file names, so a manual export does not overwrite them, and they can restore data when no
 * profile is left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.Core.Models;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using Profile = WorkingTimer.SharedObjects.Models.Profile;
using Note = WorkingTimer.SharedObjects.Models.Note;
using FinanceModel = WorkingTimer.SharedObjects.Models.FinanceModel;

namespace WorkingTimer.SharedLogic.Logic {
    public class DataManager {

        #region ATTRIBUTES

        private const string TAG        = "DATA MANAGER";
        /// <summary>
        /// Legacy CSV backup names for manual and automatic exports; ImportCSV still reads them as
        /// a fallback.
        /// </summary>
        private const string EX_FILE    = "data_export.csv";
        private const string EX_FILE_AUTO = "data_export_auto.csv";
        /// <summary>
        /// JSON backup names; the automatic one is also the file whose creation time
        /// GetAutomaticBackupFileCreationDate reports.
        /// </summary>
        private const string EX_FILE_JSON = "data_export.json";
        private const string EX_FILE_AUTO_JSON = "data_export_auto.json";

        #region migration from notes to project, v.2.2.0 
        /// <summary>
        /// Section numbers of the CSV format: a line holding "#" followed by one of these switches
        /// the parser to that record type, and ExportCSV writes the same markers.
        /// </summary>
        private const int LOAD_PROFILE   = 0;
        private const int LOAD_WORK_DAY  = 1;
        private const int LOAD_NOTE      = 2;
        private const int LOAD_FINANCES  = 3;
        private const int LOAD_PROJECTS  = 4;
        #endregion

        /// <summary>
        /// Import results: OK, a file that could not be read or parsed, or no backup file at all.
        /// </summary>
        public const int IMPORT_STATUS_OK       = 0;
        public const int IMPORT_STATUS_ERROR    = 1;
        public const int IMPORT_STATUS_ERROR_FILE = 2;

        /// <summary>
        /// Export results: OK, or a failure while serializing or writing the file.
        /// </summary>
        public const int EXPORT_STATUS_OK       = 0;
        public const int EXPORT_STATUS_ERROR    = 1;

        private readonly IProfileStore _dsProfile;
        private readonly IWorkDaysStore _dsWorkDays;
        private readonly INotesStore _dsNotes;
        private readonly IFinanceModelsStore _dsFinances;
        private readonly IProjectStore _dsProjects;
        private readonly IStorageInfo _storageInfo;
        private readonly IEmailSender _emailSender;
        private readonly ISQLite _sqlLite;
        private readonly IAnalytics _analytics;
        private readonly IPeriodInfoStore _periodInfoStore;

        #endregion

        #region CONSTRUCTION

        public DataManager(ISQLite sqlLite, IAnalytics analytics,
                           IProfileStore profileStore,
                           IWorkDaysStore workDayStore,
                           INotesStore noteStore,
                           IFinanceModelsStore financeStore,
                           IProjectStore projectStore,
                           IEmailSender emailSender,
                           IStorageInfo storageInfo,
                           IPeriodInfoStore periodInfoStore) {
            this._sqlLite = sqlLite;
            this._analytics = analytics;
            this._dsProfile = profileStore;
            this._dsWorkDays = workDayStore;
            this._dsNotes = noteStore;
            this._dsFinances = financeStore;
            this._dsProjects = projectStore;
            this._storageInfo = storageInfo;
            this._emailSender = emailSender;
            this._periodInfoStore = periodInfoStore;
        }

        #endregion

        /// <summary>
        /// Returns the creation time of the automatic JSON backup, or null if the file is missing
        /// or its info cannot be read. The folder is resolved before the try, so errors while
        /// creating it still throw.
        /// </summary>
        public DateTime? GetAutomaticBackupFileCreationDate(int directory = 0) {
            var autoFilePath = Path.Combine(this.GetFolderPath(true, directory), EX_FILE_AUTO_JSON);
            
            try {
                if (File.Exists(autoFilePath)) {
                    FileInfo fileInfo = new FileInfo(autoFilePath);
                    return fileInfo.CreationTime;
                }
            } catch {
                return default(DateTime?);
            }

            return default(DateTime?);
        }

        /// <summary>
        /// Reads and deserializes the manual or automatic JSON backup. A missing file gives
        /// ERROR_FILE without tracking anything, while read or parse errors are tracked and give
        /// ERROR with null data.
        /// </summary>
        private (int status, BackupData data) ImportJSON(bool isAutomatic = false, int directory = 0) {
            string filePath = Path.Combine(this.GetFolderPath(true, directory), isAutomatic ? EX_FILE_AUTO_JSON : EX_FILE_JSON);

            if (!File.Exists(filePath)) {
                return (status : IMPORT_STATUS_ERROR_FILE, data: null);
            }

            try {
                var content = File.ReadAllText(filePath);
                var rData = JsonConvert.DeserializeObject<BackupData>(content);
                return (status : IMPORT_STATUS_OK, data: rData);
            } catch (Exception exc) {
                this._analytics.TrackException(exc);
            }

            return (status : IMPORT_STATUS_ERROR, data: null);
        }

        /// <summary>
        /// Parses the legacy CSV backup line by line as a small state machine that starts in the
        /// profile section, so records before any marker are read as profiles.
        /// </summary>
        [Obsolete]
        private (int status, BackupData data) ImportCSV(bool isAutomatic = false) {
            string filePath = this.GetFolderPath(true) + "/" + (isAutomatic ? EX_FILE_AUTO : EX_FILE);

            if (!File.Exists(filePath)) {
                return (status : IMPORT_STATUS_ERROR_FILE, data: null);
            }

            var data = new BackupData();

            try {
                string[] lines = File.ReadAllLines(filePath);
                int loaderState = LOAD_PROFILE;

                foreach (string line in lines) {
                    // Marker lines only change the section and are never parsed as records; lines
                    // under the projects marker match no case below and add nothing.
                    if (line.Equals("#" + LOAD_PROFILE.ToString()))             { loaderState = LOAD_PROFILE; }
                    else if (line.Equals("#" + LOAD_WORK_DAY.ToString()))       { loaderState = LOAD_WORK_DAY; }
                    else if (line.Equals("#" + LOAD_NOTE.ToString()))           { loaderState = LOAD_NOTE; }
                    else if (line.Equals("#" + LOAD_FINANCES.ToString()))       { loaderState = LOAD_FINANCES; }
                    else if (line.Equals("#" + LOAD_PROJECTS.ToString()))       { loaderState = LOAD_PROJECTS; }
                    else {
                        // The profile and work-day parsers catch their own errors and return
                        // partly filled objects, while the note and finance parsers throw, which
                        // ends the whole import with ERROR.
                        switch (loaderState) {
                        case LOAD_PROFILE:
                            data.Profiles.Add(this.CSVLine2Profile(line));
                            break;

                        case LOAD_WORK_DAY:
                            data.WorkDays.Add(this.CSVLine2WorkDay(line));
                            break;

                        case LOAD_NOTE:
                            data.Notes.Add(this.CSVLine2Note(line));
                            break;

                        case LOAD_FINANCES:
                            data.FinanceModels.Add(this.CSVLine2FinanceModel(line));
                            break;
                        }
                    }
                }

                //remove placeholders manually from old backups
                data.WorkDays = data.WorkDays.Where(d => !d.IsPlaceholder).ToList();

            } catch (Exception exc) {
                this._analytics.TrackException(exc);
                return (status : IMPORT_STATUS_ERROR, data: null);
            }
            return (status : DataManager.IMPORT_STATUS_OK, data: data);
        }

        /// <summary>
        /// Restores the automatic backup only when the profile store is empty, adding to the
        /// database without deleting anything first. Returns true only for an OK import, and false
        /// when profiles exist, the file is missing or unreadable, or an exception is thrown.
        /// </summary>
        public async Task<bool> TryResoreAutomaticBackupOnDataWipe(int directory = 0) {
            try {

                var loadedProfiles = await this._dsProfile.GetAllProfiles();
                if (loadedProfiles.Count > 0) {
                    return false;
                }

                this._analytics.TrackEvent("restore_on_wipe", "restore", "start");

                var status = await this.Import(false, true, directory);

                return (status == IMPORT_STATUS_OK);

            } catch (Exception exc) {
                this._analytics.TrackEvent("restore_on_wipe", "restore", "error");
                this._analytics.TrackException(exc);
            } finally {
                this._analytics.TrackEvent("restore_on_wipe", "restore", "success");
            }

            return false;
        }

        /// <summary>
        /// Loads the backup data and replays it into the stores; returns the failing status if
        /// loading fails, and OK once the transaction call has completed.
        /// </summary>
        public async Task<int> Import(bool deleteOld, bool isAutomatic = false, int directory = 0) {
            var (status, data) = ImportJSON(isAutomatic, directory);
            // Whenever JSON loading fails, for any reason, the CSV result replaces it, so the
            // status returned then is the CSV one.
            if (status != IMPORT_STATUS_OK) {
                (status, data) = ImportCSV(isAutomatic);
            }

            if (status != IMPORT_STATUS_OK) {
                return status;
            }

            // Stores that take conn write through the same transaction connection; the project
            // store calls do not take it.
            await this._sqlLite.GetAsyncDB().RunInTransactionWithWaiting(async (conn) => {
                if (deleteOld) {
                    this._dsProfile.DeleteAllProfiles(conn);
                    await this._dsWorkDays.DeleteAllWorkDays(conn);
                    await this._dsNotes.DeleteAllNotes(conn);
                    await this._dsFinances.DeleteAllModels(conn);
                    // A failure while deleting projects is only tracked, so the import carries on
                    // with the other stores.
                    try {
                        await this._dsProjects.DeleteAllProjects();
                    } catch (Exception exc) {
                        this._analytics.TrackException(exc);
                    }
                }

                // Maps each profile id from the backup to the id it has after saving; two backup
                // profiles with the same id make Add throw.
                var profileIdMap = new Dictionary<long, long>();
                foreach (var profile in data.Profiles) {
                    var oldId = profile.Id;
                    // Resetting Id to 0 before saving lets the store assign a new one, and the
                    // value read back after SetProfile is what the map records.
                    profile.Id = 0;
                    await this._dsProfile.SetProfile(profile, isForce: true, connection: conn);
                    profileIdMap.Add(oldId, profile.Id);
                }

                // Example: if backup profile 7 is saved as 3, a work day with ProfileId 7 is
                // stored with ProfileId 3 and a new id; work days whose profile is not in the
                // backup are skipped, and notes, finance models and period info follow the same
                // rule.
                foreach (var wd in data.WorkDays) {
                    if (profileIdMap.ContainsKey(wd.ProfileId)) {
                        wd.ProfileId = profileIdMap[wd.ProfileId];
                        wd.Id = 0;
                        await this._dsWorkDays.SetWorkDay(wd, isForce: true, connection: conn);
                    }
                }

                foreach (var note in data.Notes) {
                    if (profileIdMap.ContainsKey(note.ProfileId)) {
                        note.ProfileId = profileIdMap[note.ProfileId];
                        note.Id = 0;
                        await this._dsNotes.SetNote(note, isForce: true, connection: conn);
                    }
                }

                foreach (var model in data.FinanceModels) {
                    if (profileIdMap.ContainsKey(model.ProfileId)) {
                        model.ProfileId = profileIdMap[model.ProfileId];
                        model.Id = 0;
                        await this._dsFinances.SetFinanceModel(model, isForce: true, connection: conn);
                    }
                }

                // Projects are written as they are, with neither their id nor any profile link
                // remapped.
                foreach (var proj in data.Projects) {
                    await this._dsProjects.SetProject(proj, isImport: true);
                }

                foreach (var periodInfo in data.PeriodInfo) {
                    if (profileIdMap.ContainsKey(periodInfo.ProfileId)) {
                        periodInfo.ProfileId = profileIdMap[periodInfo.ProfileId];
                        periodInfo.Id = 0;
                        await this._periodInfoStore.Set(periodInfo, conn: conn);
                    }
                }
            }, this._analytics);

            return IMPORT_STATUS_OK;
        }

        /// <summary>
        /// Writes all stores to the manual or automatic JSON file. Store reads happen before the
        /// try, so their exceptions reach the caller, while serialize and write errors are tracked
        /// and give EXPORT_STATUS_ERROR.
        /// </summary>
        public async Task<int> ExportJSON(bool isAutomatic = false, int directory = 0) {

            string folder = this.GetFolderPath(useWTFolder: true, directory: directory);

            string filePath = null;
            if (isAutomatic) {
                filePath = Path.Combine(folder, EX_FILE_AUTO_JSON);
            } else {
                filePath = Path.Combine(folder, EX_FILE_JSON);
            }

            var profiles = (await this._dsProfile.GetAllProfiles()).ToList();
            var profileIds = profiles.Select(p => p.Id).ToList();
            // Only work days are filtered: placeholders and days whose profile no longer exists
            // are left out. Notes, finance models and period info go out unfiltered, and Import
            // later skips those without a matching profile.
            var backupData = new BackupData() {
                Profiles = profiles,
                WorkDays = (await this._dsWorkDays.GetAllWorkDays()).Where(w => !w.IsPlaceholder && profileIds.Contains(w.ProfileId)).ToList(),
                Notes = (await this._dsNotes.GetAllNotes()).ToList(),
                FinanceModels = (await this._dsFinances.GetAllModels()).ToList(),
                PeriodInfo = (await this._periodInfoStore.GetAll()),
                Projects = (await this._dsProjects.GetProjects()).ToList(),
            };

            try {
                string output = JsonConvert.SerializeObject(backupData);
                File.WriteAllText(filePath, output);
            } catch (Exception exc) {
                this._analytics.TrackException(exc);
                return EXPORT_STATUS_ERROR;
            }

            return EXPORT_STATUS_OK;
        }

        /// <summary>
        /// Writes the legacy CSV layout with sections #0 to #3 and, unless isLocale is true, emails
        /// the file after a successful write; projects and period info are not written.
        /// </summary>
        [Obsolete]
        public async Task<int> ExportCSV(bool isLocale, bool isAutomatic = false) {

            string folder = this.GetFolderPath(true);
            string filePath = null;
            if (isAutomatic) {
                filePath = Path.Combine(folder, EX_FILE_AUTO);
            } else {
                filePath = Path.Combine(folder, EX_FILE);
            }

            StringBuilder sBuilder = new StringBuilder();

            sBuilder.Append("#" + LOAD_PROFILE);       sBuilder.Append("\n");

            foreach (var profile in await this._dsProfile.GetAllProfiles()) {
                sBuilder.Append(profile.ToCSVString());
            }

            sBuilder.Append("#" + LOAD_WORK_DAY); sBuilder.Append("\n");

            // Placeholder days are left out, matching the filter ImportCSV applies when reading
            // older files.
            foreach (var workDay in (await this._dsWorkDays.GetAllWorkDays()).Where(w => !w.IsPlaceholder)) {
                sBuilder.Append(workDay.ToCSVString());
            }

            
            sBuilder.Append("#" + LOAD_NOTE);   sBuilder.Append("\n");

            foreach (var model in await this._dsNotes.GetAllNotes()) {
                sBuilder.Append(model.ToCSVString());
            }
            

            sBuilder.Append("#" + LOAD_FINANCES);   sBuilder.Append("\n");

            foreach (var model in await this._dsFinances.GetAllModels()) {
                sBuilder.Append(model.ToCSVString());
            }

            try {
                File.WriteAllText(filePath, sBuilder.ToString());
            } catch (Exception exc) {
                this._analytics.TrackException(exc);
                return EXPORT_STATUS_ERROR;
            }

            // A failed write has already returned above, so no email is sent for it.
            if (!isLocale) {
                this._emailSender.SendEmailWithFile(filePath);
            }

            return EXPORT_STATUS_OK;
        }

        /// <summary>
        /// Resolves the storage root for the given directory index, optionally under a workingTimer
        /// subfolder, and creates the folder when it is missing, so callers that only read can
        /// still create it.
        /// </summary>
        private string GetFolderPath(bool useWTFolder = true, int directory = 0) {
            //we'll create or own folder
            string docFolder = this._storageInfo.GetFileStorageRoot(directory);
            string folder = useWTFolder ? Path.Combine(docFolder, "workingTimer") : docFolder;

            if (!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// Maps comma-separated fields by position. Fields 8 to 14 are optional with defaults, so a
        /// 9-field line sets PlannedIn from field 8 and PlannedOut to -1. A parse error is tracked
        /// and the profile comes back with only the fields set before it.
        /// </summary>
        private Profile CSVLine2Profile(string line) {
            string[] elements = line.Split(',');
            Profile profile = new Profile();

            try {
                profile.Id                  = long.Parse(elements[0]);
                profile.Name                = elements[1];
                profile.Worktime            = long.Parse(elements[2]);
                profile.BreakTime           = long.Parse(elements[3]);
                profile.TimeRound           = long.Parse(elements[4]);
                // Commas are turned into dots before parsing with the invariant culture, so the
                // value reads the same whatever the device culture is.
                profile.CashPerHour         = double.Parse(elements[5].Replace(',', '.'), CultureInfo.InvariantCulture);
                profile.Holidays            = long.Parse(elements[6]);
                profile.IsSelected          = bool.Parse(elements[7]);
                profile.PlannedIn           = elements.Length > 8 ? int.Parse(elements[8]) : -1;
                profile.PlannedOut          = elements.Length > 9 ? int.Parse(elements[9]) : -1;
                profile.WorkPeriod          = elements.Length > 10 ? int.Parse(elements[10]) : (int)Core.Enums.WorkPeriod.Daily;
                profile.WeekStartDay        = elements.Length > 11 ? int.Parse(elements[11]) : (int)DayOfWeek.Monday;
                profile.WorkDaysFlags       = (Core.Enums.WorkDayFlags)(elements.Length > 12 ? int.Parse(elements[12]) : (int)Core.Enums.WorkDayFlags.All);
                profile.OvertimeFundRetention = elements.Length > 13 ? int.Parse(elements[13]) : 1;
                profile.SickDays            = elements.Length > 14 ? int.Parse(elements[14]) : 0;
            } catch (Exception exc) {
                this._analytics.TrackException(exc);
            }

            return profile;
        }

        /// <summary>
        /// Fields 0 to 12 and 14 to 16 are read by position; fields 10 and 13 are not used. Fields
        /// 14 to 16 may be blank, meaning false, and fields from 17 on are optional and false when
        /// absent. Errors are tracked and the partly filled day is returned.
        /// </summary>
        private WorkDay CSVLine2WorkDay(string line) {
            string[] elements = line.Split(',');
            WorkDay workDay = new WorkDay();
            try {
                workDay.Id          = long.Parse(elements[0]);
                workDay.ProfileId   = long.Parse(elements[1]);
                workDay.RelatedWdId = long.Parse(elements[2]);
                workDay.Day         = int.Parse(elements[3]);
                workDay.Month       = int.Parse(elements[4]);
                workDay.Year        = int.Parse(elements[5]);
                workDay.InTime      = long.Parse(elements[6]);
                workDay.OutTime     = long.Parse(elements[7]);
                workDay.BrkTime     = long.Parse(elements[8]);
                workDay.Hours       = int.Parse(elements[9]);
                //old CashRegular (s. 10)
                workDay.IsVacation  = bool.Parse(elements[11]);
                double cashPerHour = 0;
                // TryParse leaves CashPerHour at 0 when the field is not a number.
                double.TryParse(elements[12], NumberStyles.Float, CultureInfo.InvariantCulture, out cashPerHour);
                workDay.CashPerHour = cashPerHour;
                workDay.IsDayPaid    = !string.IsNullOrWhiteSpace(elements[14]) ? bool.Parse(elements[14]) : false;
                workDay.IsHoliday        = !string.IsNullOrWhiteSpace(elements[15]) ? bool.Parse(elements[15]) : false;
                workDay.IsIllness    = !string.IsNullOrWhiteSpace(elements[16]) ? bool.Parse(elements[16]) : false;

                workDay.UseFinances = elements.Length > 17 && bool.Parse(elements[17]);
                workDay.UseShifts = elements.Length > 18 && bool.Parse(elements[18]);

                workDay.IsHomeoffice = elements.Length > 19 && bool.Parse(elements[19]);
                workDay.IsSickDay    = elements.Length > 20 && bool.Parse(elements[20]);
                workDay.IsCompensatoryTimeOff = elements.Length > 21 && bool.Parse(elements[21]);
                workDay.IsUnpaidVacation = elements.Length > 22 && bool.Parse(elements[22]);
                workDay.IsTraining = elements.Length > 23 && bool.Parse(elements[23]);
                workDay.IsHolidayForce = elements.Length > 24 && bool.Parse(elements[24]);
            } catch (Exception exc) {
                this._analytics.TrackException(exc);
            }
            return workDay;
        }

        /// <summary>
        /// Reads the first six fields, with Content taken from field 5 alone; parse or index errors
        /// are not caught here and reach ImportCSV.
        /// </summary>
        private Note CSVLine2Note(string line) {
            Note note = new Note();
            string[] elements = line.Split(',');

            note.Id = long.Parse(elements[0]);
            note.ProfileId = long.Parse(elements[1]);
            note.Day = int.Parse(elements[2]);
            note.Month = int.Parse(elements[3]);
            note.Year = int.Parse(elements[4]);
            note.Content = elements[5];

            return note;
        }

        /// <summary>
        /// Ten fields are required. UseShifts is true only when field 7 parses to 1, and any parse
        /// error throws to ImportCSV.
        /// </summary>
        private FinanceModel CSVLine2FinanceModel(string line) {
            FinanceModel financeModel = new FinanceModel();
            string[] elements = line.Split(',');

            financeModel.Id = long.Parse(elements[0]);
            financeModel.ProfileId = long.Parse(elements[1]);
            // The same comma-to-dot swap and invariant culture as CashPerHour apply here.
            financeModel.Regular = decimal.Parse(elements[2].Replace(',', '.'), CultureInfo.InvariantCulture);
            financeModel.OverTime = decimal.Parse(elements[3].Replace(',', '.'), CultureInfo.InvariantCulture);
            financeModel.Saturday = decimal.Parse(elements[4].Replace(',', '.'), CultureInfo.InvariantCulture);
            financeModel.Sunday = decimal.Parse(elements[5].Replace(',', '.'), CultureInfo.InvariantCulture);
            financeModel.Holiday = decimal.Parse(elements[6].Replace(',', '.'), CultureInfo.InvariantCulture);

            financeModel.UseShifts = int.Parse(elements[7]) == 1;
            financeModel.ShiftAfternoon = decimal.Parse(elements[8].Replace(',', '.'), CultureInfo.InvariantCulture);
            financeModel.ShiftNight = decimal.Parse(elements[9].Replace(',', '.'), CultureInfo.InvariantCulture);

            return financeModel;
        }
    }
}
