using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Net.Mail;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;

using static WorkingTimer.App.App;

namespace WorkingTimer.App.Fragments
{
    /// <summary>
    /// Class WorkReportDialogFragment. Implements the <see cref="DialogFragment" />.
    /// </summary>
    /// <seealso cref="DialogFragment" />
    public class WorkReportDialogFragment : DialogFragment
    {
        #region Fields

        /// <summary>
        /// The preference store
        /// </summary>
        private IPreferenceStore _prefStore;

        /// <summary>
        /// The manager
        /// </summary>
        private WorkReportManager _manager;

        /// <summary>
        /// SelectedProfile supplies the default profile name and is passed along with the export.
        /// </summary>
        private Identity _identity;
        /// <summary>
        /// The validator and analytics are resolved lazily on first use through the properties
        /// below.
        /// </summary>
        private IConnectionValidator _connValidator;
        private IAnalytics _analytics;

        /// <summary>
        /// Year of the work report
        /// </summary>
        private int _year;

        /// <summary>
        /// Month of the work report
        /// </summary>
        private int _month;

        /// <summary>
        /// The et email
        /// </summary>
        private EditText _etEmail;

        /// <summary>
        /// The et email note
        /// </summary>
        private EditText _etEmailNote;

        /// <summary>
        /// The cb notes
        /// </summary>
        private CheckBox _cbNotes;

        /// <summary>
        /// The cb profile name
        /// </summary>
        private CheckBox _cbProfileName;

        /// <summary>
        /// The cb wage
        /// </summary>
        private CheckBox _cbWage;

        /// <summary>
        /// The tv date
        /// </summary>
        private TextView _tvDate;

        /// <summary>
        /// The et profile name
        /// </summary>
        private EditText _etProfileName;

        /// <summary>
        /// The rb export excel
        /// </summary>
        private RadioButton _rbExcel;

        /// <summary>
        /// The rb export pdf
        /// </summary>
        private RadioButton _rbPdf;

        /// <summary>
        /// On success
        /// </summary>
        private Action _onSuccess;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the connection validator.
        /// </summary>
        /// <value>The connection validator.</value>
        public IConnectionValidator ConnValidator => _connValidator ?? (_connValidator = ContainerScope.GetInstance<IConnectionValidator>());

        /// <summary>
        /// Gets the analytics.
        /// </summary>
        /// <value>The analytics.</value>
        public IAnalytics Analytics => _analytics ?? (_analytics = ContainerScope.GetInstance<IAnalytics>());

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Used by the system when it re-creates the dialog; OnCreateView then takes the services
        /// and the report month.
        /// </summary>
        public WorkReportDialogFragment() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkReportDialogFragment"/> class.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="prefStore">The preference store.</param>
        /// <param name="manager">The manager.</param>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        public WorkReportDialogFragment(Identity identity, IPreferenceStore prefStore, WorkReportManager manager, int year, int month, Action onSuccess)
        {
            // The report month is also kept in the arguments, for a dialog that the system
            // re-creates.
            _manager = manager;
            _identity = identity;
            _prefStore = prefStore;
            _year = year;
            _month = month;
            _onSuccess = onSuccess;
            var args = new Bundle();
            args.PutInt(nameof(_year), year);
            args.PutInt(nameof(_month), month);
            Arguments = args;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Called to have the fragment instantiate its user interface view.
        /// </summary>
        /// <param name="inflater">The LayoutInflater object that can be used to inflate any views in the fragment.</param>
        /// <param name="container">If non-null, this is the parent view that the fragment's UI should be attached to.The fragment should not add the view itself, but this can be used to generate the LayoutParams of the view.</param>
        /// <param name="savedInstanceState">If non-null, this fragment is being re-constructed from a previous saved state as given here.</param>
        /// <returns>Return the View for the fragment's UI, or null.</returns>
        /// <formatter:wrap>
        /// true
        /// </formatter:wrap>
        /// <formatter:keep-lines>
        /// 0
        /// </formatter:keep-lines>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Re-created by the system, the dialog takes the app's services and the month kept in
            // its arguments.
            _prefStore ??= ContainerScope.GetInstance<IPreferenceStore>();
            _manager ??= ContainerScope.GetInstance<WorkReportManager>();
            _identity ??= ContainerScope.GetInstance<Identity>();
            _year = Arguments.GetInt(nameof(_year));
            _month = Arguments.GetInt(nameof(_month));

            var view = inflater.Inflate(Resource.Layout.fragment_work_report_dialog, container);

            // The button with the deny id sends the report, and the one with the confirm id closes
            // the dialog.
            var btnSend = view.FindViewById<Button>(Resource.Id.btnDeny);
            btnSend.Click += async (o, e) => await SendReport();

            var btnClose = view.FindViewById<Button>(Resource.Id.btnConfirm);
            btnClose.Click += (o, e) => Dismiss();

            // Notes CheckBox
            var profilenameEnabled = _prefStore.GetValue<bool>("work_report_profile_name_enabled", true);

            _cbNotes = view.FindViewById<CheckBox>(Resource.Id.cbNotes);
            // Each checkbox starts from its stored preference, with true as the default, and saves
            // every change right away.
            _cbNotes.Checked = _prefStore.GetValue("work_report_notes_enabled", true);
            _cbNotes.CheckedChange += (o, e) => _prefStore.SetValue("work_report_notes_enabled", _cbNotes.Checked);

            _cbProfileName = view.FindViewById<CheckBox>(Resource.Id.cbProfileName);
            _cbProfileName.Checked = profilenameEnabled;
            _cbProfileName.CheckedChange += (o, e) =>
            {
                // The profile-name field is usable only while its checkbox is checked; the field
                // is looked up further down, before any user click can happen.
                _etProfileName.Enabled = _cbProfileName.Checked;
                _prefStore.SetValue("work_report_profile_name_enabled", _cbProfileName.Checked);
            };

            _cbWage = view.FindViewById<CheckBox>(Resource.Id.cbWage);
            _cbWage.Checked = _prefStore.GetValue("work_report_wage_enabled", true);
            _cbWage.CheckedChange += (o, e) => _prefStore.SetValue("work_report_wage_enabled", _cbWage.Checked);

            // Email
            _etEmail = view.FindViewById<EditText>(Resource.Id.etEmail);

            // Email Note
            _etEmailNote = view.FindViewById<EditText>(Resource.Id.etEmailNote);

            // Profile Name
            _etProfileName = view.FindViewById<EditText>(Resource.Id.etProfileName);
            _etProfileName.Enabled = profilenameEnabled;
            // The name field is prefilled from the selected profile, so an edited name affects
            // only this export.
            _etProfileName.Text = _identity.SelectedProfile.Name;

            // Date
            _tvDate = view.FindViewById<TextView>(Resource.Id.tvDate);
            // The date shows month before year; for example, March 2024 is shown as 3/2024.
            _tvDate.Text = $"{_month}/{_year}";

            _etEmail.Text = _manager.GetEmail() ?? string.Empty;

            // Export Format
            var exportPdf = _prefStore.GetValue<bool>("work_report_format_pdf", false);
            _rbExcel = view.FindViewById<RadioButton>(Resource.Id.rbExcel);
            // The two radio buttons are set as opposites from one stored flag, so exactly one
            // starts checked; Excel is the default.
            _rbExcel.Checked = !exportPdf;

            _rbPdf = view.FindViewById<RadioButton>(Resource.Id.rbPdf);
            _rbPdf.Checked = exportPdf;

            return view;
        }

        /// <summary>
        /// Sends the report.
        /// </summary>
        private async System.Threading.Tasks.Task SendReport()
        {
            try
            {
                // The cast assumes the host is MainActivity, which provides the loader.
                var activity = (MainActivity)Activity;
                var email = _etEmail.Text;
                if (string.IsNullOrWhiteSpace(email))
                {
                    Toast.MakeText(activity, Resource.String.WorkReportEmptyEmail, ToastLength.Short).Show();
                    return;
                }
                try
                {
                    // The MailAddress constructor is used only to check the syntax; an invalid
                    // address shows the same toast as an empty one.
                    var _ = new MailAddress(email);
                }
                catch
                {
                    Toast.MakeText(activity, Resource.String.WorkReportEmptyEmail, ToastLength.Short).Show();
                    return;
                }

                // Connectivity is checked before the loader is shown, so a failed check leaves no
                // loader visible.
                var isConnected = await ConnValidator.IsConnected();
                if (!isConnected)
                {
                    Toast.MakeText(activity, Resource.String.InternetConnectionProblem, ToastLength.Short).Show();
                    return;
                }
                // An exception thrown between here and the hide call below still hides the loader
                // before it is caught at the end.
                activity.SetLoaderVisibility(true);

                string emailRequestError;
                try
                {
                    emailRequestError = await _manager.MakeEmailExport(
                        _month, _year, _identity.SelectedProfile,
                        _cbProfileName.Checked ? _etProfileName.Text : null,
                        email, _etEmailNote.Text, _cbWage.Checked, _cbNotes.Checked, _rbExcel.Checked ? "excel" : "pdf");
                }
                finally
                {
                    activity.SetLoaderVisibility(false);
                }

                // The chosen format is saved only after a request completes, whether it succeeded
                // or failed.
                _prefStore.SetValue("work_report_format_pdf", _rbPdf.Checked);

                // An empty error string means success; on failure, connectivity is checked again
                // to tell a service outage from a lost connection.
                var isOk = string.IsNullOrEmpty(emailRequestError);
                var msgResourceId = isOk ? Resource.String.WorkReportEmailSucceded : (await ConnValidator.IsConnected() ? Resource.String.ServiceIsDownMessage : Resource.String.InternetConnectionProblem);
                Toast.MakeText(activity, msgResourceId, ToastLength.Short).Show();

                if (isOk)
                {
                    // The dialog is dismissed before the success callback runs.
                    Dismiss();
                    _onSuccess?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Every exception is recorded and swallowed, because this task is awaited from an
                // async void click handler.
                Analytics.TrackException(ex);
            }
        }

        #endregion Methods
    }
}
