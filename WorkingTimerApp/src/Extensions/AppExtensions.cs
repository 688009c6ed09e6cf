/*
 * Extension shortcuts for the screens: service lookup on the app-wide scope, and thin wrappers
 * that pass straight through to the format and view helpers.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.App.Utils;
using WorkingTimer.AndroidCommon.Fragments;
using WorkingTimer.AndroidCommon.Models;
using LorneVex.Core.Mobile.Interfaces;
using Android.Views;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace WorkingTimer.App
{
    /// <summary>
    /// Services from the app's container, and the formatting and picker shortcuts the screens use.
    /// </summary>
    public static class AppExtensions
    {
        /// <summary>
        /// GetService returns null rather than throwing when T is not registered.
        /// </summary>
        public static T GetInstance<T>(this IServiceScope scope) => scope.ServiceProvider.GetService<T>();

        /// <summary>
        /// The fragment itself is not used; every fragment reads the same scope that App creates in
        /// OnCreate, before any screen exists.
        /// </summary>
        public static T GetService<T>(this Fragment fragment) => App.ContainerScope.GetInstance<T>();

        public static string Time2String(this long time) => FormatUtils.Time2String(time);

        public static string FormatMoney(this Profile profile, decimal money) => LocalFormatUtils.FormatMoney(profile, money);

        public static void SetOnClickTimePicker(this Fragment fragment, IPreferenceStore prefStore, View view, Func<long> timeFn,
            Action<(int Hour, int Minute)> onTimePick, bool isTimeInDay)
            => ViewUtils.SetOnClickTimePicker(fragment, prefStore, view, timeFn, onTimePick, isTimeInDay);

        public static void SetOnClickDatePicker(this Fragment fragment, View view, Action<SimpleDate> callback, Action<DateDialogFragment> setupDates)
            => ViewUtils.SetOnClickDatePicker(fragment, view, callback, setupDates);
    }
}
