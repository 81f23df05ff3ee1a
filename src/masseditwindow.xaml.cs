/*
 * Mass-edit dialog whose changes are held in MassEditWindowVM. They are written only by Save,
 * which OK, Apply and Enter call. Cancel and Escape close the window without saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Stokes
{
	public partial class MassEditWindow : Window
	{	
		public MassEditWindow()
		{
			DataContext = new MassEditWindowVM();
			InitializeComponent();
		}


//Events
		protected void Ok_Click(object sender, RoutedEventArgs e){
			((MassEditWindowVM)this.DataContext).Save();
			Close();
		}

		protected void Cancel_Click(object sender, RoutedEventArgs e){
			Close();
		}

		protected void Apply_Click(object sender, RoutedEventArgs e){
			((MassEditWindowVM)this.DataContext).Save();
		}

		protected void NameFocused(object sender, RoutedEventArgs e){
			((TextBox)sender).Text = ((TextBox)sender).Text.Replace("\t", "");
		}

		/// <summary>
		/// Handled is set so that the key is not processed any further once the window has saved
		/// and closed.
		/// </summary>
		protected void KeyPress(object sender, KeyEventArgs e){
			if (e.Key == Key.Return) {
				((MassEditWindowVM)this.DataContext).Save();
				e.Handled = true;
				this.Close();
			}
			if (e.Key == Key.Escape) {
				e.Handled = true;
				this.Close();
			}
		}

		/// <summary>
		/// Selection changes can fire during InitializeComponent, before the named controls exist,
		/// and the IsInitialized guard skips that case. Only the value 0 shows the manual length
		/// field; any other value, or no selection, hides it. The length text is cleared in every
		/// case.
		/// </summary>
		protected void Autolength_Changed(object sender, RoutedEventArgs e){
			if (!this.IsInitialized) {
				return;
			}
			int val = Autolength.SelectedItem != null ? (int)Autolength.SelectedValue : -1;
			if (val == 0) {
				Length_un.Visibility = Visibility.Visible;
				Length.Visibility = Visibility.Visible;
			}else{
				Length_un.Visibility = Visibility.Collapsed;
				Length.Visibility = Visibility.Collapsed;
			}
			Length.Text = "";
		}
//Events
	}
}
