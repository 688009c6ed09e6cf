/*
 * Input helpers: hiding or showing the soft keyboard, converting a double to a decimal, and
 * checking that a string is exactly an email address.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views.InputMethods;


using System.Net.Mail;
namespace WorkingTimer.AndroidCommon.Utils
{
    public static class InputUtils
    {
        public static bool HideKeyboard(Activity activity, bool hide = true)
        {
            if (activity == null)
                return false;
            try
            {
                var imm = (InputMethodManager) activity.GetSystemService(Context.InputMethodService);
                if (imm == null)
                    return false;
                var view = activity.CurrentFocus?.WindowToken;
                // Without a focused view there is no window token to act on, so the method returns
                // false.
                if (view == null) return false;
                if (hide)
                    return imm.HideSoftInputFromWindow(view, HideSoftInputFlags.None);
                // This toggles with the forced flag, so if the keyboard is already open, the call
                // hides it.
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static decimal Double2Decimal(double val)
        {
            // These bounds match decimal's range. Values outside it give zero; values inside it
            // are rounded to 10 places before conversion.
            if (val > +7.9228162514264337e+28 || val < -7.9228162514264337e+28)
            {
                return decimal.Zero;
            }

            return Convert.ToDecimal(Math.Round(val, 10));
        }

        public static bool IsValidEmailAddress(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            try
            {
                var addr = new MailAddress(email);
                // Input with a display name parses, but its Address differs from the whole string,
                // so only a bare address passes.
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
