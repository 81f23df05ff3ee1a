/*
 * Binding converter that colours items by network id, cycling through a fixed palette of eight
 * ARGB strings. Negative ids get white.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Stokes
{
    public class Net2ColorConverter : IValueConverter
    {
        /// <summary>
        /// Eight palette entries. Adding or removing entries changes which colour each id gets,
        /// because the index is taken modulo this count.
        /// </summary>
        List<string> colors = new List<string> { "#FFC2DFFF", "#FFC2FFCC", "#FFD5C2FF", "#FFFFC2F4", "#FFD4D4D4", "#FFFFC2C2", "#FFC2FFFF", "#FFFFF0C2" };

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int netid = (int)value;
            if (netid < 0)
                return "#FFFFFFFF";

            // The modulo wraps ids past the palette; for example, id 10 gives index 2 and id 8
            // gives index 0.
            int pos = netid % colors.Count;
            return colors[pos];
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
