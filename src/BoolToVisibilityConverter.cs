/*
 * Binding converter that shows an element only when the bound value is a boxed true. False, null
 * or any non-bool value gives Collapsed rather than Hidden, so the element takes no layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;


namespace Stokes
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        object GetVisibility(object value)
        {
            // The type check comes first so that null or a value of another type never reaches the
            // unboxing cast below.
            if (!(value is bool)) return Visibility.Collapsed;

            var v = (bool) value;
            if (v) return Visibility.Visible;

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
