/*
 * Central string constants for the local SQLite schema: table names at the top, column names
 * shared by several tables, and one nested class per table holding that table's column names. The
 * model classes pass these constants to the sqlite-net Table and Column attributes, so each string
 * is the actual name in the database file. Changing a value makes the mapping point at a different
 * table or column than the one existing local databases hold. Some nested classes also expose a
 * COLUMNS array that lists their names in a fixed order.
 */
namespace WorkingTimerApp.Core
{
    /// <summary>
    /// Every member is a const string or a static readonly array. Const values are compiled into
    /// their callers.
    /// </summary>
    public static class DbNames
    {
        /// <summary>
        /// Each TABLE_ value is repeated as TableName in the matching nested class. The two copies
        /// are separate literals, so a rename has to change both to keep them equal.
        /// </summary>
        public const string TABLE_COMMANDS = "commands";
        public const string TABLE_COMPANIES = "companies";
        /// <summary>
        /// Shared column names. CommandDbModel, Company, Employee and ProjectDbModel take their id
        /// and related columns from these instead of from the per-table constants, which carry the
        /// same text.
        /// </summary>
        public const string COLUMN_ID_NAME = "id";
        public const string COLUMN_ACCOUNT_ID = "account_id";
        public const string COLUMN_TIMESTAMP = "timestamp";
        public const string COLUMN_ENTITY_ID = "entity_id";
        public const string TABLE_DATA_CACHE = "data_cache";
        public const string TABLE_EMPLOYEES = "employees";
        public const string TABLE_EVENTS = "events";
        public const string TABLE_FINANCES = "finance_models";
        /// <summary>
        /// The stored name is holidays2; Holidays.TableName repeats the same literal.
        /// </summary>
        public const string TABLE_HOLIDAYS = "holidays2";
        public const string TABLE_INVERSE_EVENTS = "inverse_events";
        public const string TABLE_NOTES = "notes";
        public const string TABLE_PERIOD_INFO = "period_info";
        public const string TABLE_PROFILE = "profile";
        public const string TABLE_PROJECTS = "projects";
        public const string TABLE_REQUESTS = "requests";
        public const string TABLE_WORK_DAYS = "work_days";

        /// <summary>
        /// Columns of the data cache table, mapped by DataCacheItem. data holds the JSON text and
        /// timestamp holds milliseconds since the Unix epoch.
        /// </summary>
        public static class DataCache
        {
            public const string TableName = "data_cache";
            public const string id = "id";
            public const string profile_id = "profile_id";
            public const string account_id = "account_id";
            public const string last_event_id = "last_event_id";
            public const string timestamp = "timestamp";
            public const string data_type = "data_type";
            public const string data = "data";

            /// <summary>
            /// Seven names in declaration order. Any code that pairs values with these names by
            /// index depends on this order.
            /// </summary>
            public static readonly string[] COLUMNS =
            {
                id,
                profile_id,
                account_id,
                last_event_id,
                timestamp,
                data_type,
                data
            };
        }

        /// <summary>
        /// Columns of the events table: event id and type, the entity it concerns and that entity's
        /// type, data and metadata payloads, an account, and two flags, is_sync_localy and
        /// is_sync_on_server.
        /// </summary>
        public static class Events
        {
            public const string TableName = "events";
            public const string id = "id";
            public const string profile_id = "profile_id";
            public const string event_id = "event_id";
            public const string event_type = "event_type";
            public const string timestamp = "timestamp";
            public const string entity_id = "entity_id";
            public const string entity_type = "entity_type";
            public const string data = "data";
            public const string metadata = "metadata";
            public const string is_sync_localy = "is_sync_localy";
            public const string is_sync_on_server = "is_sync_on_server";
            public const string account_id = "account_id";

            /// <summary>
            /// Twelve names, in the same order as declared above.
            /// </summary>
            public static readonly string[] COLUMNS =
            {
                id,
                profile_id,
                event_id,
                event_type,
                timestamp,
                entity_id,
                entity_type,
                data,
                metadata,
                is_sync_localy,
                is_sync_on_server,
                account_id
            };
        }

        /// <summary>
        /// Column names for per-profile money settings keyed by profile_id: hourly, overtime,
        /// Saturday, Sunday and holiday amounts, two shift amounts, plus used_shifts.
        /// </summary>
        public static class FinanceModels
        {
            public const string TableName = "finance_models";
            public const string id = "id";
            public const string profile_id = "profile_id";
            public const string money_per_hour = "money_per_hour";
            public const string money_per_overtime = "money_per_overtime";
            public const string money_per_saturday = "money_per_saturday";
            public const string money_per_sunday = "money_per_sunday";
            public const string money_per_holiday = "money_per_holiday";
            public const string used_shifts = "used_shifts";
            public const string money_per_shifts_afternoon = "money_per_shifts_afternoon";
            public const string money_per_shifts_night = "money_per_shifts_night";

            /// <summary>
            /// Ten names in declaration order.
            /// </summary>
            public static readonly string[] COLUMNS =
            {
                id,
                profile_id,
                money_per_hour,
                money_per_overtime,
                money_per_saturday,
                money_per_sunday,
                money_per_holiday,
                used_shifts,
                money_per_shifts_afternoon,
                money_per_shifts_night
            };
        }

        /// <summary>
        /// A note is keyed by profile and by separate day, month and year columns rather than one
        /// date column.
        /// </summary>
        public static class Notes
        {
            public const string TableName = "notes";
            public const string id = "id";
            public const string profile_id = "profile_id";
            public const string day = "day";
            public const string month = "month";
            public const string year = "year";
            public const string content = "content";

            public static readonly string[] COLUMNS =
            {
                id,
                profile_id,
                day,
                month,
                year,
                content
            };
        }

        /// <summary>
        /// Period info rows also split the date into year, month and day. The COLUMNS array below
        /// keeps the order year, month, info, day, so info sits between the date parts.
        /// </summary>
        public static class PeriodInfo
        {
            public const string TableName = "period_info";
            public const string id = "id";
            public const string profile_id = "profile_id";
            public const string year = "year";
            public const string month = "month";
            public const string info = "info";
            public const string day = "day";

            public static readonly string[] COLUMNS =
            {
                id,
                profile_id,
                year,
                month,
                info,
                day
            };
        }

        /// <summary>
        /// Project column names. ProjectDbModel stores start_date and deadline as nullable long
        /// values and fiscal_year as an int.
        /// </summary>
        public static class Projects
        {
            public const string TableName = "projects";
            public const string id = "id";
            public const string name = "name";
            public const string account_id = "account_id";
            public const string start_date = "start_date";
            public const string deadline = "deadline";
            public const string budget = "budget";
            public const string description = "description";
            public const string has_notify = "has_notify";
            public const string is_archived = "is_archived";
            public const string fiscal_year = "fiscal_year";
            public const string entity_id = "entity_id";
            public const string work_hours_per_day = "work_hours_per_day";

            /// <summary>
            /// Eleven names, in the order they are declared.
            /// </summary>
            public static readonly string[] COLUMNS =
            {
                id,
                name,
                account_id,
                start_date,
                deadline,
                budget,
                description,
                has_notify,
                is_archived,
                fiscal_year,
                entity_id
            };
        }

        /// <summary>
        /// Request column names: the sender as text and as an id, the receiver as an id and a name,
        /// a state and a type, a read flag, a history, and the company it belongs to.
        /// </summary>
        public static class Requests
        {
            public const string TableName = "requests";
            public const string id = "id";
            public const string account_id = "account_id";
            public const string created_at = "created_at";
            public const string sender = "sender";
            public const string is_read = "is_read";
            public const string entity_id = "entity_id";
            public const string sender_id = "sender_id";
            public const string state = "state";
            public const string type = "type";
            public const string receiver_id = "receiver_id";
            public const string receiver_name = "receiver_name";
            public const string history = "history";
            public const string company_id = "company_id";

            /// <summary>
            /// Thirteen names in declaration order.
            /// </summary>
            public static readonly string[] COLUMNS =
            {
                id,
                account_id,
                created_at,
                sender,
                is_read,
                entity_id,
                sender_id,
                state,
                type,
                receiver_id,
                receiver_name,
                history,
                company_id
            };
        }

        /// <summary>
        /// The widest table. Each work day row holds a split date; in, out, break and over times;
        /// many is_ flags for kinds of day; money and cash columns; a link to a related day both by
        /// id and by guid; a project id; and a work request guid.
        /// </summary>
        public static class WorkDays
        {
            public const string TableName = "work_days";
            public const string id = "id";
            public const string profile_id = "profile_id";
            public const string related_wd_id = "related_wd_id";
            public const string day = "day";
            public const string month = "month";
            public const string year = "year";
            public const string in_time = "in_time";
            public const string out_time = "out_time";
            public const string break_time = "break_time";
            public const string over_time = "over_time";
            public const string is_holiday = "is_holiday";
            public const string is_in_fund = "is_in_fund";
            public const string cash = "cash";
            public const string is_paid = "is_paid";
            public const string is_public_holiday = "is_public_holiday";
            public const string is_illness = "is_illness";
            public const string use_finances = "use_finances";
            public const string use_shifts = "use_shifts";
            public const string work_day_guid = "work_day_guid";
            public const string related_work_day_guid = "related_work_day_guid";
            public const string is_homeoffice = "is_homeoffice";
            public const string is_sick_day = "is_sick_day";
            public const string is_compensatory_time_off = "is_compensatory_time_off";
            public const string is_unpaid_vacation = "is_unpaid_vacation";
            public const string is_training = "is_training";
            public const string is_holiday_force = "is_holiday_force";
            public const string is_doctor_visit = "is_doctor_visit";
            public const string is_technical_day = "is_technical_day";
            public const string record_type = "record_type";
            public const string money = "money";
            public const string project_id = "project_id";
            public const string is_pending = "is_pending";
            public const string tags = "tags";
            public const string use_notifications = "use_notifications";
            public const string work_request_guid = "work_request_guid";

            /// <summary>
            /// All 35 declared names, but not in declaration order: money comes before record_type,
            /// and use_notifications comes before tags. Anything that pairs values by index must
            /// follow this array, not the field list.
            /// </summary>
            public static readonly string[] COLUMNS =
            {
                id,
                profile_id,
                related_wd_id,
                day,
                month,
                year,
                in_time,
                out_time,
                break_time,
                over_time,
                is_holiday,
                is_in_fund,
                cash,
                is_paid,
                is_public_holiday,
                is_illness,
                use_finances,
                use_shifts,
                work_day_guid,
                related_work_day_guid,
                is_homeoffice,
                is_sick_day,
                is_compensatory_time_off,
                is_unpaid_vacation,
                is_training,
                is_holiday_force,
                is_doctor_visit,
                is_technical_day,
                money,
                record_type,
                project_id,
                is_pending,
                use_notifications,
                tags,
                work_request_guid
            };
        }

        /// <summary>
        /// Column names for the commands table, mapped by CommandDbModel. That model takes id,
        /// account_id and timestamp from the shared COLUMN_ constants, which hold the same text as
        /// the ones here.
        /// </summary>
        public static class Commands
        {
            public const string TableName = "commands";
            public const string id = "id";
            public const string account_id = "account_id";
            public const string timestamp = "timestamp";
            public const string command_type = "command_type";
            public const string data = "data";
        }

        /// <summary>
        /// Company column names. Company maps each of them and draws id, account_id, timestamp and
        /// entity_id from the shared constants.
        /// </summary>
        public static class Companies
        {
            public const string TableName = "companies";
            public const string id = "id";
            public const string name = "name";
            public const string email = "email";
            public const string country = "country";
            public const string city = "city";
            public const string ic = "ic";
            public const string street = "street";
            public const string street2 = "street2";
            public const string zip = "zip";
            public const string vat = "vat";
            public const string phone = "phone";
            public const string timestamp = "timestamp";
            public const string account_id = "account_id";
            public const string entity_id = "entity_id";
        }

        /// <summary>
        /// Employee column names. The Employee model maps every one except position.
        /// </summary>
        public static class Employees
        {
            public const string TableName = "employees";
            public const string id = "id";
            public const string first_name = "first_name";
            public const string last_name = "last_name";
            public const string email = "email";
            public const string company_id = "company_id";
            public const string account_id = "account_id";
            public const string timestamp = "timestamp";
            public const string is_confirmed = "is_confirmed";
            public const string entity_id = "entity_id";
            public const string position = "position";
            public const string profile_id = "profile_id";
        }

        /// <summary>
        /// The countryCode member holds the snake_case text country_code, so the member name and
        /// the column name differ.
        /// </summary>
        public static class Holidays
        {
            public const string TableName = "holidays2";
            public const string id = "id";
            public const string month = "month";
            public const string year = "year";
            public const string countryCode = "country_code";
            public const string holidays = "holidays";
        }

        /// <summary>
        /// Columns for InverseEventDbModel. data holds the JSON text that the model serializes from
        /// its Data object.
        /// </summary>
        public static class InverseEvents
        {
            public const string TableName = "inverse_events";
            public const string id = "id";
            public const string event_id = "event_id";
            public const string event_type = "event_type";
            public const string timestamp = "timestamp";
            public const string data = "data";
            public const string account_id = "account_id";
        }

        /// <summary>
        /// Profile settings columns: work time, break, rounding, planned in and out, work period,
        /// week start, workday flags, currency, country, overtime fund retention, sick days,
        /// profile type, and company id and name.
        /// </summary>
        public static class Profile
        {
            public const string TableName = "profile";
            public const string id = "id";
            public const string name = "name";
            public const string worktime = "worktime";
            /// <summary>
            /// The @ prefix lets the C# keyword break serve as a member name; the column text is
            /// plain break.
            /// </summary>
            public const string @break = "break";
            public const string time_round = "time_round";
            public const string holidays = "holidays";
            public const string cash = "cash";
            public const string is_selected = "is_selected";
            public const string planned_in = "planned_in";
            public const string planned_out = "planned_out";
            public const string work_period = "work_period";
            public const string week_start = "week_start";
            public const string workdays_flags = "workdays_flags";
            public const string account_id = "account_id";
            public const string profile_id = "profile_id";
            public const string currency = "currency";
            public const string country = "country";
            public const string overtime_fund_retention = "overtime_fund_retention";
            public const string sick_days = "sick_days";
            public const string profile_type = "profile_type";
            public const string work_hours_per_day = "work_hours_per_day";
            public const string company_id = "company_id";
            public const string company_name = "company_name";
        }
    }
}
