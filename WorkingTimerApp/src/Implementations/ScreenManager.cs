/*
 * Process-wide record of which screen the activity shows. Screen ids are int constants: the main
 * screens are 100 to 102, and secondary screens lie from 0 to 21. SetCurrentScreen stores the id
 * and, for a main screen, also remembers it, so HideSndScreen can return to the last main screen
 * after a secondary one closes. The single instance comes from GetInstance.
 */
using System.Linq;

namespace WorkingTimer.App.Implementations
{
    public class ScreenManager
    {
        /// <summary>
        /// Only ids in this array are remembered as the main screen to return to.
        /// </summary>
        private static readonly int[] MAIN_SCREENS = 
        {
            SCREEN_MAIN,
            SCREEN_YEAR,
            SCREEN_TABLE
        };

        public const int SCREEN_MAIN = 100;
        public const int SCREEN_YEAR = 102;
        public const int SCREEN_TABLE = 101;

        public const int GO_BACK = -1;

        public const int SND_DAY = 0;
        public const int SND_BULK = 1;
        public const int SND_NOTE = 2;
        public const int SND_ABOUT = 3;
        public const int SND_PROFILE = 4;
        public const int SND_FINANCES = 5;
        public const int SND_SETTINGS = 6;
        public const int SND_SHOP = 7;
        public const int SND_OVERTIME_MNG = 8;
        public const int SND_FEEDBACK = 9;
        public const int SND_WHATS_NEW = 10;
        public const int SND_FAQ = 11;
        public const int SND_PROJECTS = 12;
        public const int SND_PROJECT_DETAIL = 13;
        public const int SND_ACCOUNT_PICKER_SCREEN = 15;
        public const int SND_OLD_DATA_SYNC_SCREEN = 16;
        public const int SND_CLOUD_DATA_SYNC_SCREEN = 17;
        public const int SND_COMPANY = 18;
        public const int SND_NOTIFICATIONS = 19;
        public const int SND_PROFILE_PICKER_SCREEN = 20;
        public const int SND_ACCOUNT_DETAIL = 21;

        // The names the activity uses for the screens above.
        public const int MAIN_SCREEN = SCREEN_MAIN;
        public const int RECORDS_SCREEN = SCREEN_TABLE;
        public const int YEAR_SCREEN = SCREEN_YEAR;
        public const int DAY_EDIT_SCREEN = SND_DAY;
        public const int BULK_INSERT_SCREEN = SND_BULK;
        public const int NOTE_EDIT_SCREEN = SND_NOTE;
        public const int ABOUT_SCREEN = SND_ABOUT;
        public const int PROFILE_SCREEN = SND_PROFILE;
        public const int FINANCE_MODEL_SCREEN = SND_FINANCES;
        public const int SETTINGS_SCREEN = SND_SETTINGS;
        public const int SHOP_SCREEN = SND_SHOP;
        public const int OVERTIME_MNG_SCREEN = SND_OVERTIME_MNG;
        public const int FEEDBACK_SCREEN = SND_FEEDBACK;
        public const int WHAT_NEW_SCREEN = SND_WHATS_NEW;
        public const int FAQ_SCREEN = SND_FAQ;
        public const int PROJECTS_SCREEN = SND_PROJECTS;
        public const int PROJECT_DETAIL_SCREEN = SND_PROJECT_DETAIL;
        public const int COMPANY_SCREEN = SND_COMPANY;
        public const int NOTIFICATIONS_SCREEN = SND_NOTIFICATIONS;
        public const int BIND_PROFILE_PICK_SCREEN = SND_PROFILE_PICKER_SCREEN;
        public const int ACCOUNT_DETAIL_SCREEN = SND_ACCOUNT_DETAIL;
        /// <summary>
        /// Secondary screen ids grouped under this name; ScreenManager itself does not read the
        /// array.
        /// </summary>
        public static readonly int[] NO_AD_SCREENS = {SND_FEEDBACK, SND_WHATS_NEW, SND_FAQ, SND_NOTIFICATIONS, SND_PROFILE_PICKER_SCREEN};

        private static ScreenManager _instance;
        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static ScreenManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ScreenManager();
            }

            return _instance;
        }

        /// <summary>
        /// Until SetCurrentScreen is first called, this is 0, which is also the value of SND_DAY.
        /// </summary>
        public int CurrentScreen { get; private set; }

        /// <summary>
        /// Starts at SCREEN_MAIN, so HideSndScreen returns to the main screen if no main screen has
        /// been set yet.
        /// </summary>
        private int _oldMainScreen = SCREEN_MAIN;

        private ScreenManager(){}

        public void SetCurrentScreen(int screen)
        {
            CurrentScreen = screen;
            if (MAIN_SCREENS.Contains(screen))
            {
                // For example, SetCurrentScreen(102) followed by SetCurrentScreen(6) leaves
                // CurrentScreen at 6 and this field at 102.
                _oldMainScreen = screen;
            }
        }

        public void HideSndScreen()
        {
            // Restores the last main screen without clearing it, so repeated calls give the same
            // screen.
            CurrentScreen = _oldMainScreen;
        }
    }
}
