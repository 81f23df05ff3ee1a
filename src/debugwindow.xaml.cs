/*
 * Opens the debug view over the main window's context; a zero App.Log.MaxSize is raised to 1000
 * when it opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Stokes
{
	public partial class DebugWindow : Window
	{
		public DebugWindow(MainWindowVM mainWindowContext)
		{
			DataContext = new DebugWindowVM(mainWindowContext);
			InitializeComponent();
			if (App.Log.MaxSize == 0) {
				App.Log.MaxSize = 1000;
			}
		}
	}
}
