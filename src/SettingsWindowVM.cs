using System.Collections.Generic;
using System.Globalization;
using Stokes.Properties;

namespace Stokes
{
	/// <summary>
	/// View model for the settings window: the display unit of each quantity, the size of new
	/// schemes and the length coefficient of new pipes. Settings change only in Save.
	/// </summary>
	public class SettingsWindowVM
	{
		//-------------------------------------------------------------------------------------------------
		// Selected unit keys
		public string						Length { get; set; } = Settings.Default.un_Length;
		public string						Diameter { get; set; } = Settings.Default.un_Diameter;
		public string						Roughness { get; set; } = Settings.Default.un_Roughness;
		public string						Speed { get; set; } = Settings.Default.un_Speed;
		public string						Debit { get; set; } = Settings.Default.un_Debit;
		public string						Pressure { get; set; } = Settings.Default.un_Pressure;
		public string						Head { get; set; } = Settings.Default.un_Head;
		public string						Density { get; set; } = Settings.Default.un_Density;
		public string						Viscosity { get; set; } = Settings.Default.un_Viscosity;

		//-------------------------------------------------------------------------------------------------
		// Unit keys each box offers, with their translated names
		public Dictionary<string, string>	Length_dic { get { return units("un_m", "un_km", "un_cm", "un_mm"); } }
		public Dictionary<string, string>	Diameter_dic { get { return units("un_mm", "un_cm", "un_m"); } }
		public Dictionary<string, string>	Roughness_dic { get { return units("un_mm", "un_m"); } }
		public Dictionary<string, string>	Speed_dic { get { return units("un_m_s", "un_km_h"); } }
		public Dictionary<string, string>	Debit_dic { get { return units("un_m3_h", "un_m3_min", "un_m3_s", "un_l_s", "un_l_min", "un_l_h"); } }
		public Dictionary<string, string>	Pressure_dic { get { return units("un_pa", "un_kpa", "un_mpa", "un_bar", "un_atm", "un_kgf_cm2"); } }
		public Dictionary<string, string>	Head_dic { get { return units("un_m", "un_cm", "un_mm"); } }
		public Dictionary<string, string>	Density_dic { get { return units("un_kg_m3", "un_g_cm3"); } }
		public Dictionary<string, string>	Viscosity_dic { get { return units("un_m2_s", "un_cm2_s", "un_mm2_s"); } }

		//-------------------------------------------------------------------------------------------------
		// Text boxes; the text is parsed in Save, with a comma taken as the decimal mark
		public string						Width { get; set; } = Settings.Default.SchemeWidth.ToString(CultureInfo.InvariantCulture);
		public string						Height { get; set; } = Settings.Default.SchemeHeight.ToString(CultureInfo.InvariantCulture);
		public string						LengthCoeff { get; set; } = Settings.Default.LengthCoeff.ToString(CultureInfo.InvariantCulture);

		//-------------------------------------------------------------------------------------------------
		protected static Dictionary<string, string> units(params string[] keys)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			foreach (string key in keys)
			{
				dic.Add(key, App.Trans.Get(key));
			}
			return dic;
		}

		/// <summary>
		/// Writes and saves the settings, then refreshes the main window and every object so their
		/// values show in the new units. A number that does not parse leaves its setting as it was.
		/// </summary>
		public void Save()
		{
			decimal d;
			double c;
			Settings.Default.un_Length			= Length;
			Settings.Default.un_Diameter		= Diameter;
			Settings.Default.un_Roughness		= Roughness;
			Settings.Default.un_Speed			= Speed;
			Settings.Default.un_Debit			= Debit;
			Settings.Default.un_Pressure		= Pressure;
			// Pipes show their pressure losses in the pressure unit, so the loss unit follows it.
			Settings.Default.un_PressureLoss	= Pressure;
			Settings.Default.un_Head			= Head;
			Settings.Default.un_Density			= Density;
			Settings.Default.un_Viscosity		= Viscosity;
			if (decimal.TryParse(Width.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out d)) Settings.Default.SchemeWidth = d;
			if (decimal.TryParse(Height.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out d)) Settings.Default.SchemeHeight = d;
			if (double.TryParse(LengthCoeff.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out c)) Settings.Default.LengthCoeff = c;
			Settings.Default.Save();

			MainWindow.context.RaiseAllPropertiesChanged();
			MainWindow.context.Scheme.RaiseAllPropertiesChanged();
			foreach (Node n in MainWindow.context.Scheme.Nodes)
			{
				n.RaiseAllPropertiesChanged();
			}
			foreach (Pipe p in MainWindow.context.Scheme.Pipes)
			{
				p.RaiseAllPropertiesChanged();
			}
		}
	}
}
