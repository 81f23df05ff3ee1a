/*
 * Property dialogs for reductor, source and splitter nodes, each using the node itself as
 * DataContext. Typed values stay in the text boxes until save pushes each field into the node by
 * calling UpdateSource on its binding. OK or Enter saves and closes, Apply only saves, and Cancel
 * or Escape closes without saving. Picking a preset in a combo box fills matching text boxes from
 * the node's Dictionary, converting each stored SI value to that field's unit. After a save the
 * scheme is rescaled if the altitude changed, and the main window context is told the scheme
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Globalization;
using System.Windows.Input;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Stokes 
{
    public partial class ReductorProperties : Window {

        /// <summary>
        /// DataContext is set before InitializeComponent, so the bindings the XAML creates find the
        /// node from the start.
        /// </summary>
        public ReductorProperties(Reductor o) {
            this.DataContext = o;
            InitializeComponent();
        }

        protected void Ok_Click(object sender, RoutedEventArgs e) {
            save(); Close();
        }
        protected void Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        protected void Apply_Click(object sender, RoutedEventArgs e) {
            save();
        }

        /// <summary>
        /// Return acts like OK and Escape like Cancel; Handled stops the key from going to other
        /// handlers.
        /// </summary>
        protected void KeyPress(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) { save(); e.Handled = true; Close(); }
            if (e.Key == Key.Escape) { e.Handled = true; Close(); }
        }

        /// <summary>
        /// Commas are replaced by dots before the bindings are updated, so a value typed as 1,5
        /// reaches the node as 1.5.
        /// </summary>
        protected void save()
        {
            // The altitude is read before any binding writes to the node, so the check after the
            // updates can see a change.
            double oldAltitude = ((Node)this.DataContext).Altitude; 
            OutputPressure.Text = OutputPressure.Text.Replace(",", ".");
            Altitude.Text = Altitude.Text.Replace(",", ".");
            Max_Debit.Text = Max_Debit.Text.Replace(",", ".");
            Min_InputPressure.Text = Min_InputPressure.Text.Replace(",", ".");
            Max_InputPressure.Text = Max_InputPressure.Text.Replace(",", ".");
            // Only the fields listed here are written; a new text box in the XAML also needs its
            // own UpdateSource call.
            Name.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Color.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
            OutputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Altitude.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_Debit.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Min_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            ((Reductor)this.DataContext).RaiseAllPropertiesChanged();
            // Rescale(1) runs only when the altitude actually differs, for example 100 to 120;
            // typing the same value again skips it.
            if (oldAltitude != ((Node)this.DataContext).Altitude) { MainWindow.context.Scheme.Rescale(1); }
            // SchemeChanged is called on every save, even when no value changed.
            MainWindow.context.SchemeChanged();
        }


        /// <summary>
        /// The selected item's text is the key into the node's Dictionary; an item with no entry
        /// returns and leaves every field as it is. Values are only copied into text boxes, so
        /// nothing reaches the node until save runs.
        /// </summary>
        protected void Selector_Changed(object sender, SelectionChangedEventArgs e)
        {
            String sel = ((ComboBox)sender).SelectedItem.ToString();
            if (!((Reductor)this.DataContext).Dictionary.ContainsKey(sel)) { return; }
            Dictionary<String, Double> dict = ((Reductor)this.DataContext).Dictionary[sel];
            foreach (FrameworkElement c in Grid.Children)
            {
                // The type test is exact, so controls derived from TextBox are skipped.
                if (c.GetType() != typeof(TextBox)) { continue; }
                if (!dict.ContainsKey(c.Name)) { continue; }
                // A text box is filled only if Reductor has a property named after it with _unk
                // added; for example Max_Debit needs Max_Debit_unk.
                if (typeof(Reductor).GetProperty(c.Name + "_unk") == null) { continue; }
                // The unit comes from the node by reflection. The converted number is written with
                // the invariant culture, so it uses a dot, as save expects.
                String unk = typeof(Reductor).GetProperty(c.Name + "_unk").GetValue(this.DataContext, null).ToString();
                ((TextBox)c).Text = Calc.fromSI(dict[c.Name], unk).ToString(CultureInfo.InvariantCulture);
            }
        }

    }

    public partial class SourceProperties : Window {

        public SourceProperties(Source o) {
            this.DataContext = o;
            InitializeComponent();
        }

        protected void Ok_Click(object sender, RoutedEventArgs e) {
            save(); Close();
        }
        protected void Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        protected void Apply_Click(object sender, RoutedEventArgs e) {
            save();
        }

        protected void KeyPress(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) { save(); e.Handled = true; Close(); }
            if (e.Key == Key.Escape) { e.Handled = true; Close(); }
        }

        /// <summary>
        /// Unlike the reductor dialog, this one writes only name, color, output pressure, altitude
        /// and maximum debit.
        /// </summary>
        protected void save()
        {
            double oldAltitude = ((Node)this.DataContext).Altitude;
            Altitude.Text = Altitude.Text.Replace(",", ".");
            Max_Debit.Text = Max_Debit.Text.Replace(",", ".");
            OutputPressure.Text = OutputPressure.Text.Replace(",", ".");
            Name.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Color.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
            OutputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Altitude.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_Debit.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            ((Source)this.DataContext).RaiseAllPropertiesChanged();
            if (oldAltitude != ((Node)this.DataContext).Altitude) { MainWindow.context.Scheme.Rescale(1); }
            MainWindow.context.SchemeChanged();
        }

        /// <summary>
        /// Works like the reductor version, but looks up the _unk properties on Source.
        /// </summary>
        protected void Selector_Changed(object sender, SelectionChangedEventArgs e)
        {
            String sel = ((ComboBox)sender).SelectedItem.ToString();
            if (!((Source)this.DataContext).Dictionary.ContainsKey(sel)) { return; }
            Dictionary<String, Double> dict = ((Source)this.DataContext).Dictionary[sel];
            foreach (FrameworkElement c in Grid.Children)
            {
                if (c.GetType() != typeof(TextBox)) { continue; }
                if (!dict.ContainsKey(c.Name)) { continue; }
                if (typeof(Source).GetProperty(c.Name + "_unk") == null) { continue; }
                String unk = typeof(Source).GetProperty(c.Name + "_unk").GetValue(this.DataContext, null).ToString();
                ((TextBox)c).Text = Calc.fromSI(dict[c.Name], unk).ToString(CultureInfo.InvariantCulture);
            }
        }

    }

    public partial class SplitterProperties : Window {

        public SplitterProperties(Splitter o) {
            this.DataContext = o;
            InitializeComponent();
        }

        protected void Ok_Click(object sender, RoutedEventArgs e) {
            save(); Close();
        }
        protected void Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        protected void Apply_Click(object sender, RoutedEventArgs e) {
            save();
        }

        protected void KeyPress(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) { save(); e.Handled = true; Close(); }
            if (e.Key == Key.Escape) { e.Handled = true; Close(); }
        }

        /// <summary>
        /// Writes name, color, altitude and the minimum and maximum input pressure; a splitter has
        /// no output pressure or debit field here.
        /// </summary>
        protected void save()
        {
            double oldAltitude = ((Node)this.DataContext).Altitude;
            Altitude.Text = Altitude.Text.Replace(",", ".");
            Min_InputPressure.Text = Min_InputPressure.Text.Replace(",", ".");
            Max_InputPressure.Text = Max_InputPressure.Text.Replace(",", ".");
            Name.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Color.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
            Altitude.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Min_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Max_InputPressure.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            ((Splitter)this.DataContext).RaiseAllPropertiesChanged();
            if (oldAltitude != ((Node)this.DataContext).Altitude) { MainWindow.context.Scheme.Rescale(1); }
            MainWindow.context.SchemeChanged();
        }

        /// <summary>
        /// Works like the reductor version, but looks up the _unk properties on Splitter.
        /// </summary>
        protected void Selector_Changed(object sender, SelectionChangedEventArgs e)
        {
            String sel = ((ComboBox)sender).SelectedItem.ToString();
            if (!((Splitter)this.DataContext).Dictionary.ContainsKey(sel)) { return; }
            Dictionary<String, Double> dict = ((Splitter)this.DataContext).Dictionary[sel];
            foreach (FrameworkElement c in Grid.Children)
            {
                if (c.GetType() != typeof(TextBox)) { continue; }
                if (!dict.ContainsKey(c.Name)) { continue; }
                if (typeof(Splitter).GetProperty(c.Name + "_unk") == null) { continue; }
                String unk = typeof(Splitter).GetProperty(c.Name + "_unk").GetValue(this.DataContext, null).ToString();
                ((TextBox)c).Text = Calc.fromSI(dict[c.Name], unk).ToString(CultureInfo.InvariantCulture);
            }
        }


    }
}
