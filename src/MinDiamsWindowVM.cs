using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Stokes.Properties;

namespace Stokes
{
	/// <summary>
	/// View model for the minimum diameters window. It holds one MinDiamsNet per net of a copy of
	/// the current snapshot, so the history is not changed; Save writes the found diameters from
	/// that copy into the scheme.
	/// </summary>
	public class MinDiamsWindowVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler	PropertyChanged;

		//-------------------------------------------------------------------------------------------------
		public List<MinDiamsNet>			Nets
		{
			get { return _nets; }
		}
		protected List<MinDiamsNet>			_nets = new List<MinDiamsNet>();
		/// <summary>
		/// Whether the pipes' maximum speeds must hold too.
		/// </summary>
		public bool							UseVmax { get; set; } = true;
		/// <summary>
		/// Diameter series by name, in m.
		/// </summary>
		public Dictionary<string, List<double>>	DiamsDictionary
		{
			get { return ListsDB.GetDictionary("Diameters_" + App.Trans.Lang + ".tsv"); }
		}
		/// <summary>
		/// One diameter per line, in the user's diameter unit.
		/// </summary>
		public string						Diameters
		{
			get { return _diameters; }
			set
			{
				_diameters = value;
				RaisePropertyChanged();
			}
		}
		protected string					_diameters = "";
		/// <summary>
		/// Each net's name and log after a run.
		/// </summary>
		public string						Result
		{
			get { return _result; }
			set
			{
				_result = value;
				RaisePropertyChanged();
			}
		}
		protected string					_result = "";
		/// <summary>
		/// The copy of the current snapshot that the nets belong to.
		/// </summary>
		protected UndoScheme				_undo;

		//-------------------------------------------------------------------------------------------------
		public MinDiamsWindowVM()
		{
			_undo = (UndoScheme)MainWindow.context.Saves.CurrentUndoScheme.Clone();
			_undo.Precalc();
			foreach (CalcNet net in _undo.CalcNets)
			{
				MinDiamsNet n = new MinDiamsNet(net);
				// A net is named by its sources, as "id. name" like the node labels.
				n.Name = string.Join(", ", net.Sources.Select(s => s.Id + ". " + _undo.Nodes[s.Orig]["Name"]));
				_nets.Add(n);
			}
		}

		//-------------------------------------------------------------------------------------------------
		/// <summary>
		/// Sizes the checked nets off the UI thread. Lines of Diameters that are not numbers are
		/// skipped.
		/// </summary>
		public void Run()
		{
			List<double> diams = new List<double>();
			double d;
			foreach (string line in Diameters.Split('\n'))
			{
				if (double.TryParse(line.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					diams.Add(Calc.toSI(d, Settings.Default.un_Diameter));
				}
			}
			List<MinDiamsNet> nets = _nets.Where(n => n.IsChecked).ToList();
			if (diams.Count == 0)
			{
				MainWindow.context.ErrorMessage(App.Trans.Translates.ContainsKey("msg_mindiam_nodiams") ? App.Trans.Translates["msg_mindiam_nodiams"] : "Enter the diameters to choose from, one per line.");
				return;
			}
			if (nets.Count == 0)
			{
				MainWindow.context.ErrorMessage(App.Trans.Translates.ContainsKey("msg_mindiam_nonets") ? App.Trans.Translates["msg_mindiam_nonets"] : "Check at least one net.");
				return;
			}
			// A node whose minimum pressure no source can give at its altitude makes any size fail.
			foreach (MinDiamsNet net in nets)
			{
				List<CalcNode> failed = net.CheckAltitudes();
				if (failed.Count > 0)
				{
					MainWindow.context.ErrorMessage((App.Trans.Translates.ContainsKey("msg_mindiam_badpressures")
						? App.Trans.Translates["msg_mindiam_badpressures"]
						: "The pressure of one or more sources is below than minimum allowable for the node #__id__.")
						.Replace("__id__", failed[0].Id.ToString()));
					return;
				}
			}

			bool useVmax = UseVmax;
			Result = "";
			// Higher levels go first, as in the calculation, so a net that feeds a reductor or a
			// pump carries the flow of the net behind it.
			List<MinDiamsNet> ordered = _nets.OrderByDescending(n => n.Net.Level).ToList();
			Task.Run(() =>
			{
				string result = "";
				foreach (MinDiamsNet net in ordered)
				{
					try
					{
						// An unchecked net is not sized but still hands its sources' flows on.
						if (!net.IsChecked)
						{
							net.Net.Topology();
						}
						else
						{
							net.UseVmax = useVmax;
							net.Diams = new List<double>(diams);
							net.Init();
							// Progress counts the weight of every queue entry, checked or skipped, on top
							// of the net's own topology work that Init already did.
							double done = net.Weight - net.Queue.Sum(q => q.Item4);
							object locker = new object();
							net.RegisterWeightUpper(w =>
							{
								lock (locker)
								{
									done += w;
									net.Progress = done / net.Weight;
								}
							});
							net.Set4All();
							result += net.Name + "\n" + net.Log;
						}
					}
					catch (Exception ex)
					{
						string m = App.Trans.Translates.ContainsKey("msg_mindiam_exception") ? App.Trans.Translates["msg_mindiam_exception"] : "An error occurred during automatic diameter selection:\n__err__\n\nContact the developer.";
						result += net.Name + "\n" + m.Replace("__err__", ex.Message) + "\n";
					}
					foreach (CalcNode node in net.Net.Sources) node.Qself = node.Q;
				}
				// Once all nets are done, source-type nodes end with Qself 0, so a second Run starts afresh.
				foreach (CalcNode node in _undo.CalcNodes)
				{
					if (CalcNode.SourceTypes.Contains(node.Type)) node.Qself = 0;
				}
				Result = result;
			});
		}

		/// <summary>
		/// Puts the found diameters into the scheme as one undo step and recalculates it.
		/// </summary>
		public void Save()
		{
			foreach (CalcPipe pipe in _undo.CalcPipes)
			{
				MainWindow.context.Scheme.Pipes[pipe.Orig].Diameter = pipe.D;
			}
			MainWindow.context.SchemeChanged();
		}

		//-------------------------------------------------------------------------------------------------
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}
	}
}
