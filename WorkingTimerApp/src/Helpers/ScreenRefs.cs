using WorkingTimer.App.Implementations;

namespace WorkingTimer.App
{
    /// <summary>
    /// The screens other parts of the app ask the activity to show, by the names they use.
    /// </summary>
    public static class Screens
    {
        public const int ProjectDetail = ScreenManager.PROJECT_DETAIL_SCREEN;
        public const int StatisticsScreen = ScreenManager.YEAR_SCREEN;
        public const int CompanyEmployeeDetailsActivity = ScreenManager.BIND_PROFILE_PICK_SCREEN;
    }

    public static class ObservablesRefs
    {
        public const int FillerFragment = ScreenManager.DAY_EDIT_SCREEN;
        public const int OvertimeTransferFragment = ScreenManager.OVERTIME_MNG_SCREEN;
    }

    /// <summary>
    /// The folder kind of the old app's data, as the data manager takes it.
    /// </summary>
    public static class OldData
    {
        public const int LEGACY_DATA = 1;
    }
}
