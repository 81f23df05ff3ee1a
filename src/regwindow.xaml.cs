/*
 * Registration dialog. On opening, the serial box gets focus with its text selected. Enter in that
 * box calls the view model's onChangeReg, Escape closes the window, and the buy link opens a page
 * under the current language code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Stokes
{
	public partial class RegWindow : Window
	{
		public RegWindow()
		{
			DataContext = new RegWindowVM();
			InitializeComponent();
			NewSerial.Focus();
			NewSerial.Select(0, NewSerial.Text.Length);
		}

//Events
		protected void LinkClick_buy(object sender, RoutedEventArgs e) {
			string lang = App.Trans.Lang;
			Process.Start("http://pipe-tools.example/"+lang+"/buy/?utm_source=stokes&utm_medium=program&utm_campaign=reg&utm_content=buy");
		}

		protected void KeyPress(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == Key.Escape) {
				this.Close();
			}
		}

		protected void KeyPressNewSerial(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == Key.Return) {
				((RegWindowVM)this.DataContext).onChangeReg(null);
			}
			if (e.Key == Key.Escape) {
				this.Close();
			}
		}

		/// <summary>
		/// Clicking the box clears it only while it still holds the translated prompt text, so a
		/// serial the user has typed is left alone. If the prompt key is missing, the prompt is
		/// taken as an empty string.
		/// </summary>
		private void MouseDownNewSerial(Object sender, System.Windows.Input.MouseButtonEventArgs e) {
			string message = App.Trans.Translates.ContainsKey("reg_enter_here") ? App.Trans.Translates["reg_enter_here"] : "";
			if (((RegWindowVM)this.DataContext).NewSerial == message) {
				((RegWindowVM)this.DataContext).NewSerial = "";
			}
		}
		protected void ClosebtnClick(object sender, RoutedEventArgs e) {
			this.Close();
		}
//Events
	}
}
