/*
 * Settings dialog over SettingsWindowVM. OK, Apply and Enter call Save, and OK and Enter also
 * close the window. Cancel and Escape close without saving, so edits stay in the view model until
 * they are saved.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Stokes
{
	public partial class SettingsWindow : Window
	{	
		public SettingsWindow()
		{
			DataContext = new SettingsWindowVM();
			InitializeComponent();
		}


//Events
		protected void Ok_Click(object sender, RoutedEventArgs e){
			((SettingsWindowVM)this.DataContext).Save();
			Close();
		}

		protected void Cancel_Click(object sender, RoutedEventArgs e){
			Close();
		}

		protected void Apply_Click(object sender, RoutedEventArgs e){
			((SettingsWindowVM)this.DataContext).Save();
		}

		protected void KeyPress(object sender, KeyEventArgs e){
			if (e.Key == Key.Return) {
				((SettingsWindowVM)this.DataContext).Save();
				this.Close();
			}
			if (e.Key == Key.Escape) {
				this.Close();
			}
		}
//Events
	}
}
