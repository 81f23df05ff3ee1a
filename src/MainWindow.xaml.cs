/*
 * Connects the main window's routed commands, mouse, keyboard and drag-and-drop events to a
 * MainWindowVM view model that the constructor creates and keeps in the static context field. Most
 * can/on handler pairs either call the view model's matching can/on methods or forward to ICommand
 * objects copied from it, so the view model holds the real logic. The constructor's order matters:
 * the view model and its commands are set up before the XAML loads, and the Zoom resource can only
 * be fetched after it. Printing briefly scales and shifts the canvas in Canv, prints it, then
 * resets its transforms.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Stokes
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared view model that every handler reads; it is assigned in the constructor, so no
        /// handler here works before a MainWindow has been built.
        /// </summary>
        public static MainWindowVM context;
        /// <summary>
        /// Assigned after InitializeComponent, so it stays null while the XAML is loading.
        /// </summary>
        public static MainWindow Self;
        /// <summary>
        /// The canvas that onPrint measures and transforms; it is not assigned in this class, so it
        /// must hold the scheme canvas before printing.
        /// </summary>
        public static SchemeCanvas Canv;

        /// <summary>
        /// These command fields are copies of the view model's commands made in the constructor;
        /// the wrapper handlers below call CanExecute and Execute on them, so they are null until
        /// then.
        /// </summary>
        public ICommand Export2PngCommand;
        public ICommand AddPipesCommand;
        public ICommand PropertiesCommand;
        public ICommand BgSetCommand;
        public ICommand BgDelCommand;
        public ICommand BgToggleCommand;
        public ICommand ResizeCommand;
        public ICommand GotoCommand;
        public ICommand LabelsToggleCommand;
        public ICommand DebugCommand;

        private void canClose(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onClose(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void canNew(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canNew();
        }

        private void onNew(object sender, ExecutedRoutedEventArgs e)
        {
            context.onNew(null);
        }

        private void canOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canOpen();
        }

        private void onOpen(object sender, ExecutedRoutedEventArgs e)
        {
            context.onOpen(null);
        }

        private void canSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canSave();
        }

        private void onSave(object sender, ExecutedRoutedEventArgs e)
        {
            context.onSave(null);
        }

        private void canSaveAs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canSaveAs();
        }

        private void onSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            context.onSaveAs(null);
        }

        private void canExport2Png(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canExport2Png();
        }

        private void onExport2Png(object sender, ExecutedRoutedEventArgs e)
        {
            context.onExport2Png(null);
        }

        private void canCut(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cut and Copy are enabled only when at least one object is selected.
            e.CanExecute = context.Scheme.SelectedObjs.Count > 0;
        }

        private void onCut(object sender, ExecutedRoutedEventArgs e)
        {
            context.onCut(null);
        }

        private void canCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.Scheme.SelectedObjs.Count > 0;
        }

        private void onCopy(object sender, ExecutedRoutedEventArgs e)
        {
            context.onCopy(null);
        }

        private void canPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is enabled when the clipboard holds data under the format named after the
            // CopyObjs type, so text or images on the clipboard leave it disabled.
            e.CanExecute = Clipboard.ContainsData(typeof(CopyObjs).Name);
        }

        private void onPaste(object sender, ExecutedRoutedEventArgs e)
        {
            context.onPaste(null);
        }

        private void onSelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            context.Scheme.SelectAll();
        }

        private void canSelectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            // Select All stays disabled on a scheme with no nodes.
            e.CanExecute = context.Scheme.Nodes.Count > 0;
        }

        private void canDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canDel();
        }

        private void onDelete(object sender, ExecutedRoutedEventArgs e)
        {
            context.onDel(null);
        }

        private void canProperties(object sender, CanExecuteRoutedEventArgs e)
        {
            // The availability check passes null, but onProperties forwards the command parameter,
            // so a parameter-dependent CanExecute may judge a different case than Execute
            // receives.
            e.CanExecute = PropertiesCommand.CanExecute(null);
        }

        private void onProperties(object sender, ExecutedRoutedEventArgs e)
        {
            PropertiesCommand.Execute(e.Parameter);
        }

        private void canDecreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            Zoom zoom = context.Zoom;
            // Decrease is allowed only while the current zoom is above the minimum; Increase
            // mirrors this against the maximum.
            e.CanExecute = zoom.zoom100 > zoom.minZoom100;
        }

        private void onDecreaseZoom(object sender, ExecutedRoutedEventArgs e)
        {
            // Both coordinates are passed as NaN, as in every zoom call in this class.
            context.Zoom.Decrease(double.NaN, double.NaN);
        }

        private void canIncreaseZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            Zoom zoom = context.Zoom;
            e.CanExecute = zoom.zoom100 < zoom.maxZoom100;
        }

        private void onIncreaseZoom(object sender, ExecutedRoutedEventArgs e)
        {
            context.Zoom.Increase(double.NaN, double.NaN);
        }

        private void canZoom(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onZoom(object sender, ExecutedRoutedEventArgs e)
        {
            // With no parameter the zoom resets to 100%, which is what the Ctrl+0 bindings rely
            // on, since they carry none. A parameter of "150" gives Set(150, NaN, NaN); text that
            // is not an integer makes int.Parse throw a FormatException.
            int percent = 100;
            if (e.Parameter != null)
                percent = int.Parse(e.Parameter.ToString());
            context.Zoom.Set(percent, double.NaN, double.NaN);
        }

        private void canUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canUndo();
        }

        private void onUndo(object sender, ExecutedRoutedEventArgs e)
        {
            context.onUndo(null);
        }

        private void canRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.canRedo();
        }

        private void onRedo(object sender, ExecutedRoutedEventArgs e)
        {
            context.onRedo(null);
        }

        private void canBgToggle(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = BgToggleCommand.CanExecute(null);
        }

        private void onBgToggle(object sender, ExecutedRoutedEventArgs e)
        {
            BgToggleCommand.Execute(null);
        }

        private void canBgSet(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = BgSetCommand.CanExecute(null);
        }

        private void onBgSet(object sender, ExecutedRoutedEventArgs e)
        {
            BgSetCommand.Execute(null);
        }

        private void canBgDel(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = BgDelCommand.CanExecute(null);
        }

        private void onBgDel(object sender, ExecutedRoutedEventArgs e)
        {
            BgDelCommand.Execute(null);
        }

        private void canResize(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeCommand.CanExecute(null);
        }

        private void onResize(object sender, ExecutedRoutedEventArgs e)
        {
            ResizeCommand.Execute(null);
        }

        private void canGoto(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = GotoCommand.CanExecute(null);
        }

        private void onGoto(object sender, ExecutedRoutedEventArgs e)
        {
            GotoCommand.Execute(null);
        }

        private void canAddPipes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = AddPipesCommand.CanExecute(null);
        }

        private void onAddPipes(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike the other forwarded commands, Add Pipes receives the view model's ClickedObj
            // as its parameter.
            AddPipesCommand.Execute(context.ClickedObj);
        }

        private void canAbout(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onAbout(object sender, ExecutedRoutedEventArgs e)
        {
            // About, Settings, Mass Edit and Min Diameters open as modal dialogs, while the
            // registration window below uses Show and returns at once.
            AboutWindow window = new AboutWindow();
            window.ShowDialog();
        }

        private void canHelp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // The help page path is built from the current translation language and opened by
            // Process.Start with the system's default handler.
            string lang = App.Trans.Lang;
            System.Diagnostics.Process.Start("http://www.pipe-tools.example/" + lang + "/help/?utm_source=stokes&utm_medium=program&utm_campaign=main&utm_content=help");
        }

        private void canPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onPrint(object sender, ExecutedRoutedEventArgs e)
        {
            // PDF mode applies only when the parameter's text is exactly "PDF", with matching
            // case.
            bool toPdf = e.Parameter != null && e.Parameter.ToString() == "PDF";

            PrintDialog dialog = new PrintDialog();
            // A cancelled or closed dialog gives false through GetValueOrDefault, so the method
            // returns before the canvas or selection is touched.
            if (!dialog.ShowDialog().GetValueOrDefault())
                return;

            // The selection is cleared so that selection state is not part of the printed visual.
            context.Scheme.UnselectAll();

            double pageWidth = dialog.PrintableAreaWidth;
            double pageHeight = dialog.PrintableAreaHeight;
            double scale = 1d;
            double offsetTop = 0d;
            double offsetLeft = 0d;

            // In PDF mode the scale stays at 1 with no offsets, so the canvas prints at its own
            // size from the top-left corner. Otherwise the side that limits the fit is chosen by
            // comparing aspect ratios, and the 0.97 factor leaves a 3% margin.
            if (!toPdf)
            {
                // fit the scheme to the page with a small margin and center it
                if (pageWidth / pageHeight <= Canv.Width / Canv.Height)
                    scale = 0.97 * pageWidth / Canv.Width;
                else
                    scale = 0.97 * pageHeight / Canv.Height;
                // Example: a page of 800x1000 has a ratio of 0.8, and a canvas of 2000x1000 has a
                // ratio of 2; since 0.8 <= 2, the scale is 0.97*800/2000 = 0.388. The printed
                // canvas is then 776x388, so offsetTop = (1000-388)/2 = 306 and offsetLeft =
                // (800-776)/2 = 12.
                offsetTop = (pageHeight - Canv.Height * scale) / 2d;
                offsetLeft = (pageWidth - Canv.Width * scale) / 2d;
            }

            // The scale goes into LayoutTransform, which changes the size WPF lays out and prints,
            // while the centring shift goes into RenderTransform, which only moves the drawing
            // without a new layout pass.
            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.ScaleY = scale;
            scaleTransform.ScaleX = scale;
            TranslateTransform translateTransform = new TranslateTransform();
            translateTransform.X = offsetLeft;
            translateTransform.Y = offsetTop;

            TransformGroup layoutGroup = new TransformGroup();
            layoutGroup.Children.Add(scaleTransform);
            Canv.LayoutTransform = layoutGroup;
            TransformGroup renderGroup = new TransformGroup();
            renderGroup.Children.Add(translateTransform);
            Canv.RenderTransform = renderGroup;

            // The job description is built from the current document's window title.
            dialog.PrintVisual(Canv, context.Saves.WindowTitle + " — Стокс");

            // Restoring resets the same ScaleTransform instance to 1 and installs an empty render
            // group, so the canvas returns to its unscaled, unshifted state on screen.
            scaleTransform.ScaleY = 1d;
            scaleTransform.ScaleX = 1d;
            TransformGroup restoreGroup = new TransformGroup();
            restoreGroup.Children.Add(scaleTransform);
            Canv.LayoutTransform = restoreGroup;
            Canv.RenderTransform = new TransformGroup();
        }

        private void canReg(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onReg(object sender, ExecutedRoutedEventArgs e)
        {
            RegWindow window = new RegWindow();
            window.Show();
        }

        private void canSettings(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onSettings(object sender, ExecutedRoutedEventArgs e)
        {
            SettingsWindow window = new SettingsWindow();
            window.ShowDialog();
        }

        private void canMassEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.Scheme.Nodes.Count > 0;
        }

        private void onMassEdit(object sender, ExecutedRoutedEventArgs e)
        {
            MassEditWindow window = new MassEditWindow();
            window.ShowDialog();
        }

        private void canMinDiameters(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = context.Scheme.Pipes.Count > 0;
        }

        private void onMinDiameters(object sender, ExecutedRoutedEventArgs e)
        {
            MinDiamsWindow window = new MinDiamsWindow();
            window.ShowDialog();
        }

        private void canLabelsToggle(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onLabelsToggle(object sender, ExecutedRoutedEventArgs e)
        {
            LabelsToggleCommand.Execute(null);
        }

        private void canDebug(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void onDebug(object sender, ExecutedRoutedEventArgs e)
        {
            DebugCommand.Execute(null);
        }

        public MainWindow()
        {
            // The view model is created and assigned before InitializeComponent, and its commands
            // are copied before it as well, so bindings and the wrapper handlers find them in
            // place once the XAML is loaded.
            DataContext = new MainWindowVM(this);
            context = DataContext as MainWindowVM;

            Export2PngCommand = context.Export2PngCommand;
            PropertiesCommand = context.PropertiesCommand;
            AddPipesCommand = context.AddPipesCommand;
            BgSetCommand = context.BgSetCommand;
            BgDelCommand = context.BgDelCommand;
            BgToggleCommand = context.BgToggleCommand;
            ResizeCommand = context.ResizeCommand;
            GotoCommand = context.GotoCommand;
            LabelsToggleCommand = context.LabelsToggleCommand;
            DebugCommand = context.DebugCommand;

            InitializeComponent();
            // The window's resources exist only after InitializeComponent, so the Zoom lookup on
            // the next line must come after it; FindResource throws if the key is missing, and the
            // as cast gives null if the resource is not a Zoom.
            Self = this;
            ((MainWindowVM)DataContext).Zoom = FindResource("Zoom") as Zoom;

            // Registration and update checks run on two threads of their own at below-normal
            // priority, in parallel with the UI. Because IsBackground is left false, either thread
            // can keep the process running after the window closes.
            new Thread(context.CheckReg) { Priority = ThreadPriority.BelowNormal }.Start();
            new Thread(context.CheckUpdates) { Priority = ThreadPriority.BelowNormal }.Start();

            // These shortcuts are added in code: Ctrl+Plus and Ctrl+Minus step the zoom, Ctrl+0 on
            // either keyboard row resets it to 100%, and Ctrl+Shift+S and Ctrl+Shift+Z give Save
            // As and Redo.
            InputBindings.Add(new KeyBinding(NavigationCommands.IncreaseZoom, Key.OemPlus, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(NavigationCommands.Zoom, Key.D0, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(NavigationCommands.Zoom, Key.NumPad0, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(NavigationCommands.DecreaseZoom, Key.OemMinus, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(ApplicationCommands.SaveAs, Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Redo, Key.Z, ModifierKeys.Control | ModifierKeys.Shift));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled whenever the view model's Close returns false.
            e.Cancel = !context.Close();
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            // Every drag is accepted as a move whatever its content; Window_Drop does the
            // filtering.
            e.Effects = DragDropEffects.Move;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only the first dropped file is considered, and the extension check ignores case, so
            // "scheme.STKS" opens too; any other file, or a drop that is not files, is ignored.
            if (files != null && files.Length != 0 && string.Equals(Path.GetExtension(files[0]), ".stks", StringComparison.InvariantCultureIgnoreCase))
                context.Open(files[0]);
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Zoom reacts only when the wheel event starts on a ScrollViewer itself, compared by
            // exact type, so wheel events that start on other elements are left to their default
            // handling.
            if (e.OriginalSource.GetType() != typeof(ScrollViewer))
                return;
            // A zero delta is ignored; any other delta moves the zoom by exactly one step, however
            // large the delta is.
            if (e.Delta == 0)
                return;

            if (e.Delta > 0)
                context.Zoom.Increase(double.NaN, double.NaN);
            else
                context.Zoom.Decrease(double.NaN, double.NaN);
            // Marking the event handled keeps the ScrollViewer from also scrolling on the same
            // wheel turn.
            e.Handled = true;
        }

        private void ScrollViewer_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
                return;

            // With something selected, the first Escape only clears the selection; the next
            // Escape, with nothing selected, sets IsActiveNull.
            if (context.Scheme.SelectedObjs.Count > 0)
            {
                context.Scheme.UnselectAll();
                return;
            }
            context.IsActiveNull = true;
        }

        /// <summary>
        /// The sender must be a TextBox whose DataContext is a Pipe, or the casts throw
        /// InvalidCastException; the pipe raises change notices for all its properties before the
        /// view model is told that the scheme changed.
        /// </summary>
        private void PipesTable_Changed(object sender, RoutedEventArgs e)
        {
            ((Pipe)((TextBox)sender).DataContext).RaiseAllPropertiesChanged();
            context.SchemeChanged();
        }

        protected void LinkClick_update(object sender, RoutedEventArgs e)
        {
            // The update link opens a language-specific page the same way onHelp opens the help
            // page.
            string lang = App.Trans.Lang;
            System.Diagnostics.Process.Start("http://www.pipe-tools.example/" + lang + "/?utm_source=stokes&utm_medium=program&utm_campaign=main&utm_content=update");
        }
    }
}
