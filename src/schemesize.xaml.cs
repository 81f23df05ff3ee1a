/*
 * Dialog for the size, scales and length of a Scheme. The constructor saves the starting width,
 * height and scales as a baseline. While Move is checked, typing a width or height recomputes the
 * scale fields so that scale times size stays the same. save writes the bound fields, and if the
 * size or scale changed it resizes and rescales the scheme, records an undo step and resets the
 * baseline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace Stokes
{
    public partial class SchemeSize : Window {

        protected int w0;
        protected int h0;
        protected double sx0;
        protected double sy0;

        public SchemeSize(Scheme scheme)
        {
            this.DataContext = scheme;
            w0 = scheme.Width;
            h0 = scheme.Height;
            sx0 = scheme.ScaleX;
            sy0 = scheme.ScaleY;
            InitializeComponent();
            Width.Focus();
            AutoLength_Changed(null, null);
        }

        private void Move_Checked(object sender, RoutedEventArgs e) {
            RecalcScales();
        }
        private void Scale_KeyUp(object sender, KeyEventArgs e) {
            if (Move.IsChecked == true) { RecalcScales(); }
        }

        private void RecalcScales() {
            int w = 0;
            int h = 0;
            int parsed = 1;
            // Text that doesn't parse, or any value below 50, leaves w or h at 0, and the guards
            // below then skip that scale field.
            if (Int32.TryParse(Width.Text, out parsed) && parsed >= 50) { w = parsed; }
            if (Int32.TryParse(Height.Text, out parsed) && parsed >= 50) { h = parsed; }
            // The scale is kept in proportion to the size: with sx0 = 2 and w0 = 1000, a width of
            // 500 gives 4 in SI, which is then converted to the scheme's length unit.
            double sx = Calc.fromSI(sx0 * w0 / w, MainWindow.context.Scheme.Length_unk);
            if (sx > 0 && w > 0) { ScaleX.Text = sx.ToString(); }
            double sy = Calc.fromSI(sy0 * h0 / h, MainWindow.context.Scheme.Length_unk);
            if (sy > 0 && h > 0) { ScaleY.Text = sy.ToString(); }
        }

        private void AutoLength_Changed(object sender, RoutedEventArgs e) {
            // The constructor calls this directly, and the guard stops it while the window is
            // still being built.
            if (!this.IsInitialized) { return; }
            // With no selection the index counts as 0; the Length field and its unit show only for
            // the first entry.
            int i = AutoLength.SelectedItem != null ? AutoLength.SelectedIndex : 0;
            Length.Visibility = (i <= 0 ? Visibility.Visible : Visibility.Collapsed);
            Length_un.Visibility = (i <= 0 ? Visibility.Visible : Visibility.Collapsed);
        }

        protected void Ok_Click(object sender, RoutedEventArgs e) { save(); Close(); }
        protected void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        protected void Apply_Click(object sender, RoutedEventArgs e) { save(); }

        protected void save()
        {
            bool m = (Move.IsChecked == true);
            int w = MainWindow.context.Scheme.Width;
            int h = MainWindow.context.Scheme.Height;
            int parsed = 1;
            // A width or height that doesn't parse or is below 50 keeps the scheme's current size.
            if (Int32.TryParse(Width.Text, out parsed) && parsed >= 50) { w = parsed; }
            if (Int32.TryParse(Height.Text, out parsed) && parsed >= 50) { h = parsed; }
            ScaleX.Text = ScaleX.Text.Replace(",", ".");
            ScaleY.Text = ScaleY.Text.Replace(",", ".");
            ScaleX.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            ScaleY.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            Length.Text = Length.Text.Replace(",", ".");
            double d = -1;
            Double.TryParse(Length.Text, out d);
            // A negative length is not written to the scheme.
            if (d >= 0) { Length.GetBindingExpression(TextBox.TextProperty).UpdateSource(); }
            AutoLength.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateSource();
            // Scales are compared with the baseline sx0 and sy0 because the scale bindings were
            // already written above, so the scheme's current scale already holds the new value.
            if (w != MainWindow.context.Scheme.Width || h != MainWindow.context.Scheme.Height 
                || sx0 != MainWindow.context.Scheme.ScaleX || sy0 != MainWindow.context.Scheme.ScaleY)
            {
                ((Scheme)this.DataContext).Resize(w, h, m);
                // Rescale returns a count; only when it is above 0 is the undo scheme
                // recalculated, after the undo step has been added.
                int changed = ((Scheme)this.DataContext).Rescale(1);
                MainWindow.context.Saves.AddUndo();
                if (changed > 0) { MainWindow.context.Saves.CurrentUndoScheme.Recalc(); }                
                // The baseline is reset so that a later Apply, or Move recalculation, works from
                // the new size and scales.
                w0 = ((Scheme)this.DataContext).Width;
                h0 = ((Scheme)this.DataContext).Height;
                sx0 = ((Scheme)this.DataContext).ScaleX;
                sy0 = ((Scheme)this.DataContext).ScaleY;
            }
        }

    }
}
