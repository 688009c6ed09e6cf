// A plain stand-in of the Android platform for running the app on .NET: the date and time
// picker dialogs. Each shows its picker (fields a person can type into) with OK and Cancel;
// OK reports the picked value to the listener.
using Android.Content;
using Android.Widget;

namespace Android.App
{
    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener : Android.Runtime.IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        /// <summary>month is zero-based, as on the platform.</summary>
        public DatePickerDialog(Context context, int themeResId, IOnDateSetListener listener, int year, int month, int dayOfMonth)
            : base(context, themeResId)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, month, dayOfMonth);
            Params.View = DatePicker;
            Params.SetButton(ButtonPositive, "OK",
                (_, _) => listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
            Params.SetButton(ButtonNegative, "Cancel", (_, _) => Cancel());
        }

        public DatePicker DatePicker { get; }
    }

    public class TimePickerDialog : AlertDialog
    {
        public interface IOnTimeSetListener : Android.Runtime.IJavaObject
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }

        private readonly TimePicker _picker;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : base(context)
        {
            _picker = new TimePicker(context);
            _picker.SetIs24HourView(is24HourView);
            UpdateTime(hourOfDay, minute);
            Params.View = _picker;
            Params.SetButton(ButtonPositive, "OK", (_, _) => listener?.OnTimeSet(_picker, _picker.Hour, _picker.Minute));
            Params.SetButton(ButtonNegative, "Cancel", (_, _) => Cancel());
        }

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            _picker.Hour = hourOfDay;
            _picker.Minute = minuteOfHour;
        }
    }
}
