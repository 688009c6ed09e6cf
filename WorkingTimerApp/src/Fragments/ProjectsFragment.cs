/*
 * Shows the user's projects in a vertical list, or an empty-state view when there are none.
 * OnCreateView wires two add controls that open the detail screen with 0. OnActivityCreated then
 * builds the adapter, whose item taps open the detail screen with that project's id. LoadData must
 * run after both, since it fills the adapter and toggles the views.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkingTimer.App.Adapters;
using WorkingTimer.App.Extensions;
using WorkingTimer.App.Fragments;
using WorkingTimer.Core.Models;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using AndroidX.Fragment.App;
using Google.Android.Material.FloatingActionButton;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.OS;
using Android.Widget;
using MassTransit;

#endregion

namespace WorkingTimer.App.Fragments
{
    public class ProjectsFragment : Fragment
    {
        private ProjectsAdapter _adapter;
        private RecyclerView _rvProjects;
        private View _vEmpty;
        private FloatingActionButton _fabAddProject;
        private IProjectStore _projectStore;
        private ObservableProvider _obsProvider;

        private IProjectStore ProjectStore => _projectStore ??= App.ContainerScope.GetInstance<IProjectStore>();
        private ObservableProvider ObsProvider => _obsProvider ??= App.ContainerScope.GetInstance<ObservableProvider>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.projects_screen, null);

            _vEmpty = view.FindViewById(Resource.Id.inNoProjects);
            _rvProjects = view.FindViewById<RecyclerView>(Resource.Id.rvProjects);
            view.FindViewById<Button>(Resource.Id.bAddProject).Click += async (a, b)
                => await ObsProvider.ShowScreen(Screens.ProjectDetail, 0);

            _fabAddProject = view.FindViewById<FloatingActionButton>(Resource.Id.fabAddProject);
            _fabAddProject.Click += async (a, b)
                => await ObsProvider.ShowScreen(Screens.ProjectDetail, 0);

            return view;
        }
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The adapter starts empty, and LoadData replaces its contents in place.
            _adapter = new ProjectsAdapter(Activity, App.ContainerScope.GetInstance<Identity>(), new List<Project>(),
                projectId => ObsProvider.ShowScreen(Screens.ProjectDetail, projectId));
            _rvProjects.SetAdapter(_adapter);
            var layoutmanager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            _rvProjects.SetLayoutManager(layoutmanager);
        }

        #region Methods
        #region Public
        public async Task LoadData()
        {
            var projects = await ProjectStore.GetProjects();

            // Active projects sort before archived ones because false orders before true; within
            // each group they sort by name.
            if (projects.Length > 1)
                projects = projects.OrderBy(x => x.IsArchived).ThenBy(x => x.Name).ToArray();

            // All adapter and view updates run inside RunOnUiThread, so they touch the views on
            // the UI thread whichever thread resumes after the awaited store call.
            Activity.RunOnUiThread(() => 
            {
                _adapter.Data.Clear();
                _adapter.Data.AddRange(projects);
                _adapter.NotifyDataSetChanged();

                // An empty list shows only the empty-state view. Otherwise the list and the
                // floating add button are shown and the empty view is hidden.
                bool empty = projects.Length == 0;
                _vEmpty.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
                _rvProjects.Visibility = !empty ? ViewStates.Visible : ViewStates.Gone;
                _fabAddProject.Visibility = !empty ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public override void OnDestroyView()
        {
            // Drops the observable subscriptions registered under this fragment type before the
            // views are torn down.
            ObsProvider.UnsubscribeObservables<ProjectsFragment>();

            base.OnDestroyView();
        }
        #endregion
        #endregion
    }
}
