/*
 * Code-behind for the About dialog. The view model is set as DataContext before the XAML loads.
 * Each link handler opens a web page whose path starts with the current two-letter language code
 * from App.Trans, so the page matches the interface language.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Stokes
{
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			DataContext = new AboutWindowVM();
			InitializeComponent();
		}

//Events
		protected void LinkClick_new(object sender, RoutedEventArgs e) {
			string lang = App.Trans.Lang;
			Process.Start("http://pipe-tools.example/"+lang+"/?utm_source=stokes&utm_medium=program&utm_campaign=about&utm_content=new");
		}
		protected void LinkClick_help(object sender, RoutedEventArgs e) {
			string lang = App.Trans.Lang;
			Process.Start("http://pipe-tools.example/"+lang+"/help/?utm_source=stokes&utm_medium=program&utm_campaign=about&utm_content=help");
		}
		protected void LinkClick_license(object sender, RoutedEventArgs e) {
			string lang = App.Trans.Lang;
			Process.Start("http://pipe-tools.example/"+lang+"/license/?utm_source=stokes&utm_medium=program&utm_campaign=about&utm_content=license");
		}
		/// <summary>
		/// Enter and Escape both close the dialog, as the OK button does.
		/// </summary>
		protected void KeyPress(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return || e.Key == Key.Escape) {
				this.Close();
			}
		}
		protected void OkbtnClick(object sender, RoutedEventArgs e) {
			this.Close();
		}
//Events
	}
}
