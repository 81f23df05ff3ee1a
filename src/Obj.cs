/*
 * Abstract base for network objects that exposes bindable state through INotifyPropertyChanged,
 * with change notifications dropped while the object is not visible. Flow values are kept in SI
 * units in _debit and _qself, and the _val properties convert them to and from the unit chosen in
 * settings through Calc. Validation works by reflection: ErrorsList compares each property named
 * in CheckedFields with matching Max_ and Min_ properties, and HasErrors and SelErr are derived
 * from it. CheckErrs reads expected values out of a test name and compares them with current
 * property values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Text.RegularExpressions;

using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace Stokes {
	public abstract class Obj : INotifyPropertyChanged {
		protected byte _type = 255;
		protected int _id = -1;
		protected string _name = "";
		protected string _text = "";
		protected int _color = 1;
		public bool _visible = false;
		protected bool _selected = false;
		public bool Selected0 = false;

		protected int _level = -1;
		protected int _netLevel = -1;
		protected int _inputNet = -1;
		protected int _outputNet = -1;

		public double _debit = 0.0;
		public double _qself = 0.0;

		public List<string> CheckedFields;  //for ErrorsList

		public static List<int> SourceTypes = new List<int> { (int)Node.NodeType.source, (int)Node.NodeType.reductor, (int)Node.NodeType.pump }; //о, вх, к

		/// <summary>
		/// Fields are written directly, so no change events fire; _type, _qself and CheckedFields
		/// keep their values.
		/// </summary>
		public void Reset() {
			_visible = false;
			_id = -1;
			_name = "";
			_text = "";
			_color = 1;
			_selected = false;
			Selected0 = false;
			_level = -1;
			_netLevel = -1;
			_inputNet = -1;
			_outputNet = -1;
			_debit = 0.0;
		}

		public byte Type { get { return this._type; } }
		/// <summary>
		/// IdT is computed from _id, so its binding is notified here as well.
		/// </summary>
		public int Id { get { return _id; } set { this._id = value; RaisePropertyChanged(); RaisePropertyChanged("IdT"); } }
		public string IdT { get { return this._id.ToString(); } }
		public string Name { get { return this._name; } set { this._name = value; RaisePropertyChanged(); } }
		public string Text { get { return this._text; } set { this._text = value; RaisePropertyChanged(); } }
		public int Color { get { return this._color; } set { this._color = value; RaisePropertyChanged(); } }
		/// <summary>
		/// A new list of the keys in Colors.All is built on every read.
		/// </summary>
		public List<int> Colors { get { return new List<int>(Stokes.Colors.All.Keys); } }
		public bool Visible { get { return _visible; } set { this._visible = value; RaisePropertyChanged(); } }


		public bool Selected {
			get { return this._selected; }
			set {
				this._selected = value;
				RaisePropertyChanged();
				RaisePropertyChanged("SelErr");
			}
		}//отображать в подсвеченном режиме

		/// <summary>
		/// Selection wins over errors: a selected object returns 1 even when it has errors,
		/// otherwise -1 for errors and 0 for none.
		/// </summary>
		public int SelErr {
			get {
				if (Selected) return 1;
				if (HasErrors) return -1;
				return 0;
			}
		}

		public string LabelText {
			get {
				// Rounds to two decimals before formatting, e.g. a Debit_val of 12.3456 gives "Q =
				// 12.35 " followed by the translated unit.
				return "Q = " + String.Format("{0:g6}", Math.Round(Debit_val, 2)) + " " + Debit_un; 
			}
		}
		public int Level { get { return _level; } set { this._level = value; RaisePropertyChanged(); } }
		public int NetLevel { get { return _netLevel; } set { this._netLevel = value; RaisePropertyChanged(); } }
		public int InputNet { get { return _inputNet; } set { this._inputNet = value; RaisePropertyChanged(); } }
		public int OutputNet { get { return _outputNet; } set { this._outputNet = value; RaisePropertyChanged(); } }

		public string Debit_unk { get { return Properties.Settings.Default.un_Debit; } }
		public string Debit_un { get { return App.Trans.Get(Debit_unk); } }
		public double Debit_val {
			get { return Calc.fromSI(_debit,Debit_unk); }
			// Converts the entered value to SI, then notifies both views of the flow and the label
			// built from it.
			set { _debit = Calc.toSI(value,Debit_unk); RaisePropertyChanged(); RaisePropertyChanged("Debit"); RaisePropertyChanged("LabelText"); } 
		}

		public double Debit {
			get { return _debit; }
			set { _debit = value; RaisePropertyChanged("Debit_val"); RaisePropertyChanged(); RaisePropertyChanged("LabelText"); }
		}

		public string Qself_unk { get { return Properties.Settings.Default.un_Debit; } }
		public string Qself_un { get { return App.Trans.Get(Qself_unk); } }
		public double Qself_val {
			get { return Calc.fromSI(_qself, Qself_unk); }
			set { _qself = Calc.toSI(value, Qself_unk); RaisePropertyChanged(); RaisePropertyChanged("Qself"); RaisePropertyChanged("LabelText"); } 
		}

		public double Qself {
			get { return _qself; }
			set { _qself = value; RaisePropertyChanged("Qself_val"); RaisePropertyChanged(); RaisePropertyChanged("LabelText"); }
		}

		//при изменении списка CheckedFields проверять изменения их свойств max*, min*
		public Dictionary<String, String> ErrorsList {
			// Each listed field must be a double property, as must its Max_ and Min_ partners, or
			// the casts throw. Example: Debit = 5 with Max_Debit = 4 adds the entry Max_Debit
			// mapped to Debit; a field with no such property is skipped.
			get {
				Dictionary<String, String> d = new Dictionary<string, string>();
				if (CheckedFields == null) return d;
				foreach (String field in CheckedFields) {
					if (GetType().GetProperty(field) == null) continue;
					double t = (double)(GetType().GetProperty(field).GetValue(this));
					if (GetType().GetProperty("Max_" + field) != null && (double)(GetType().GetProperty("Max_" + field).GetValue(this)) < t) d["Max_" + field] = field;
					if (GetType().GetProperty("Min_" + field) != null && (double)(GetType().GetProperty("Min_" + field).GetValue(this)) > t) d["Min_" + field] = field;
				}
				return d;
			}
		}

		/// <summary>
		/// Rebuilds the whole ErrorsList by reflection on each read.
		/// </summary>
		public bool HasErrors { get { return (ErrorsList.Count > 0); } }

		public Dictionary<String, Dictionary<String, Double>> Dictionary {
			// The file name is built from the runtime type name and the current language.
			get { return DB.GetDictionary(GetType().Name + "_" + App.Trans.Lang + ".tsv"); }
		}
		public List<String> DictionaryKeys {
			get {
				List<String> r = new List<string>();
				foreach (KeyValuePair<String, Dictionary<String, Double>> kvp in Dictionary) r.Add(kvp.Key);
				return r;
			}
		}

		public Dictionary<String, String> CheckErrs() {
			Dictionary<String, String> d = new Dictionary<string, string>();
			// Runs only for names of six characters or fewer, or names starting with "_TEST_"; any
			// other name returns an empty result.
			if (Name.Length > 6 && Name.Substring(0, 6) != "_TEST_") return d;
			// Matches fragments such as "Name = 12.5 unit", capturing property name, number and
			// unit.
			Regex patternParam = new Regex(@"(\w+) = (\d+\.?\d*) (\w*)");
			foreach (Match nextMatch in patternParam.Matches(Name)) {
				if (nextMatch.Groups.Count < 4) continue;
				if (GetType().GetProperty(nextMatch.Groups[1].Value) == null) continue;
				double nParam = Double.NaN;
				Double.TryParse(nextMatch.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out nParam);
				double tp = Calc.fromSI(Convert.ToDouble(GetType().GetProperty(nextMatch.Groups[1].Value).GetValue(this)), nextMatch.Groups[3].Value);
				// Tolerance is one thousandth of the expected value: expected 100 and actual 100.2
				// differ by 0.2, which exceeds 0.1, so "100.2 != 100" is recorded.
				if (Math.Abs(tp - nParam) > nParam / 1000) d[nextMatch.Groups[1].Value] = tp + " != " + nParam;
			}
			return d;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Hidden objects raise nothing, except for Visible itself and the empty name, so a Visible
		/// change still reaches the view.
		/// </summary>
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", Boolean allProperties = false) {
			if (!_visible && propertyName != "Visible" && propertyName != "") return; //дополнительно RaisePropertyChanged есть в Visible.set{}
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}
		/// <summary>
		/// Passing allProperties sends a null property name, which tells listeners that every
		/// property may have changed.
		/// </summary>
		public void RaiseAllPropertiesChanged() {
			RaisePropertyChanged("", true);
		}
	}
}
