/*
 * Edits or deletes one note inside MainActivity and reports the outcome through Callback instead
 * of storing it itself. SetNote fills the editor and date and must follow OnCreateView, since it
 * writes to views found there. Save copies the edited text into the same Note object and invokes
 * Callback with isDelete false. Delete asks for confirmation and invokes it with true. Both end by
 * navigating back.
 */
using AndroidX.AppCompat.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedLogic.API;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedObjects;
using AndroidX.Fragment.App;

namespace WorkingTimer.App.Fragments
{
    class NoteFragment : Fragment
    {
        MainActivity activity;
        private IAnalytics _analytics;

        /// <summary>
        /// Gets the note and whether it should be deleted; the owner performs the actual save or
        /// delete.
        /// </summary>
        public Action<(Note note, bool isDelete)> Callback { get; set; }

        private EditText etContent;
        private TextView tvDate;
        private Button bDelete;
        private Button bSave;

        private Note note;
        /// <summary>
        /// Starts true, so until SetNote supplies a note with content, Delete only navigates back,
        /// with no dialog.
        /// </summary>
        private bool isEmpty = true;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            activity = (MainActivity)Activity;
            _analytics = App.ContainerScope.GetInstance<IAnalytics>();
            var view = inflater.Inflate(Resource.Layout.fragment_note, container, false);
            etContent = view.FindViewById<EditText>(Resource.Id.p_et_content);
            tvDate = view.FindViewById<TextView>(Resource.Id.p_tv_date);
            bDelete = view.FindViewById<Button>(Resource.Id.p_b_delete);
            bSave = view.FindViewById<Button>(Resource.Id.p_b_save);
            bDelete.Click += (o, a) =>
            {
                Delete();
            };
            bSave.Click += (o, a) =>
            {
                Save();
            };
            return view;
        }

        private void Save()
        {
            // Any exception from the update, the callback or tracking is reported to analytics
            // instead of being thrown; navigation back runs either way.
            try
            {
                // Changes the Note passed to SetNote in place, so the caller's reference sees the
                // new content.
                note.Content = etContent.Text;
                Callback?.Invoke((note, false));
                _analytics.TrackUXEvent("save_note", "");
            }
            catch (Exception e)
            {
                _analytics.TrackException(e);
            }
            activity.GoBack();
        }

        private void Delete()
        {
            if (isEmpty)
            {
                activity.GoBack();
                return;
            }
            // While the app is in the background no dialog is shown and the delete request is
            // dropped.
            if (!App.IsOnForeground)
            {
                return;
            }

            var ra = new AlertDialog.Builder(activity);
            ra.SetTitle(Resource.String.delete_title);
            ra.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);
            ra.SetMessage(Resource.String.delete_message);
            // Only OK reports the deletion; Cancel just closes the dialog and the note stays open.
            ra.SetPositiveButton("OK", (o, a) =>
            {
                Callback?.Invoke((note, true));
                activity.GoBack();
            });
            ra.SetNegativeButton("Cancel", (o, a) =>
            {
                (o as Android.App.Dialog).Dismiss();
            });
            ra.Show();
        }

        public Note GetNote()
        {
            return note;
        }

        public void SetNote(Note note)
        {
            if (note == null)
            {
                return;
            }
            this.note = note;
            etContent.Text = note.Content;
            // A note with empty content counts as empty, so deleting it needs no confirmation:
            // Content "" gives Length 0 and isEmpty true.
            isEmpty = note.Content.Length == 0;
            tvDate.Text = DateTimeUtils.FormatDate(note.Year, note.Month, note.Day);
        }
    }
}
