/*
 * Binding converter that shows an element only while an integer progress value is strictly between
 * 0 and 100. For example, 50 is visible, while 0 and 100 collapse it.
 */
using System;
using System.Windows;
using System.Windows.Data;


namespace Stokes
{
    public class Progress2VisibilityConverter : IValueConverter
    {
        object GetVisibility(object value)
        {
            // Non-int values, including null, collapse the element before the unboxing cast is
            // reached.
            if (!(value is int)) return Visibility.Collapsed;

            int v = (int)value;
            if (v < 100 && v > 0)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return GetVisibility(value);
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }
    }

}
