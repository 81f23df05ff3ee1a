/*
 * Backs a debug window that takes the main window's view model, keeps its Scheme, Zoom and Saves,
 * and exposes Log and Trans straight from App. Every command is built once in the constructor and
 * writes to App.Log. The tests command opens chosen .stks files through Saves and logs each
 * object's CheckErrs result. The Do1–Do5 commands forward to debug hooks on
 * MainWindow.context.Scheme. The properties are read-only, so change notice comes only through
 * RaiseAllPropertiesChanged.
 */
using MathNet.Numerics.LinearAlgebra;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Stokes
{
	/// <summary>
	/// Binding target for the debug window; it holds no state of its own beyond references taken
	/// from the main view model.
	/// </summary>
	public class DebugWindowVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler	PropertyChanged;

		//-------------------------------------------------------------------------------------------------
		public Scheme						Scheme
		{
			get { return _scheme; }
		}
		protected Scheme					_scheme;
		public Zoom							Zoom
		{
			get { return _zoom; }
		}
		protected Zoom						_zoom;
		public Saves						Saves
		{
			get { return _saves; }
		}
		protected Saves						_saves;
		public Log							Log
		{
			// Not stored: each read goes to App.Log, so it follows whatever App currently holds.
			get { return App.Log; }
		}
		public Trans						Trans
		{
			get { return App.Trans; }
		}

		//-------------------------------------------------------------------------------------------------
		public DebugWindowVM(MainWindowVM context)
		{
			// These references are copied once, so if the context later replaces its Scheme, Zoom
			// or Saves, this view model keeps the old objects.
			_scheme				= context.Scheme;
			_zoom				= context.Zoom;
			_saves				= context.Saves;
						
			// Each command gets an execute and a can-execute delegate; every can-* method here
			// returns true.
			ClearCommand		= new SchemeICommand(onClear			, canClear			);
			StksTestsCommand	= new SchemeICommand(onStksTests		, canStksTests		);
			SpyCommand			= new SchemeICommand(onSpy				, canSpy			);
			FillCommand			= new SchemeICommand(onFill				, canFill			);
			OneStepCommand		= new SchemeICommand(onOneStep			, canOneStep		);
			
			// Made without a can-execute delegate, unlike the commands above.
			Do1Command		= new SchemeICommand(onDo1);
			Do2Command		= new SchemeICommand(onDo2);
			Do3Command		= new SchemeICommand(onDo3);
			Do4Command		= new SchemeICommand(onDo4);
			Do5Command		= new SchemeICommand(onDo5);
		}
		//-------------------------------------------------------------------------------------------------
		public ICommand						ClearCommand { get; }
		//-----------------------------------------
		protected void onClear				(object parameter) { App.Log.Clear(); }
		protected bool canClear				() { return true; }	

		//-------------------------------------------------------------------------------------------------
		public ICommand						StksTestsCommand { get; }
		//-----------------------------------------
		protected void onStksTests(object parameter)
		{
			App.Log.AddLn("StksTestsCommand...");

			// Dialog filter with a single entry, matching only .stks project files.
			string txtFilter = "Проекты Стокс (*" + ".stks)|*" + ".stks";

			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.InitialDirectory = Properties.Settings.Default.lastOpenedDir;
			if (dialog.InitialDirectory == null) dialog.InitialDirectory = "%userprofile%\\Desktop";
			dialog.Filter = txtFilter;
			dialog.FilterIndex = 1;
			// With multiselect on, FileNames may hold several paths, while FileName is only the
			// first of them.
			dialog.Multiselect = true;
			dialog.RestoreDirectory = true;
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The first chosen file's folder is saved and persisted, so the next dialog starts
				// there.
				var fi = new FileInfo(dialog.FileName);
				Properties.Settings.Default.lastOpenedDir = fi.DirectoryName;
				Properties.Settings.Default.Save();

				foreach (var fileName in dialog.FileNames)
				{
					App.Log.AddLn("\n\n-------------\nTestFile " + fileName + "...\n");
					// Files are opened one after another, so each check below sees the scheme left
					// by that file's open.
					Saves.Open(fileName, true);

					string results = "stksTest start\n";
					int errObjs = 0;
					int errs = 0;
					// Reads the scheme from MainWindow.context, not _scheme, at the moment of the
					// loop.
					foreach (var obj in MainWindow.context.Scheme.Objs)
					{
						var dict = obj.CheckErrs ();
						// errObjs counts objects with at least one entry, while errs counts every
						// entry; two objects where one reports 2 errors give errs = 2, errObjs =
						// 1.
						if (dict.Count > 0)
						{
							errObjs++;
							foreach (var o in dict)
							{
								results+=string.Format("    o#{0}.{1}: {2}\n", obj.Id, o.Key, o.Value);
								errs++;
							}
						}
					}

					// An empty scheme or one with no errors still logs a report with both totals
					// at 0.
					results += string.Format("errs = {0}, errObjs={1}\n", errs, errObjs);
					results += "stksTest end\n";
					App.Log.AddLn (results);
				}
			}
		}
		protected bool canStksTests				() { return true; }
		
		//-------------------------------------------------------------------------------------------------
		public ICommand						SpyCommand { get; }
		//-----------------------------------------
		protected void onSpy(object parameter) { App.Log.AddLn("SpyCommand сейчас ничего не делает"); }
		protected bool canSpy() { return true; }
		//-------------------------------------------------------------------------------------------------
		public ICommand						FillCommand { get; }
		//-----------------------------------------
		protected void onFill(object parameter) { App.Log.AddLn("FillCommand сейчас ничего не делает"); }
		protected bool canFill() { return true; }
		//-------------------------------------------------------------------------------------------------
		public ICommand						Do1Command { get; }
		//-----------------------------------------
		protected void onDo1(object parameter) {
			// The hook runs first, and the log line is written only after it returns.
			MainWindow.context.Scheme.Debug_Do1 ();
			App.Log.AddLn("Scheme.Debug_Do1()");
		}
	//-------------------------------------------------------------------------------------------------
		public ICommand						Do2Command { get; }
	//-----------------------------------------
		protected void onDo2(object parameter) {
			MainWindow.context.Scheme.Debug_Do2 ();
			App.Log.AddLn("Scheme.Debug_Do2()");
		}
	//-------------------------------------------------------------------------------------------------
		public ICommand						Do3Command { get; }
	//-----------------------------------------
		protected void onDo3(object parameter) {
			MainWindow.context.Scheme.Debug_Do3 ();
			App.Log.AddLn("Scheme.Debug_Do3()");
		}
	//-------------------------------------------------------------------------------------------------
		public ICommand						Do4Command { get; }
	//-----------------------------------------
		protected void onDo4(object parameter) {
			MainWindow.context.Scheme.Debug_Do4 ();
			App.Log.AddLn("Scheme.Debug_Do4()");
		}
	//-------------------------------------------------------------------------------------------------
		public ICommand						Do5Command { get; }
	//-----------------------------------------
		protected void onDo5(object parameter) {
			MainWindow.context.Scheme.Debug_Do5 ();
			App.Log.AddLn("Scheme.Debug_Do5()");
		}
		//-------------------------------------------------------------------------------------------------
		public ICommand						OneStepCommand { get; }
		//-----------------------------------------
		protected void onOneStep			(object parameter) { App.Log.AddLn("OneStepCommand сейчас ничего не делает"); }
		protected bool canOneStep			() { return true; }
		
		//-------------------------------------------------------------------------------------------------

		//-------------------------------------------------------------------------------------------------
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false)
		{
			// A null property name tells WPF bindings that every property changed; otherwise only
			// the named one is refreshed.
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}

		public void RaiseAllPropertiesChanged()
		{
			// The empty name is ignored because allProperties turns it into null.
			RaisePropertyChanged("", true);
		}
	}
}
