/*
 * Holds display settings for labels that start from Properties.Settings.Default and are written
 * back to it. Each change raises PropertyChanged and then saves the settings store.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Stokes
{
	/// <summary>
	/// Параметры отображения, которые можно сохранить в Settings.Default
	/// </summary>
	public class RenderParams : INotifyPropertyChanged
	{
		/// <summary>
		/// Initializers read the saved settings when the object is constructed, so later changes to
		/// the store made elsewhere are not picked up.
		/// </summary>
		public bool _labelsVisible = Properties.Settings.Default.LabelsVisible;
		public double _labelsSize = Properties.Settings.Default.LabelsSize;

		///<summary> 
		///Конструктор класса.
		///</summary> 
		public RenderParams() { }
		//-----------
		public event PropertyChangedEventHandler PropertyChanged;

		public bool										LabelsVisible
		{
			get
			{
				return _labelsVisible;
			}
			set
			{
				// Every assignment, even of the same value, notifies bindings and then saves the
				// whole settings store.
				_labelsVisible = value;
				RaisePropertyChanged("LabelsVisible");
				Properties.Settings.Default.LabelsVisible = value;
				Properties.Settings.Default.Save();
			}
		}
		//-----------
		public double									LabelsSize
		{
			get
			{
				return _labelsSize;
			}
			set
			{
				_labelsSize = value;
				RaisePropertyChanged("LabelsSize");
				Properties.Settings.Default.LabelsSize = value;
				Properties.Settings.Default.Save();
			}
		}
		//-----------
		public void RaisePropertyChanged(
			[CallerMemberName] string propertyName = "", bool allProperties = false)
		{
			// allProperties makes the event name null, which bindings treat as all properties
			// changed.
			if (PropertyChanged != null)
				PropertyChanged(
					this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}

		public void RaiseAllPropertiesChanged()
		{
			RaisePropertyChanged("", true);
		}
	}
}
