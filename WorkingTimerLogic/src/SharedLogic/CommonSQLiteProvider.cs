/*
 * Keeps the SQLite schema as CREATE TABLE statements and builds the statement lists that create a
 * new database or upgrade an existing one. GetCreateDbSchema returns the full table set for an
 * empty database. Migrate(oldVersion) returns the ALTER, CREATE, DROP and UPDATE statements for a
 * database at an earlier version, picked by version thresholds below DATABASE_VERSION. Both
 * methods share CreateOldTablesSql. They only return strings, so running them, and running them in
 * list order, is up to the caller.
 */
using System.Collections.Generic;

namespace WorkingTimer.SharedLogic
{
    public static class CommonSQLiteProvider
    {
        /// <summary>
        /// Migrate's highest threshold is 53, so Migrate(54) returns an empty list; raising this
        /// number needs a matching new block in Migrate.
        /// </summary>
        public const int DATABASE_VERSION = 54;
        /// <summary>
        /// Because of the table-level ON CONFLICT REPLACE, inserting a profile whose name and
        /// account_id match an existing row removes that row and inserts the new one, instead of
        /// failing.
        /// </summary>
        private const string CMD_CT_PROFILE = "CREATE TABLE IF NOT EXISTS profile " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "name TEXT NOT NULL, " +
                "worktime INTEGER, " +
                "break INTEGER, " +
                "time_round INTEGER, " +
                "holidays INTEGER, " +
                "cash REAL, " +
                "is_selected INTEGER, " +
                "planned_in INTEGER NOT NULL DEFAULT -1, " +
                "planned_out INTEGER NOT NULL DEFAULT -1, " +
                "work_period INTEGER NOT NULL DEFAULT 0, " +
                "week_start INTEGER NOT NULL DEFAULT 0, " +
                "workdays_flags INTEGER NOT NULL DEFAULT 0, " +
                "account_id INT8 NOT NULL DEFAULT 0, " +
                "profile_id TEXT, " + //GUID
                "currency TEXT, " +
                "overtime_fund_retention INT NOT NULL DEFAULT 1, " +
                "country TEXT, " +
                "sick_days INT NOT NULL DEFAULT 0, " +
                "profile_type INT NOT NULL DEFAULT 0, " +
                "work_hours_per_day TEXT NULL, " +
                "company_id TEXT NULL, " +
                "company_name TEXT NULL, " +
                "UNIQUE (name, account_id) ON CONFLICT REPLACE" +
            ");";

        /// <summary>
        /// No column here is unique or a foreign key, so duplicate work_day_guid values and
        /// dangling profile_id or related_wd_id values are not rejected by the database.
        /// </summary>
        private const string CMD_CT_WORK_DAYS = "CREATE TABLE IF NOT EXISTS work_days " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "profile_id INTEGER, " +
                "related_wd_id INTEGER, " +
                "created_at DATETIME DEFAULT CURRENT_TIMESTAMP, " +
                "day INTEGER, " +
                "month INTEGER, " +
                "year INTEGER, " +
                "in_time INTEGER, " +
                "out_time INTEGER, " +
                "break_time INTEGER, " +
                "over_time INTEGER, " +
                "cash REAL, " +
                "is_in_fund INTEGER, " +
                "is_paid INTEGER NOT NULL DEFAULT 1, " +
                "is_public_holiday INTEGER, " +
                "is_illness INTEGER, " +
                "is_holiday INTEGER, " +
                "use_shifts INTEGER NOT NULL DEFAULT 0, " +
                "use_finances INTEGER NOT NULL DEFAULT 1, " +
                "work_day_guid TEXT, " +
                "related_work_day_guid TEXT, " +
                "is_homeoffice INTEGER NOT NULL DEFAULT 0, " +
                "is_sick_day INTEGER NOT NULL DEFAULT 0, " +
                "is_compensatory_time_off INTEGER NOT NULL DEFAULT 0, " +
                "is_unpaid_vacation INTEGER NOT NULL DEFAULT 0, " +
                "is_training INTEGER NOT NULL DEFAULT 0, " +
                "is_holiday_force INT NOT NULL DEFAULT 0, " +
                "is_doctor_visit INT NOT NULL DEFAULT 0, " +
                "is_technical_day INT NOT NULL DEFAULT 0, " +
                "money REAL NOT NULL DEFAULT 0, " +
                "record_type INT NOT NULL DEFAULT 0, " +
                "project_id TEXT, " +
                "is_pending INTEGER NOT NULL DEFAULT 0, " +
                "use_notifications INTEGER NOT NULL DEFAULT 0, " +
                "work_request_guid TEXT, " + 
                "tags TEXT" +
            ");";

        /// <summary>
        /// A note is keyed only by profile_id and day, month and year values; nothing stops several
        /// notes on the same date.
        /// </summary>
        private const string CMD_CT_NOTES = "CREATE TABLE IF NOT EXISTS notes " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "profile_id INTEGER NOT NULL, " +
                "day INTEGER, " +
                "month INTEGER, " +
                "year INTEGER, " +
                "content TEXT" +
            ");";

        /// <summary>
        /// Holds at most one row per year, month and country_code, because a duplicate replaces the
        /// earlier row. Migrate creates this table and then drops the older holidays table.
        /// </summary>
        private const string CMD_CT_HOLIDAYS = "CREATE TABLE IF NOT EXISTS holidays2 " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "year INTEGER NOT NULL, " +
                "month INTEGER NOT NULL, " +
                "country_code TEXT NOT NULL, " +
                "holidays TEXT, " +
                "UNIQUE (year, month, country_code) ON CONFLICT REPLACE" +
            ");";

        private const string CMD_CT_FINANCES = "CREATE TABLE IF NOT EXISTS finance_models" +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "profile_id INTEGER, " +
                "money_per_hour REAL, " +
                "money_per_overtime REAL, " +
                "money_per_saturday REAL, " +
                "money_per_sunday REAL, " +
                "money_per_holiday REAL, " +
                "used_shifts INTEGER, " +
                "money_per_shifts_afternoon REAL, " +
                "money_per_shifts_night REAL" +
            ");"
        ;
        /// <summary>
        /// Both name and entity_id are unique across all accounts, so two accounts cannot keep
        /// projects with the same name.
        /// </summary>
        public const string CMD_CT_PROJECTS = "CREATE TABLE IF NOT EXISTS projects " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "account_id INT8 NOT NULL DEFAULT 0, " +
                "start_date INTEGER, " +
                "deadline INTEGER, " +
                "budget REAL, " +
                "description TEXT, " +
                "has_notify INTEGER NOT NULL DEFAULT 0," +
                "name TEXT NOT NULL UNIQUE, " +
                "is_archived INTEGER NOT NULL DEFAULT 0, " +
                "fiscal_year INTEGER NOT NULL DEFAULT 0, " +
                "entity_id TEXT NOT NULL UNIQUE" +
            ");";
        /// <summary>
        /// profile_id is TEXT here, while work_days stores an INTEGER profile_id.
        /// </summary>
        private const string CMD_CT_EVENTS = "CREATE TABLE IF NOT EXISTS events " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "profile_id TEXT, " +
                "event_id TEXT, " +
                "event_type TEXT, " +
                "timestamp INT8, " +
                "entity_id INT8, " +
                "entity_type TEXT, " +
                "data TEXT, " +
                "metadata TEXT, " +
				"is_sync_localy INTEGER NOT NULL DEFAULT 0," +
				"is_sync_on_server INTEGER NOT NULL DEFAULT 0," +
                "account_id INT8 NOT NULL DEFAULT 0" +
            ");";

        /// <summary>
        /// month and day default to 0, so a row can hold info for a whole year or a whole month.
        /// </summary>
        private const string CMD_CT_PERIOD_INFO = "CREATE TABLE IF NOT EXISTS period_info " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "profile_id INTEGER NOT NULL, " +
                "year INTEGER NOT NULL, " +
                "month INTEGER NOT NULL DEFAULT 0, " +
                "day INTEGER NOT NULL DEFAULT 0, " +
                "info TEXT NOT NULL" +
            ");";

        private const string CMD_CT_INVERSE_EVENTS = "CREATE TABLE IF NOT EXISTS inverse_events " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "event_id TEXT, " +
                "event_type TEXT, " +
                "timestamp INT8, " +
                "data TEXT, " +
                "account_id INT8 NOT NULL DEFAULT 0" +
            ");";

        /// <summary>
        /// profile_id, data_type and data are all NOT NULL, so every cache row must carry all
        /// three.
        /// </summary>
        public const string CMD_CT_DATA_CACHE = "CREATE TABLE IF NOT EXISTS data_cache " +
            "(" +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "account_id INT8 NOT NULL DEFAULT 0, " +
                "timestamp INTEGER, " +
                "last_event_id TEXT NULL, " +
                "profile_id TEXT NOT NULL, " + // guid of user profile
                "data_type TEXT NOT NULL, " +
                "data TEXT NOT NULL" +
            ");";

        /// <summary>
        /// Returns the statements that bring a database from oldVersion up to DATABASE_VERSION.
        /// Blocks are selected by threshold, so an old database gets every later block. Mind the
        /// order: the blocks for versions below 36 run after the newer ones, except the old table
        /// set, which the below-36 block places ahead of everything queued before it.
        /// </summary>
        public static List<string> Migrate(int oldVersion)
        {
            List<string> ret = new List<string>();
            // The checks use both <= and <, so "<= 53" matches the same versions as "< 54". Each
            // block covers every version below its threshold, so for example version 50 gets the
            // 53 and 52 blocks and nothing further down.
            if (oldVersion <= 53)
            {
                ret.Add("ALTER TABLE work_days ADD is_pending INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD use_notifications INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD tags TEXT");
                ret.Add("ALTER TABLE work_days ADD work_request_guid TEXT");
                ret.Add(CMD_CT_DATA_CACHE);
            }
            if (oldVersion <= 52)
            {
                ret.Add("ALTER TABLE profile ADD company_id TEXT");
                ret.Add("ALTER TABLE profile ADD company_name TEXT");
            }
            if (oldVersion <= 47)
            {
                // Dropping the table loses any projects stored under the earlier schema. Databases
                // older than 36 get the table from CreateOldTablesSql first and then recreated here.
                ret.Add("DROP TABLE projects"); //Error in initial SQL statement :(
                // Recreating the table picks up the current columns, including the unique name and
                // entity_id.
                ret.Add(CMD_CT_PROJECTS);
                ret.Add("ALTER TABLE work_days ADD project_id TEXT");
            }
            if (oldVersion < 45)
            {
                // The new holidays2 table is created before the old holidays table is dropped.
                ret.Add(CMD_CT_HOLIDAYS);
                ret.Add("DROP TABLE IF EXISTS holidays");
                ret.Add(CMD_CT_PERIOD_INFO);
            }
            if (oldVersion < 43)
                ret.Add(CMD_CT_INVERSE_EVENTS);
            // Below 36 the full table set is queued ahead of everything queued above. The ALTERs
            // that follow then run against those tables.
            if (oldVersion < 36)
            {
                // For oldVersion 30 the list starts with the eight CREATE statements, then the
                // queued blocks for 53, 52, 47, 45 and 43, then this block's ALTERs and the later
                // blocks for 33 up to 41.
                ret.InsertRange(0, CreateOldTablesSql());
                ret.Add("ALTER TABLE work_days ADD is_in_fund INTEGER NOT NULL DEFAULT 1");
                ret.Add("ALTER TABLE work_days ADD cash INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD is_paid INTEGER NOT NULL DEFAULT 1");
                ret.Add("ALTER TABLE work_days ADD is_public_holiday INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD is_illness INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD use_shifts INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD use_finances INTEGER NOT NULL DEFAULT 1");
                ret.Add("ALTER TABLE profile ADD planned_in INTEGER NOT NULL DEFAULT -1");
                ret.Add("ALTER TABLE profile ADD planned_out INTEGER NOT NULL DEFAULT -1");
                ret.Add("ALTER TABLE finance_models ADD used_shifts INTEGER");
                ret.Add("ALTER TABLE finance_models ADD money_per_shifts_afternoon REAL");
                ret.Add("ALTER TABLE finance_models ADD money_per_shifts_night REAL");
                ret.Add("ALTER TABLE profile ADD account_id INT8 NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE profile ADD profile_id TEXT");
                ret.Add("ALTER TABLE work_days ADD work_day_guid TEXT");
                ret.Add("ALTER TABLE work_days ADD related_work_day_guid TEXT");
                ret.Add("ALTER TABLE profile ADD profile_id TEXT");
                ret.Add("ALTER TABLE profile ADD currency TEXT");
                ret.Add("ALTER TABLE work_days ADD is_homeoffice INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD is_sick_day INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD is_compensatory_time_off INTEGER NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE profile ADD overtime_fund_retention INT NOT NULL DEFAULT 1");
                ret.Add("ALTER TABLE profile ADD country TEXT");
            }
            if (oldVersion < 23)
                ret.Add("UPDATE notes SET month = month + 1 WHERE month <= 6 OR year < 2017"); // Why? Notes used 0 as first month in UI - we fix it here not in source
            if (oldVersion < 33)
            {
                ret.Add("ALTER TABLE profile ADD sick_days INT NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD is_unpaid_vacation INT NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD is_training INT NOT NULL DEFAULT 0");
            }
            if (oldVersion < 34)
            {
                ret.Add("ALTER TABLE work_days ADD is_holiday_force INT NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD created_at DATETIME DEFAULT CURRENT_TIMESTAMP");
                // Only rows with month 0, year 2019 and day 5 to 11 change, and only for profiles
                // whose worktime is 0.
                ret.Add("UPDATE work_days SET is_paid = 1 WHERE month = 0 AND year = 2019 AND day >= 5 AND day <= 11 AND profile_id IN (SELECT id FROM profile WHERE worktime = 0)");
            }
            if (oldVersion < 36)
            {
                ret.Add("ALTER TABLE work_days ADD is_doctor_visit INT NOT NULL DEFAULT 0");
                ret.Add("ALTER TABLE work_days ADD is_technical_day INT NOT NULL DEFAULT 0");
            }
            if (oldVersion < 37)
                ret.Add("ALTER TABLE work_days ADD money REAL NOT NULL DEFAULT 0");
            if (oldVersion < 38)
                ret.Add("ALTER TABLE profile ADD profile_type INT NOT NULL DEFAULT 0; UPDATE profile SET profile_type = 2 WHERE worktime = 0");
            if (oldVersion < 39)
                ret.Add("ALTER TABLE profile ADD work_hours_per_day TEXT NULL");
            if (oldVersion < 40)
                ret.Add("ALTER TABLE period_info ADD day INTEGER NOT NULL DEFAULT 0");
            if (oldVersion < 41)
                ret.Add("ALTER TABLE work_days ADD record_type INT NOT NULL DEFAULT 0");
            return ret;
        }

        /// <summary>
        /// Produces ten statements: the eight shared tables plus inverse_events and data_cache.
        /// These tables already carry every column that Migrate's ALTER statements add.
        /// </summary>
        public static List<string> GetCreateDbSchema()
        {
            List<string> ret = CreateOldTablesSql();
            ret.Add(CMD_CT_INVERSE_EVENTS);
            ret.Add(CMD_CT_DATA_CACHE);
            return ret;
        }

        /// <summary>
        /// Returns just the holidays2 statement, so callers can create that one table on its own.
        /// </summary>
        public static string GetHolidays2CreatScript()
        {
            return CMD_CT_HOLIDAYS;
        }

        /// <summary>
        /// Profile comes first and work_days second, followed by notes, finance_models, projects,
        /// events, period_info and holidays2; Migrate inserts this list as a block at the front of
        /// its own list.
        /// </summary>
        private static List<string> CreateOldTablesSql()
        {
            List<string> ret = new List<string>();
            ret.Add(CMD_CT_PROFILE);
            ret.Add(CMD_CT_WORK_DAYS);
            ret.Add(CMD_CT_NOTES);
            ret.Add(CMD_CT_FINANCES);
            ret.Add(CMD_CT_PROJECTS);
            ret.Add(CMD_CT_EVENTS);
            ret.Add(CMD_CT_PERIOD_INFO);
            ret.Add(CMD_CT_HOLIDAYS);
            return ret;
        }
    }
}
