/*
 * Binding converter that maps a bool to a colour name for a foreground. False gives the string
 * "DarkGreen" and true gives "DarkRed"; the value is returned as text, not as a brush.
 */
using System;
using System.Windows.Data;

namespace Stokes
{
    public class Bool2FgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // A null or non-bool value makes this unboxing cast throw.
            bool check = (bool)value;

            if (check == false)
                return "DarkGreen";
            return "DarkRed";
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }
    }
}
