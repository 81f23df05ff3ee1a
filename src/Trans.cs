/*
 * Supplies the interface's translated strings. A language code, taken from saved settings or else
 * from the current thread's culture, is reduced to either "ru" or "en", and the matching
 * dictionary from LangsDB becomes Translates. Bindings read entries through Get or as dynamic
 * members. Every language change raises a change notification for all properties, so bound text
 * refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Dynamic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Stokes
{
	public class Trans : DynamicObject, INotifyPropertyChanged {
		/// <summary>
		/// Two-letter codes that select the Russian dictionary; any other code selects English.
		/// </summary>
		protected List<string> rulangs = new List<string>() {"ru","uk","be","tt","ba","kk","uz","ky","hy","az","ka","lv","lt","et","mn"};
		protected string _lang = "";

		public Dictionary<string, string> Translates = new Dictionary<string, string>();

		public Trans() {
			string lang = Properties.Settings.Default.Lang;
			setLang(lang, false);
		}

		/// <summary>
		/// An empty value means the thread culture's name is used: for example "uk-UA" becomes
		/// "uk", which is in rulangs, so the result is "ru". Only when save is true is the result
		/// written back to settings.
		/// </summary>
		protected void setLang(string lang, bool save = false) {
			if (lang == "") {
				lang = Thread.CurrentThread.CurrentCulture.Name;
			}
			// A shorter value, such as the invariant culture's empty name, falls to English below.
			if (lang.Length >= 2) lang = lang.Substring(0,2).ToLower();

			if (rulangs.Contains(lang)) {
				lang = "ru";
			}else{
				lang = "en";
			}

			_lang = lang;
			Translates = LangsDB.GetDictionary(_lang);
			RaiseAllPropertiesChanged();

			if (save) {
				Properties.Settings.Default.Lang = lang;
				Properties.Settings.Default.Save();
			}
		}

//PropertyChanged
		public string Lang {
			get {return _lang;}
			set {
				// Saving here lets a later constructor call restore this choice. The main window
				// and each pipe are then told that all their properties changed, so their text
				// follows the new language.
				setLang(value, true);

				Translates = LangsDB.GetDictionary(_lang);
				RaiseAllPropertiesChanged();
				MainWindow.context.RaiseAllPropertiesChanged();
				foreach (Pipe item in MainWindow.context.Scheme.Pipes) {
					item.RaiseAllPropertiesChanged();
				}
			}
		}

		public bool IsRuSelected {
			get { return _lang == "ru"; }
		}
		public bool IsEnSelected {
			get { return _lang == "en"; }
		}

//GetTranslate
		public string Get(string key){
			if (Translates.ContainsKey(key)) {
				return Translates[key];
			}else{
				return key;
			}
		}

//DynamicObject
		public override bool TryGetMember(GetMemberBinder binder, out object result) {
			string name = binder.Name.ToLower();
			if (Translates.ContainsKey(name)) {
				result = Translates[name];
				return true;
			}else{
				result = null;
				return false;
			}
		}
		public override bool TrySetMember(SetMemberBinder binder, object value) {
			string name = binder.Name.ToLower();
			Translates[name] = (string)value;
			RaisePropertyChanged( name );
			return true;
		}

//INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// When allProperties is set, a null property name is sent, which tells WPF listeners that
		/// every property changed.
		/// </summary>
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}
		public void RaiseAllPropertiesChanged(){
			RaisePropertyChanged("", true);
		}
	}
}
