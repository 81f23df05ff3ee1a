/*
 * Binding converter between an integer colour id and the background string of the matching entry
 * in the shared Colors.All table. Ids not in the table fall back to the table's first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Stokes
{
    public class ColorId2BgConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With an empty table there is no fallback entry, so the binding gets null instead of
            // First() throwing.
            if (Colors.All.Count <= 0)
                return null;

            int id = (int)value;
            // Fallback is the first entry in enumeration order. For example, an id missing from
            // the table shows that entry's background.
            Color c = Colors.All.First().Value;
            foreach (KeyValuePair<int, Color> col in Colors.All) {
                if (col.Key == id) {
                    c  = col.Value;
                    break;
                }
            }
            return c.Bg;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int id = 0;
            string bg = (string)value;

            // Reverse lookup returns the first key whose Bg equals the string, or 0 when none
            // does, so an unknown background maps to id 0.
            foreach (KeyValuePair<int, Color> col in Colors.All) {
                if (col.Value.Bg == bg) {
                    id = col.Key;
                    break;
                }
            }
            return id;
        }
    }
}
