/*
 * Holds the string keys under which the app names its settings and state, grouped by feature: ads,
 * counter options, export options, rating prompts, sign-in tokens, backups, timer start and pause
 * times, notifications, subscription status and sync progress. Each key is a public const, so the
 * compiler copies its text into every caller. Changing a value means rebuilding those callers, and
 * the new text no longer matches anything keyed with the old one.
 */
namespace WorkingTimerApp.Core
{
    public static class AppPreferences
    {
        /// <summary>
        /// The value text, not the constant name, is the key, and several values here are worded
        /// differently from their names, so compare the string itself when tracing a key.
        /// </summary>
        public const string FULL_AD_LAST_SHOW = "full-add-last-show";
        public const string COUNTER_BREAK_AS_RECORD = "counter-break-as-record";
        public const string COUNTER_HIDE_NOTIFY = "counter-hide-notify";
        public const string COUNTER_SHOW_EDIT = "counter-show-edit";
        public const string DB_OLD_PATH = "db-old-path";
        public const string NEXT_RATE_PROMPT = "next_rate_propmt";

        /// <summary>
        /// The four export values share the work_report_ prefix, while their constants start with
        /// PREFS_EXPORT_.
        /// </summary>
        public const string PREFS_EXPORT_NOTES = "work_report_notes_enabled";
        public const string PREFS_EXPORT_PROFILE_NAME = "work_report_profile_name_enabled";
        public const string PREFS_EXPORT_WAGE = "work_report_wage_enabled";
        public const string PREFS_EXPORT_FORMAT_PDF = "work_report_format_pdf";

        public const string RATING_STATE_KEY = "rate_state";
        public const string RATING_ATTEMPT_KEY = "rate_attempt";

        public const string LAST_COUNTING_RECORD_ID = "last_counting_record_id";

        /// <summary>
        /// The sign-in values are camelCase, except KEY_SIGN_IN_ANONYM (a single word) and
        /// KEY_IDENTITY_ACCOUNT (snake_case).
        /// </summary>
        public const string KEY_ACCESS_TOKEN = "accessToken";
        public const string KEY_REFRESH_TOKEN = "refreshToken";
        public const string KEY_LAST_EMAIL = "lastEmail";
        public const string KEY_PROVIDER = "provider";
        public const string KEY_PROVIDER_ACCESS_TOKEN = "providerAccessToken";
        public const string KEY_PROVIDER_TOKEN_SECRET = "providerTokenSecret";
        public const string KEY_SIGN_IN_ANONYM = "anonym";
        public const string KEY_IDENTITY_ACCOUNT = "identity_account";
        public const string KEY_ACCESS_TOKEN_EXP = "accessTokenExpiration";

        /// <summary>
        /// This is the only value in the class that ends with an underscore.
        /// </summary>
        public const string FIRST_INVALID_EVENT_ID = "frst_invld_event_id_";
        public const string LAST_DUMP_SEND_TIME = "last_dump_send_time";

        /// <summary>
        /// The manual and automatic backup keys have distinct values, so the two are keyed
        /// separately.
        /// </summary>
        public const string PREFS_BACKUP = "lastBackup";
        public const string PREFS_AUTO_BACKUP = "lastAutoBackup";
        public const string PREFS_AUTO_BACKUP_ENABLED = "lastAutoBackupEnabled";

        /// <summary>
        /// These three values are upper-case and equal to their constant names, unlike the other
        /// keys.
        /// </summary>
        public const string START_TIME = "START_TIME";
        public const string PAUSE_TIME = "PAUSE_TIME";
        public const string PAUSES = "PAUSES";

        public const string USE_24HOUR_FORMAT = "use24HourFormat";

        public const string SERVICE_BUS_ACCESS_KEY = "serviceBusAccessKey";
        public const string SERVICE_BUS_SUBSCRIPTION = "serviceBusSubscription";

        public const string WHATSNEW_VERSION = "whatsnew-version";
        public const string WHATSNEW_URL = "whatsnew-url";

        /// <summary>
        /// The notification values share the notification prefix and differ only in their suffix.
        /// </summary>
        public const string NOTIFICATION_DISABLED_ALL = "notificationDisabledAll";
        public const string NOTIFICATION_IN_TIME = "notificationInTime";
        public const string NOTIFICATION_OUT_TIME = "notificationOutTime";
        public const string NOTIFICATION_BREAK_TIME = "notificationBreaktime";
        public const string NOTIFICATION_BREAK_TIME_END = "notificationBreaktimeEnd";
        public const string NOTIFICATION_OVERTIME = "notificationOvertime";
        public const string NOTIFICATION_PROJECTS_DEADLINES = "notificationProjectsDeadlines";

        public const string NOTIFICATION_WORK_REPORT = "notificationWorkReport";

        // define if purchase subscription is pending (waiting for purchase approval...)
        public const string SUBSCRIPTION_IS_PENDING = "subscriptionIsPending";
        /// <summary>
        /// SUBSCRIPTION_VALID_UNTIL and SUBSCRIPTION_PRODUCT_ID have kebab-case values, while the
        /// rest of this group is camelCase.
        /// </summary>
        public const string SUBSCRIPTION_VALID_UNTIL = "subscription-api-valid";
        public const string SUBSCRIPTION_PRODUCT_ID = "subscription-product-id";
        public const string SUBSCRIPTION_INIT_CHECK = "subscriptionInitCheck";
        public const string SUBSCRIPTION_TYPE = "subscriptionType";
        public const string SUBSCRIPTION_ANONYM_TOKEN = "subscriptionAnonymToken";
        public const string SUBSCRIPTION_LAST_CHECK = "subscriptionLastCheck";
        public const string SUBSCRIPTION_PURCHASE_TOKEN_TO_ACK = "subscriptionPurchaseTokenToAck";
        //records gp purchase tokens that has already been acknowledge
        public const string SUBSCRIPTION_ACKNOWLEDGED_TOKENS = "subscriptionAknowledgedTokens";

        /// <summary>
        /// The first four values here are snake_case and drop the _PREFS suffix that three of their
        /// constant names carry, while the last two are camelCase.
        /// </summary>
        public const string LAST_SYNC_PREFS = "last_sync";
        public const string OLD_DATA_INIT_PREFS = "old_data_init";
        public const string SYNC_IN_PROGRESS_PREFS = "sync_in_progress";
        public const string INIT_NEW_USER = "init_new_user";
        public const string SELECTED_COMPANY_ID = "selectedCompanyId";
        public const string LAST_READ_NOTIFICATION_ID = "lastReadNotificationId";
    }
}
