/*
 * Starts the program: builds the main window, keeps a reference to the Scheme held by its
 * MainWindowVM, shows the window, then opens the file named as the first command-line argument
 * when it ends in .stks, or starts a new scheme otherwise. It also holds the drawing RenderParams
 * and static shared Log and Trans instances, plus the start time in ticks.
 */
using System;
using System.Windows;
using System.IO;

namespace Stokes {
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application {
        //контекст рисования
        public RenderParams _renderParams = new RenderParams();
        //контекст системы
        protected Scheme _scheme;

        public const bool IsBeta = false;
        public static long TStart = DateTime.Now.Ticks;
        public static Log Log = new Log();
        protected static Trans _trans = new Trans();

        private void App_Startup(object sender, StartupEventArgs e) {
            String fname = "";
            // The extension check ignores case, so plan.STKS is opened too; any other first
            // argument is ignored and New runs.
            if (e.Args.Length > 0 && string.Equals(Path.GetExtension(e.Args[0]), ".stks", StringComparison.InvariantCultureIgnoreCase)) { fname = e.Args[0]; }
            MainWindow mainWindow = new MainWindow();
            this._scheme = ((MainWindowVM)mainWindow.DataContext).Scheme;
            mainWindow.Show();
            if (fname != "") { ((MainWindowVM)mainWindow.DataContext).Open(fname); } else { ((MainWindowVM)mainWindow.DataContext).New(); }
        }

        public static Trans Trans { get { return _trans; } }
        public RenderParams RenderParams { get { return _renderParams; } set { _renderParams = value; } }
        public Scheme Scheme { get { return this._scheme; } }

    }
}
