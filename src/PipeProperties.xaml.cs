/*
 * Edits a Pipe in a WPF window that saves on OK, Apply or Return and closes without saving on
 * Cancel or Escape, with extra handling for length. The length is either typed by hand or, when
 * the AutoLength selector is above index 0, computed from the drawn pipe using the scheme scale
 * cached in this window. length_fix keeps the last hand-typed length, so switching back to fixed
 * mode restores it. When ScaleRecalc is checked, save rescales the whole scheme so that the drawn
 * pipe matches the entered length. It then refreshes the cached scale.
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
    /// Логика взаимодействия для PipeProperties.xaml
    /// </summary>
    public partial class PipeProperties : Window
    {
        /// <summary>
        /// The last length entered by hand. Length_Changed updates it as the user types, and fixed
        /// mode writes it back into the Length box.
        /// </summary>
        double length_fix;
        /// <summary>
        /// The scheme scale, copied when the window opens and again after each rescale in save.
        /// CalcAutoLength is given these values, not values read fresh from the scheme.
        /// </summary>
        double scale_x, scale_y;

        public PipeProperties(Pipe p) {
            this.DataContext = p;
            InitializeComponent();
            // Taken before AutoLength_Changed runs, because that method can replace the Length
            // text with a computed value.
            this.length_fix = p.Length_val; 
            this.scale_x = MainWindow.context.Scheme.ScaleX;
            this.scale_y = MainWindow.context.Scheme.ScaleY;
            // Called once the fields are set, so the starting mode shows the right Length text and
            // ScaleRecalc visibility. Neither argument is read, so passing nulls is fine.
            this.AutoLength_Changed(null, null);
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
            Length.Text = Length.Text.Replace(",", ".");
            LengthCoeff.Text = LengthCoeff.Text.Replace(",", ".");
            Diameter.Text = Diameter.Text.Replace(",", ".");
            Roughness.Text = Roughness.Text.Replace(",", ".");
            Max_Speed.Text = Max_Speed.Text.Replace(",", ".");
            // Reloading values to class
            Name.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Color.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
            Length.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            LengthCoeff.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Diameter.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Roughness.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_Speed.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // Pushed before the rescale step so that Autolength on the Pipe holds the mode passed
            // to CalcAutoLength.
            AutoLength.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateSource();


            ((Pipe)DataContext).RaiseAllPropertiesChanged();
            // Recalc scaling
            if (ScaleRecalc.IsChecked == true && ((Pipe)DataContext).Length > 0) {
                // This is the drawn length at the cached scale. The scale factor is Length divided
                // by it: a Length of 50 against a drawn length of 25 gives Rescale(2.0).
                var drawnLength = ((Pipe)DataContext).CalcAutoLength(scale_x, scale_y, ((Pipe)DataContext).Autolength);
                // A pipe with no drawn length in this mode gives no factor.
                if (drawnLength > 0) MainWindow.context.Scheme.Rescale(((Pipe)DataContext).Length / drawnLength);
                // Re-read so that later auto lengths in this window use the scale just applied.
                scale_x = MainWindow.context.Scheme.ScaleX;
                scale_y = MainWindow.context.Scheme.ScaleY;
            }

            MainWindow.context.SchemeChanged();
        }

        protected void Selector_Changed(object sender, SelectionChangedEventArgs e) {
            if (((ComboBox)sender).SelectedItem == null) return;
            string sel = ((ComboBox)sender).SelectedItem.ToString();
            if (!((Pipe)this.DataContext).Dictionary.ContainsKey(sel)) return;
            Dictionary<string, double> dict = ((Pipe)this.DataContext).Dictionary[sel];

            foreach (FrameworkElement row in Grid.Children) {
                if (row.GetType() != typeof(TextBox)) continue;
                if (!dict.ContainsKey(row.Name)) continue;
                if (typeof(Pipe).GetProperty(row.Name + "_unk") == null) continue;
                string u = typeof(Pipe).GetProperty(row.Name + "_unk").GetValue(this.DataContext).ToString();
                ((TextBox)row).Text = Calc.fromSI(dict[row.Name], u).ToString(CultureInfo.InvariantCulture);
            }
        }

        private void AutoLength_Changed(object sender, RoutedEventArgs e) {
            // Selection events raised while the XAML is still loading are ignored. The controls
            // below are touched only after initialisation.
            if (!this.IsInitialized) return;

            // Index 0 is fixed mode. With nothing selected, the window behaves as if index 0 were
            // chosen.
            int i = AutoLength.SelectedItem != null ? AutoLength.SelectedIndex : 0;
            ScaleRecalc.Visibility = i > 0 ? Visibility.Visible : Visibility.Collapsed;
            // In auto mode the box stays read-only unless ScaleRecalc is checked. Only then is a
            // typed length used, and save uses it to derive a new scale.
            Length.IsEnabled = ((i <= 0) || ScaleRecalc.IsChecked.Value) ? true : false;
            
            if (i > 0) {
                //auto-calc
                Length.Text = Calc.fromSI(((Pipe)DataContext).CalcAutoLength(scale_x, scale_y, i), ((Pipe)DataContext).Length_unk).ToString();
            } else {
                // fixed
                Length.Text = length_fix.ToString();
                // Leaving auto mode unchecks ScaleRecalc, so a later save never rescales from a
                // fixed length.
                ScaleRecalc.IsChecked = false;
            }
        }

        private void Length_Changed(object sender, RoutedEventArgs e) {
            // autoremember value if it's changed        
            double typed = -1;
            // On failure TryParse sets typed to 0, so the -1 starting value does not survive a bad
            // parse.
            double.TryParse(Length.Text.Replace(",", "."), NumberStyles.Any,
                            CultureInfo.InvariantCulture.NumberFormat, out typed);
            // A 0 from text that does not start with "0" counts as unparsable. "abc" becomes -1
            // and is ignored, while "0.5" or "0" are kept. Negative numbers are never stored, and
            // empty text stores 0.
            if (typed == 0 && Length.Text.Length > 0 && Length.Text.Substring(0,1) != "0") typed = -1;
            if (typed >= 0) this.length_fix = typed;
        }

    }
}
