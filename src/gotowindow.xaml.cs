/*
 * Dialog that jumps to a node or pipe by its numeric Id. The Ids of the scheme's nodes and pipes
 * are indexed so the input can be checked as the user types. On OK, the match is selected on its
 * own and the main view is centred on it. When exactly one object is selected, its Id is filled in
 * and selected so it can be typed over.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Stokes
{
	public partial class GotoWindow : Window
	{	
		/// <summary>
		/// Pipes are added after nodes, so a pipe that shares a node's Id replaces that node here.
		/// </summary>
		private Dictionary<int, Obj> objs = new Dictionary<int, Obj>();

		public GotoWindow(Scheme scheme)
		{
			DataContext = scheme;
			InitializeComponent();

			foreach (var item in scheme.Nodes) {
				objs[item.Id] = item;
			}
			foreach (var item in scheme.Pipes) {
				objs[item.Id] = item;
			}
			if (scheme.SelectedObjs.Count == 1) {
				Id.Text = scheme.SelectedObjs[0].Id.ToString();
			}
			Id.Focus();
			Id.Select(0, Id.Text.Length);
		}


//Events
		private void Id_Check(object sender, RoutedEventArgs e){
			// TryParse sets id to 0 on failure, so unparsable text counts as valid only if some
			// object has Id 0. For empty text the hint is Hidden rather than Collapsed, so it
			// keeps its layout space.
			int id = -1;
			int.TryParse(Id.Text, out id);
			if (objs.ContainsKey(id)) {
				Comment.Visibility = Visibility.Collapsed;
				Ok.IsEnabled = true;
			}else{
				Comment.Visibility =  Id.Text != "" ?Visibility.Visible : Visibility.Hidden;
				Ok.IsEnabled = false;
			}
		}

		protected void Ok_Click(object sender, RoutedEventArgs e){
			find();
			Close();
		}

		protected void Cancel_Click(object sender, RoutedEventArgs e){
			Close();
		}

		protected void find() {
			int id = -1;
			int.TryParse(Id.Text, out id);
			if (id < 0) {
				return;
			}

			Obj found = null;
			Scheme scheme = (Scheme)this.DataContext;
			foreach (Node node in scheme.Nodes) {
				if (node.Id == id) {
					found = node;
					break;
				}
			}
			if (found == null) {
				foreach (Pipe pipe in scheme.Pipes) {
					if (pipe.Id == id) {
						found = pipe;
						break;
					}
				}
			}

			if (found == null) {
				return;
			}

			((Scheme)this.DataContext).UnselectAll();
			((Scheme)this.DataContext).Select(found);

			// A pipe is centred at the integer midpoint of its two nodes: for example, nodes at X
			// 10 and 15 give 12.
			int x, y = 0;
			if (found.GetType() == typeof(Pipe)) {
				x = (((Pipe)found).Node1.X + ((Pipe)found).Node2.X) / 2;
				y = (((Pipe)found).Node1.Y + ((Pipe)found).Node2.Y) / 2;
			}else{
				x = ((Node)found).X; 
				y = ((Node)found).Y; 
			}

			((System.Windows.Input.ICommand)MainWindow.context.CenterCommand).Execute(new Point(x, y));
		}
//Events
	}
}
