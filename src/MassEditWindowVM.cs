using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Stokes.Properties;

namespace Stokes
{
	/// <summary>
	/// View model for the mass edit window: edits the selected objects together. Each box starts
	/// with the value the objects share, or a tab where they differ (the window clears it on
	/// focus). Numbers are in the display units, as the *_val properties take them.
	/// </summary>
	public class MassEditWindowVM
	{
		public string						Name { get; set; }
		/// <summary>
		/// A key of Pipe.Autolength_dic1; -1 keeps each pipe's own mode.
		/// </summary>
		public int							Autolength { get; set; } = -1;
		/// <summary>
		/// Written only with mode 0, the only mode that shows the box.
		/// </summary>
		public string						Length { get; set; } = "";
		public string						Length_un { get { return App.Trans.Get(Settings.Default.un_Length); } }
		public string						LengthCoeff { get; set; }
		public string						Diameter { get; set; }
		public string						Roughness { get; set; }
		public string						Max_Speed { get; set; }
		public string						Qself { get; set; }

		//-------------------------------------------------------------------------------------------------
		public MassEditWindowVM()
		{
			Scheme scheme = MainWindow.context.Scheme;
			List<Pipe> pipes = scheme.SelectedPipes;
			Name			= common(scheme.SelectedObjs.Select(o => o.Name));
			LengthCoeff		= common(pipes.Select(p => p.LengthCoeff_val.ToString(CultureInfo.InvariantCulture)));
			Diameter		= common(pipes.Select(p => p.Diameter_val.ToString(CultureInfo.InvariantCulture)));
			Roughness		= common(pipes.Select(p => p.Roughness_val.ToString(CultureInfo.InvariantCulture)));
			Max_Speed		= common(pipes.Select(p => p.Max_Speed_val.ToString(CultureInfo.InvariantCulture)));
			Qself			= common(scheme.SelectedNodes.OfType<Consumer>().Select(c => c.Qself_val.ToString(CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// The value shared by all, a tab when they differ, and "" when there is no such object.
		/// </summary>
		protected static string common(IEnumerable<string> values)
		{
			List<string> l = values.Distinct().ToList();
			if (l.Count == 0) return "";
			return l.Count == 1 ? l[0] : "\t";
		}

		/// <summary>
		/// A box still holding "\t" or "" does not parse, so its value is left alone.
		/// </summary>
		protected static bool parse(string s, out double v)
		{
			return double.TryParse(s.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		}

		/// <summary>
		/// Writes the filled boxes to the selected objects, recomputes the length of pipes whose mode
		/// changed, then recalculates the scheme.
		/// </summary>
		public void Save()
		{
			Scheme scheme = MainWindow.context.Scheme;
			double v;
			if (Name != "\t" && Name != "")
			{
				foreach (Obj o in scheme.SelectedObjs)
				{
					o.Name = Name;
				}
			}
			foreach (Pipe p in scheme.SelectedPipes)
			{
				int mode = p.Autolength;
				if (Autolength >= 0) p.Autolength = Autolength;
				if (Autolength == 0 && parse(Length, out v)) p.Length_val = v;
				if (parse(LengthCoeff, out v)) p.LengthCoeff_val = v;
				if (parse(Diameter, out v)) p.Diameter_val = v;
				if (parse(Roughness, out v)) p.Roughness_val = v;
				if (parse(Max_Speed, out v)) p.Max_Speed_val = v;
				// Mode 0 keeps the stored length, so only the auto modes change it here.
				if (p.Autolength != mode) p.Length = p.CalcAutoLength(scheme.ScaleX, scheme.ScaleY, p.Autolength);
			}
			foreach (Consumer c in scheme.SelectedNodes.OfType<Consumer>())
			{
				if (parse(Qself, out v)) c.Qself_val = v;
			}
			MainWindow.context.SchemeChanged();
		}
	}
}
