/*
 * Static view helpers that read and write text by view id, wire time and date pickers to clickable
 * views, apply cached Roboto typefaces and swap backgrounds on touch. The picker helpers share two
 * static flags across the whole process, so only one time picker and one date picker can be open
 * at a time. Each flag is set when its picker opens and cleared on dismiss, cancel or a chosen
 * value.
 */
using System;
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.AndroidCommon.Fragments;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Models;

namespace WorkingTimer.AndroidCommon.Utils
{
    public static class ViewUtils
    {
        public const int TYPEFACE_REGULAR = 0;
        public const int TYPEFACE_MEDIUM = 1;
        /// <summary>
        /// Aliases for the two typeface codes; RobotoBold maps to the medium font.
        /// </summary>
        public const int RobotoRegular = TYPEFACE_REGULAR;
        public const int RobotoBold = TYPEFACE_MEDIUM;

        public static string GetEditTextContent(int id, View parent)
        {
            // Returns null when the parent or the view is missing.
            return parent?.FindViewById<EditText>(id)?.Text;
        }

        public static void SetTextToTextView(int id, string text, View parent)
        {
            if (parent == null)
                return;
            var textView = parent.FindViewById<TextView>(id);
            if (textView == null)
                return;
            textView.Text = text;
            // Also makes the view visible; a missing parent or view leaves everything untouched.
            textView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// These flags are static, so one open picker blocks every other picker view in the app
        /// until it closes.
        /// </summary>
        private static bool isDatePickerShown;
        private static bool isTimePickerShown;

        public static void SetOnClickTimePicker(Fragment fragment, IPreferenceStore prefStore, View view, long time, Action<(int hours, int minutes)> onTimePick = null, bool isTimeInDay = false)
        {
            // Wraps a fixed time in a function so both overloads share one path.
            SetOnClickTimePicker(fragment, prefStore, view, () => time, onTimePick, isTimeInDay);
        }

        /// <summary>
        /// timeFn is read on each click, so the picker opens at the current value rather than the
        /// value at setup. Views that are neither buttons nor text views get no listener.
        /// </summary>
        public static void SetOnClickTimePicker(Fragment fragment, IPreferenceStore prefStore, View view, Func<long> timeFn, Action<(int hours, int minutes)> onTimePick = null, bool isTimeInDay = false)
        {

            if (view is Button btn)
            {
                btn.SetOnClickListener(new OnClickListener(_ =>
                {
                    if (isTimePickerShown)
                        return;

                    isTimePickerShown = true;
                    var timePickFrag = new TimePickerFragment(fragment.Activity, prefStore, isTimeInDay);
                    timePickFrag.SetupCallbacks(
                        onDismiss: () =>
                        {
                            // Cleared on dismiss or cancel so that the next click can open a
                            // picker.
                            isTimePickerShown = false;
                        },
                        onTimeSet: (data) =>
                        {
                            btn.Text = DateTimeUtils.FormatTime(prefStore, data.hours, data.minutes, isTimeInDay);
                            onTimePick?.Invoke(data);
                            isTimePickerShown = false;
                        }
                    );

                    var time = timeFn();
                    // The time is a count of minutes, so 570 gives 9 hours and 30 minutes.
                    timePickFrag.SetInitTime((int)(time / 60), (int)time % 60);
                    timePickFrag.Show(fragment.FragmentManager, "TimePicker");
                }));
            }

            // Button derives from TextView, so a Button passes this check too and this listener
            // replaces the first one; both behave alike.
            if (view is TextView txt)
            {
                txt.SetOnClickListener(new OnClickListener(_ =>
                {
                    if (isTimePickerShown)
                        return;

                    isTimePickerShown = true;
                    var timePickFrag = new TimePickerFragment(fragment.Activity, prefStore, isTimeInDay);
                    timePickFrag.SetupCallbacks(
                        onDismiss: () =>
                        {
                            isTimePickerShown = false;
                        },
                        onTimeSet: (data) =>
                        {
                            txt.Text = DateTimeUtils.FormatTime(prefStore, data.hours, data.minutes, isTimeInDay);
                            onTimePick?.Invoke(data);
                            isTimePickerShown = false;
                        }
                    );

                    var time = timeFn();
                    timePickFrag.SetInitTime((int)(time / 60), (int)time % 60);
                    timePickFrag.Show(fragment.FragmentManager, "TimePicker");
                }));
            }

        }

        public static void SetOnClickDatePicker(Fragment fragment, View btn, Action<SimpleDate> callback, Action<DateDialogFragment> setupDates)
        {
            // Clickable is forced so that plain views also receive the click.
            btn.Clickable = true;
            btn.SetOnClickListener(new OnClickListener(_ =>
            {
                if (isDatePickerShown)
                    return;

                isDatePickerShown = true;
                var dialog = new DateDialogFragment();

                dialog.SetupCallbacks(
                    onDismis: () => {
                        isDatePickerShown = false;
                    },
                    onDateSet: (date) =>
                    {
                        isDatePickerShown = false;
                        callback?.Invoke(date);
                    }
                );

                // Hands callers the dialog so they can call SetDate before Show, which matters
                // because OnCreateDialog reads the stored date.
                setupDates?.Invoke(dialog);
                dialog.Show(fragment.FragmentManager, "DatePicker");
            }));
        }

        private static Typeface tfRobotoRegular = null;
        private static Typeface tfRobotoMedium = null;

        public static void SetTypeface(Context context, View v, int type)
        {
            try
            {
                // Both fonts load once into static fields. A failed load leaves its field null, is
                // retried on the next call and leaves the view's typeface unchanged.
                if (tfRobotoMedium == null)
                {
                    tfRobotoMedium = Typeface.CreateFromAsset(context.Assets, "fonts/Roboto-Medium.ttf");
                }
                if (tfRobotoRegular == null)
                {
                    tfRobotoRegular = Typeface.CreateFromAsset(context.Assets, "fonts/Roboto-Regular.ttf");
                }
            }
            catch
            {
            }

            if (type == TYPEFACE_REGULAR)
            {
                if (tfRobotoRegular != null)
                {
                    // Button is checked first, but both branches set the same property. Views that
                    // are not text views, and unknown type codes, are ignored.
                    if (v is Button button)
                    {
                        button.Typeface = tfRobotoRegular;
                        return;
                    }
                    if (v is TextView textView)
                    {
                        textView.Typeface = tfRobotoRegular;
                        return;
                    }
                }
            }
            else if (type == TYPEFACE_MEDIUM)
            {
                if (tfRobotoMedium != null)
                {
                    if (v is Button button)
                    {
                        button.Typeface = tfRobotoMedium;
                        return;
                    }
                    if (v is TextView textView)
                    {
                        textView.Typeface = tfRobotoMedium;
                        return;
                    }
                }
            }
        }

        public static void SetViewOnHover(View vx, int rOn, int rOff)
        {
            vx.SetOnTouchListener(new TouchListener((v, e) => {

                // Pressing shows rOff and releasing shows rOn. Returning false leaves the event
                // unconsumed, so clicks still fire.
                if (e.Action == MotionEventActions.Down)
                {
                    v.SetBackgroundResource(rOff);
                }

                if (e.Action == MotionEventActions.Up)
                {
                    v.SetBackgroundResource(rOn);
                }

                return false;

            }));
        }

    }
}
