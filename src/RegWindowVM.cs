using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Stokes
{
	/// <summary>
	/// View model for the registration window. A key is entered or removed through Reg, and the
	/// main window's object limit and Info then follow MainWindowVM.RegLimit, as in CheckReg.
	/// </summary>
	public class RegWindowVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler	PropertyChanged;

		//-------------------------------------------------------------------------------------------------
		/// <summary>
		/// Starts as the translated prompt, the same text the window clears on a click.
		/// </summary>
		public string						NewSerial
		{
			get { return _newSerial; }
			set
			{
				_newSerial = value;
				RaisePropertyChanged();
			}
		}
		protected string					_newSerial;

		//-------------------------------------------------------------------------------------------------
		public RegWindowVM()
		{
			_newSerial			= App.Trans.Translates.ContainsKey("reg_enter_here") ? App.Trans.Translates["reg_enter_here"] : "";

			ChangeRegCommand	= new SchemeICommand(onChangeReg);
			DelRegCommand		= new SchemeICommand(onDelReg);
		}
		//-------------------------------------------------------------------------------------------------
		public ICommand						ChangeRegCommand { get; }
		//-----------------------------------------
		/// <summary>
		/// Reg keeps the key only when the licence server confirms it. A refused key leaves a key
		/// stored earlier in force, so the limit then follows that key.
		/// </summary>
		public void onChangeReg(object parameter)
		{
			setLimit(Reg.Register(NewSerial) || Reg.IsRegistered());
		}

		//-------------------------------------------------------------------------------------------------
		public ICommand						DelRegCommand { get; }
		//-----------------------------------------
		protected void onDelReg(object parameter)
		{
			Reg.Unregister();
			setLimit(false);
		}

		//-------------------------------------------------------------------------------------------------
		/// <summary>
		/// Sets the limit and text that MainWindowVM.RegLimit gives and shows the text to the user.
		/// </summary>
		protected void setLimit(bool registered)
		{
			string info;
			int m = MainWindowVM.RegLimit(registered, out info);
			MainWindow.context.MaxObjs = m;
			MainWindow.context.Info = info;

			string caption = App.Trans.Translates.ContainsKey("stokes") ? App.Trans.Translates["stokes"] : "Stokes";
			System.Windows.Forms.MessageBox.Show(info, caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
		}

		//-------------------------------------------------------------------------------------------------
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}
	}
}
