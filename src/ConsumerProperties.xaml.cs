/*
 * Edits a Consumer in a WPF window whose controls are bound to the Consumer passed in as
 * DataContext. Typed values reach the Consumer only when save runs, which happens on OK, Apply or
 * Return. Cancel and Escape close the window without saving. save turns decimal commas into points
 * and pushes each control's value through its binding. It then raises change notices, rescales the
 * scheme if the altitude changed and reports the change to MainWindow.context. Choosing a preset
 * only rewrites the text boxes, so a preset also waits for save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Stokes {
    /// <summary>
    /// Логика взаимодействия для ConsumerProperties.xaml
    /// </summary>
    public partial class ConsumerProperties : Window {
        public ConsumerProperties(Consumer o) {
            this.DataContext = o;
            InitializeComponent();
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
            // Read before any UpdateSource call, because those overwrite Altitude. The comparison
            // after the bindings are pushed decides whether Rescale(1.0) runs.
            double oldalt = ((Consumer)this.DataContext).Altitude;
            // fix , to .
            Qself.Text = Qself.Text.Replace(",", ".");
            Altitude.Text = Altitude.Text.Replace(",", ".");
            Min_InputPressure.Text = Min_InputPressure.Text.Replace(",", ".");
            Max_InputPressure.Text = Max_InputPressure.Text.Replace(",", ".");
            // Reloading values to class
            Name.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Color.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
            // Each push happens after the comma fix above, so text such as 1,5 reaches the binding
            // as 1.5.
            Qself.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Altitude.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Min_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            ((Consumer)DataContext).RaiseAllPropertiesChanged();

            // Rescale if altitude changed
            if (oldalt != ((Consumer)this.DataContext).Altitude) MainWindow.context.Scheme.Rescale(1.0);
            MainWindow.context.SchemeChanged();
        }

        protected void Selector_Changed(object sender, SelectionChangedEventArgs e) {
            // sel is the text of the chosen preset. A preset that is not a key of Dictionary
            // leaves every box as it is.
            string sel = ((ComboBox)sender).SelectedItem.ToString();
            if (!((Consumer)this.DataContext).Dictionary.ContainsKey(sel)) return;
            Dictionary<string, double> dict = ((Consumer)this.DataContext).Dictionary[sel];

            foreach (FrameworkElement row in Grid.Children) {
                // The test is on the exact type, so only plain TextBox children of Grid are
                // filled.
                if (row.GetType() != typeof(TextBox)) continue;
                if (!dict.ContainsKey(row.Name)) continue;
                // A box is filled only when Consumer has a property named after the box plus
                // "_unk" holding its unit. For example, a box named Altitude needs Altitude_unk.
                // The preset value is converted from SI into that unit and written with a point as
                // the decimal separator.
                if (typeof(Consumer).GetProperty(row.Name + "_unk") == null) continue;
                string u = typeof(Consumer).GetProperty(row.Name + "_unk").GetValue(this.DataContext).ToString();
                ((TextBox)row).Text = Calc.fromSI(dict[row.Name], u).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
