/*
 * Dialog over MinDiamsWindowVM. The Run button starts the view model's work. Choosing an entry in
 * the diameters combo box lists that entry's diameters in the view model's Diameters text, one per
 * line, converted from SI into the user's diameter unit.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace Stokes
{
	public partial class MinDiamsWindow : Window
	{	
		public MinDiamsWindow()
		{
			DataContext = new MinDiamsWindowVM();
			InitializeComponent();
		}


//Events
		protected void Run_Click(object sender, RoutedEventArgs e){
			((MinDiamsWindowVM)this.DataContext).Run();
		}

		protected void Close_Click(object sender, RoutedEventArgs e){
			base.Close();
		}

		/// <summary>
		/// Enter saves but keeps the window open; only Escape closes it.
		/// </summary>
		protected void KeyPress(object sender, KeyEventArgs e){
			if (e.Key == Key.Return) {
				((MinDiamsWindowVM)this.DataContext).Save();
				e.Handled = true;
			}
			if (e.Key == Key.Escape) {
				e.Handled = true;
				base.Close();
			}
		}

		protected void DiamsSelector_Changed(object sender, SelectionChangedEventArgs e){
			string key = ((ComboBox)sender).SelectedItem.ToString();
			if (!((MinDiamsWindowVM)this.DataContext).DiamsDictionary.ContainsKey(key)) {
				return;
			}
			List<double> diams = ((MinDiamsWindowVM)this.DataContext).DiamsDictionary[key];

			// The invariant culture keeps a dot as the decimal separator, so a value of 0.05 is
			// written as "0.05" whatever the system locale is.
			string list = "";
			string un = Properties.Settings.Default.un_Diameter;
			foreach (double item in diams) {
				list += Calc.fromSI(item, un).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
			}

			((MinDiamsWindowVM)this.DataContext).Diameters = list;
		}
//Events
	}
}
