/*
 * Keeps a text log capped at MaxSize characters and raises change notifications so bound views
 * refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Stokes {
	public class Log : INotifyPropertyChanged {
	
		public Log() { }

		protected int _maxSize;
		protected string _text = "Log started\n\n";

		/// <summary>
		/// MaxSize starts at 0, so appends are dropped until it is set positive. Overflow keeps the
		/// newest characters: the 13-character start text plus "ab" with MaxSize 10 becomes its
		/// last 10.
		/// </summary>
		public void Add(string t) {
			if(_maxSize <= 0) {
				return;
			}
			_text += t;
			if(_text.Length > _maxSize) {
				_text = _text.Substring(_text.Length-_maxSize);
			}
			RaisePropertyChanged("Text");
		}
		public void AddLn(string t) {
			if(_maxSize <= 0) {
				return;
			}
			_text += t + "\n";
			if(_text.Length > _maxSize) {
				_text = _text.Substring(_text.Length-_maxSize);
			}
			RaisePropertyChanged("Text");
		}
		public void Clear() {
			_text = "";
			RaisePropertyChanged("Text");
		}

		public string Text {
			get => _text;
			set {
				_text = value;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// Negative values become 0, which stops logging; existing text is not trimmed here.
		/// </summary>
		public int MaxSize {
			get => _maxSize;
			set {
				_maxSize = value < 0 ? 0 : value;
				RaisePropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}
		public void RaiseAllPropertiesChanged() {
			RaisePropertyChanged("", true);
		}
	}
}
