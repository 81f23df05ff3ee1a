/*
 * Edits a Pump in a WPF window bound to the Pump given as DataContext. Text edits reach the Pump
 * only through save, which runs on OK, Apply or Return. Cancel and Escape close without saving.
 * save turns commas into decimal points in the numeric boxes, including Max_Debit and the output
 * and input pressures, and pushes every binding. It then notifies change, rescales the scheme when
 * the altitude moved and finally tells MainWindow.context that the scheme changed. The preset
 * selector only rewrites the text boxes, converting stored SI values into each field's unit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;

namespace Stokes
{
    /// <summary>
    /// Логика взаимодействия для PumpProperties.xaml
    /// </summary>
    public partial class PumpProperties : Window
    {
        public PumpProperties(Pump o) {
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
            // Captured while the Pump still holds the old altitude. Once UpdateSource runs below,
            // the property holds the new one.
            double oldalt = ((Pump)this.DataContext).Altitude;
            // fix , to .
            OutputPressure.Text = OutputPressure.Text.Replace(",", ".");
            Altitude.Text = Altitude.Text.Replace(",", ".");
            Max_Debit.Text = Max_Debit.Text.Replace(",", ".");
            Min_InputPressure.Text = Min_InputPressure.Text.Replace(",", ".");
            Max_InputPressure.Text = Max_InputPressure.Text.Replace(",", ".");
            // Reloading values to class
            Name.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Color.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
            // Pushed after the comma replacement, so a value like 2,5 arrives as 2.5.
            OutputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Altitude.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_Debit.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Min_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            ((Pump)this.DataContext).RaiseAllPropertiesChanged();
            
            // Rescale if altitude changed
            if (oldalt != ((Pump)this.DataContext).Altitude) MainWindow.context.Scheme.Rescale(1.0);
            // Runs on every save, after the Pump and any rescale are already updated.
            MainWindow.context.SchemeChanged();
        }

        protected void Selector_Changed(object sender, SelectionChangedEventArgs e) {
            // The chosen item's text is the key into Dictionary. An unknown key returns without
            // touching the boxes.
            string sel = ((ComboBox)sender).SelectedItem.ToString();
            if (!((Pump)this.DataContext).Dictionary.ContainsKey(sel)) return;
            Dictionary<string, double> dict = ((Pump)this.DataContext).Dictionary[sel];

            foreach (FrameworkElement row in Grid.Children) {
                if (row.GetType() != typeof(TextBox)) continue;
                if (!dict.ContainsKey(row.Name)) continue;
                // Only a TextBox whose name matches both a preset key and a Pump property ending
                // in "_unk" is filled. For example, OutputPressure needs OutputPressure_unk, whose
                // value is the unit passed to Calc.fromSI.
                if (typeof(Pump).GetProperty(row.Name + "_unk") == null) continue;
                string u = typeof(Pump).GetProperty(row.Name + "_unk").GetValue(this.DataContext).ToString();
                ((TextBox)row).Text = Calc.fromSI(dict[row.Name], u).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
