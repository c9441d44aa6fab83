/*
 * Value converters for WPF bindings: one turns a TimeSpan or Duration into seconds and back, one
 * turns whole seconds into a TimeSpan and back, and one inverts a boolean. None of them keeps
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace SHIELD.ShieldMediaPlayer
{
    public class TimeSpanToSecondsConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is TimeSpan timeSpan)
                return timeSpan.TotalSeconds;
            // A Duration with no time span, such as Automatic or Forever, gives 0.
            if (value is Duration duration)
                return duration.HasTimeSpan ? duration.TimeSpan.TotalSeconds : 0;
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (!(value is double))
                return 0.0;
            // A second is 10,000,000 ticks, so 2.5 becomes 25,000,000 ticks, which is 2.5 seconds.
            TimeSpan timeSpan = TimeSpan.FromTicks(System.Convert.ToInt64(10000000.0 * (double)value));
            if (targetType == typeof(TimeSpan))
                return timeSpan;
            if (targetType == typeof(Duration))
                return new Duration(timeSpan);
            // Any other target type gets a default-constructed instance of that type.
            return Activator.CreateInstance(targetType);
        }
    }

    public class SecondsToTimeSpanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only a boxed int is accepted; e.g. 90 gives 1 minute 30 seconds, while a double, a
            // long or null gives zero.
            if (value is int)
                return TimeSpan.FromSeconds((int)value);

            return TimeSpan.FromSeconds(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is TimeSpan)
            { 
               // Returns a double; any input that is not a TimeSpan returns the int 0.
               return ((TimeSpan)value).TotalSeconds;
            }
            return 0;
        }
    }

    [ValueConversion(typeof(bool), typeof(bool))]
    class InverseBooleanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert refuses any target other than bool or bool?; ConvertBack does no such check.
            if ((targetType != typeof(bool)) && (targetType != typeof(bool?)))
                throw new InvalidOperationException("The target must be a boolean or a nullable boolean");
            if (value is bool)
            {
                return !((bool?)value).Value;
            }
            else
            {
                // Null or any non-bool input becomes true in both directions.
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {

                return !((bool?)value).Value;
            }
            else
            {
                return true;
            }
        }
    }
}
