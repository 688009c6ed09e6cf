/*
 * Backs the slides of the first-run setup flow, which lives in a RecyclerView: the constructor
 * finds three screen containers inside one item view and attaches click handlers. Tapping employee
 * or freelancer on the first screen saves a draft profile as JSON in the preference store under
 * "init_new_user" and then calls MoveNext. The accept button on the third screen reads that draft
 * back and saves it as a real profile through managers resolved from App.ContainerScope. It then
 * copies the hourly rate into the profile's finance model and hands the profile to Identity. The
 * first-screen choice must come before accept, or no draft is found.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

using Microsoft.Extensions.DependencyInjection;

using LorneVex.Core.Mobile.Interfaces;

using System;
using System.Threading.Tasks;

using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;

namespace WorkingTimer.App.Adapters
{
    //А это вьюшка, для каждой страницы своя. В конструкторе находим все вьюшки и вешаем нужные обработчики на события
    public class InitSetupSlideViewHolder: RecyclerView.ViewHolder
	{
        private readonly IPreferenceStore _prefsStore;

        public View Screen1 { get; private set; }

        public View Screen2 { get; private set; }

        public View Screen3 { get; private set; }

        public EditText EtName { get; private set; }

        public TextView BtnWorkHours { get; private set; }

        public TextView TvWorkHours { get; private set; }

        public EditText EtWage { get; private set; }

        public Spinner SpinnerWorkPeriod { get; private set; }

        public Spinner SpinnerWeekStart { get; private set; }


        /// <summary>
        /// Invoked without a null check after a first-screen tap, so the owner must assign it
        /// before the user can click.
        /// </summary>
        public Action MoveNext { get; set; }


		public InitSetupSlideViewHolder(View view, IPreferenceStore prefsStore) : base(view)
        {
            Screen1 = view.FindViewById(Resource.Id.ScreenUserOrFreelancer);
            Screen1.FindViewById(Resource.Id.imageEmployee).Click += (a, b) => { StoreProfileData(false); MoveNext(); };
            Screen1.FindViewById(Resource.Id.imageFreelancer).Click += (a, b) => { StoreProfileData(true); MoveNext(); };

            Screen2 = view.FindViewById(Resource.Id.ScreenUserName);
            EtName = Screen2.FindViewById<EditText>(Resource.Id.editUserName);
            BtnWorkHours = Screen2.FindViewById<TextView>(Resource.Id.btnUserWorkHours);
            TvWorkHours = Screen2.FindViewById<TextView>(Resource.Id.textUserWorkHours);
            EtWage = Screen2.FindViewById<EditText>(Resource.Id.editUserWage);
            SpinnerWorkPeriod = Screen2.FindViewById<Spinner>(Resource.Id.spinnerWorkPeriod);
            SpinnerWeekStart = Screen2.FindViewById<Spinner>(Resource.Id.spinnerWeekStart);

            Screen3 = view.FindViewById(Resource.Id.ScreenNotifications);
            // The handler is an async void event lambda, so an exception from CreateNewProfile is
            // not returned to any caller.
            Screen3.FindViewById(Resource.Id.btnAccept).Click += async (a, b) => { await CreateNewProfile(); };
            
            // Assigned after the handlers are attached; this is harmless because the handlers read
            // it only when a click fires.
            _prefsStore = prefsStore;
        }

        //сохраняет данные которые могут понадобиться при создании профиля на последнем шаге
        private void StoreProfileData(bool isFreelancer)
		{
			// Only Worktime differs between the two choices: 480 for an employee, 0 for a
			// freelancer. All other fields keep their defaults until the final step.
			var data = new Profile { Worktime = isFreelancer ? 0 : 480 };

            // The same key is read back in CreateNewProfile, so both methods must use the same
            // string.
            _prefsStore.SetValue("init_new_user", Newtonsoft.Json.JsonConvert.SerializeObject(data));
		}

        //лопатит сториджи и создает профиль, финмодель и записывает в бд
		private async Task CreateNewProfile()
        {
	        var json = _prefsStore.GetValue("init_new_user", string.Empty);
	        var profile = Newtonsoft.Json.JsonConvert.DeserializeObject<Profile>(json);
	        // If no draft was stored or it deserializes to null, nothing is saved and the flow
	        // stays on the last screen.
	        if (profile == null)
		        return;

	        var container = App.ContainerScope;

	        var finManager = container.GetInstance<FinancesManager>();
	        var identity = container.GetInstance<Identity>();

			// With no signed-in account the profile gets AccountId 0.
			profile.AccountId = identity.Account?.UserId ?? 0;

	        var profileManager = container.GetInstance<ProfileManager>();
	        await profileManager.SetProfile(profile);

	        // The finance model is looked up by profile.Id only after SetProfile has completed.
	        var finModel = await finManager.GetModelByProfile(profile.Id);
	        if (finModel != null)
	        {
		        // The draft's CashPerHour is a double, converted here into the model's decimal
		        // Regular rate; with no model this step is skipped.
		        finModel.Regular = InputUtils.Double2Decimal(profile.CashPerHour);
		        await finManager.SaveModel(finModel);
	        }

	        identity.UpdateProfile(profile);
        }
	}
}
