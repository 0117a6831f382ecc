/*
 * Formats a bound DateTime as local dd/MM/yyyy HH:mm text for display, and null passes through
 * unchanged.
 */
namespace Brivevio.Gestor.PCL
{
    using System;
    using Xamarin.Forms;

    public class DateTimeConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value != null)
            {
                var date = (DateTime)value;
                // Utc values shift to the device zone, while Local or Unspecified ones round-trip
                // through UTC and show as they were.
                return TimeZoneInfo.ConvertTime(date.ToUniversalTime(), TimeZoneInfo.Local).ToString("dd/MM/yyyy HH:mm");
            }


            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
