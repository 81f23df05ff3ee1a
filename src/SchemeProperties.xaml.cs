/*
 * Edits the Scheme's fluid settings in a WPF window bound to the Scheme passed in. Values are
 * saved on OK, Apply or Return, and Cancel or Escape closes without saving. save turns commas into
 * points in the density and viscosity boxes and pushes them. It also pushes the two equation
 * selectors, raises change notices and reports the change to MainWindow.context, without any
 * rescale. A preset choice fills matching text boxes from the Scheme's Dictionary in their display
 * units, and those values wait for save like typed ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;

namespace Stokes {
    /// <summary>
    /// Логика взаимодействия для SchemeProperties.xaml
    /// </summary>
    public partial class SchemeProperties : Window {
        public SchemeProperties(Scheme o) {
            this.DataContext = o;
            InitializeComponent();
            // Focus starts in Density, so typing goes straight into the first field.
            this.Density.Focus();
        }

        protected void Ok_Click(object sender, RoutedEventArgs e) {
            save();
            this.Close();
        }
        protected void Cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        protected void Apply_Click(object sender, RoutedEventArgs e) {
            save();
        }
        protected void KeyPress(object sender, KeyEventArgs e) {
            if (Key.Return == e.Key) {
                this.save();
                e.Handled = true;
                this.Close();
            }
            if (Key.Escape == e.Key) {
                e.Handled = true;
                this.Close();
            }
        }

        protected void save() {
            // fix , to .
            Density.Text = Density.Text.Replace(",", ".");
            Viscosity.Text = Viscosity.Text.Replace(",", ".");
            // Reloading values to class
            Density.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Viscosity.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // The equation selectors bind SelectedValue instead of text, so they skip the comma
            // replacement.
            Eq_Lambda.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateSource();
            Eq_Air.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateSource();
            
            ((Scheme)DataContext).RaiseAllPropertiesChanged();

            // Unlike the pump and consumer windows, nothing here calls Rescale.
            MainWindow.context.SchemeChanged();
        }

        protected void Selector_Changed(object sender, SelectionChangedEventArgs e) {
            // The selected item's text is the preset key. When that key is missing from
            // Dictionary, the form stays as it is.
            string sel = ((ComboBox)sender).SelectedItem.ToString();
            if (!((Scheme)this.DataContext).Dictionary.ContainsKey(sel)) return;
            Dictionary<string, double> dict = ((Scheme)this.DataContext).Dictionary[sel];
            
            foreach(FrameworkElement row in Grid.Children) {
                if (row.GetType() != typeof(TextBox)) continue;
                if (!dict.ContainsKey(row.Name)) continue;
                // A box is filled only when Scheme has a property named after it plus "_unk". That
                // property's value is the unit into which the SI preset value is converted.
                if (typeof(Scheme).GetProperty(row.Name + "_unk") == null) continue;
                string u = typeof(Scheme).GetProperty(row.Name + "_unk").GetValue(this.DataContext).ToString();
                ((TextBox)row).Text = Calc.fromSI(dict[row.Name], u).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
