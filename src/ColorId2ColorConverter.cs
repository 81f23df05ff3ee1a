/*
 * Binding converter between an integer colour id and the whole Color entry in Colors.All. It uses
 * the same first-entry fallback for unknown ids as the background converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Stokes
{
    public class ColorId2ColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty table returns null, because First() below would throw on it.
            if (Colors.All.Count <= 0)
                return null;

            int id = (int)value;
            Color col = Colors.All.First().Value;
            foreach (KeyValuePair<int, Color> c in Colors.All)
            {
                if (c.Key == id)
                {
                    col = c.Value;
                    break;
                }
            }
            return col;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int id = 0;
            // The cast throws if the target value is null or is not a Color.
            Color c1 = (Color)value;
            foreach (KeyValuePair<int, Color> col in Colors.All)
            {
                // Compares with Color's == operator, so matching is by reference or by value
                // depending on that type. Without a match the result is id 0.
                if (col.Value == c1)
                {
                    id = col.Key;
                    break;
                }
            }
            return id;
        }
    }
}
