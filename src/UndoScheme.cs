/*
 * Builds a detached copy of the editor scheme for undo and for calculation. FromScheme turns each
 * node and pipe into a string dictionary. It also creates linked CalcNode and CalcPipe objects, an
 * incidence matrix and per-node pipe index lists, all sharing the scheme's node and pipe order.
 * FromSave fills only the dictionaries and settings, and Clone copies a snapshot for the undo
 * stack. Recalc runs on a worker task in a fixed order: SetNetLevels, SetNets, DebitsPressures,
 * then ToScheme. ToScheme writes results into the dictionaries, and into the live scheme only for
 * the current undo snapshot. The static scheme field is shared by all instances and overwritten by
 * every constructor call.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows;
using System;
using System.Threading.Tasks;
using Dict = System.Collections.Generic.Dictionary<string, string>;

namespace Stokes
{
	/// <summary>Выборочная копия Scheme для расчетов и хранения в памяти для Undo</summary>
	public class UndoScheme: INotifyPropertyChanged, ICloneable
	{
		/// <summary>
		/// Static, so each new UndoScheme replaces it for every instance; FromScheme reads it right
		/// after calling the constructor.
		/// </summary>
		protected static Scheme scheme;
		/// <summary>
		/// Each entry maps a property name to its ToString text, in the scheme's node order;
		/// ToScheme writes back by that index.
		/// </summary>
		public List<Dict> Nodes = new List<Dict>();
		public List<Dict> Pipes = new List<Dict>();

		public double Viscosity;
		public double Density;
		public int Eq_Lambda;
		public int Eq_Air;
		/// <summary>
		/// Incidence matrix [node, pipe]: 1 where the pipe starts at the node, -1 where it ends, 0
		/// otherwise; stays null when the scheme has no nodes or no pipes.
		/// </summary>
		public int[,] A;

		public List<CalcNet> CalcNets = new List<CalcNet>();
		public List<CalcNode> CalcNodes = new List<CalcNode>();
		public List<CalcPipe> CalcPipes = new List<CalcPipe>();
		/// <summary>
		/// For each node index, the CalcPipes indices of its pipes; RNetLevels walks the graph
		/// through these lists.
		/// </summary>
		public List<List<int>> CalcNodePipes = new List<List<int>>();

		public int Width, Height;
		public double ScaleX, ScaleY;

		public BitmapSource BgImage
		{
			get {
				BitmapSource img = null;
				// Any index outside the list, including -1 for no image, yields null.
				if (BgImages.Count > _bgImage && _bgImage >= 0) img = BgImages[_bgImage];
				return img;
			}
			// Bitmaps are kept once in the shared static list and a snapshot stores only the
			// index; assigning a bitmap that Equals a stored one reuses its index, so setting the
			// same image twice leaves one entry.
			set {
				_bgImage = -1;
				if (value != null) {
					int i = -1;
					for (int k = 0; k < BgImages.Count; k++) {
						if (BgImages[k].Equals(value)) {
							i = k;
							break;
						}
					}
					if (i < 0) {
						BgImages.Add(value);
						i = BgImages.Count - 1;
					}
					_bgImage = i;
				}
			}
		}

		public bool BgVisible;
		public int _bgImage;
		/// <summary>
		/// Shared by all instances, so a _bgImage index copied by Clone points to the same bitmap
		/// in every snapshot.
		/// </summary>
		public static List<BitmapSource> BgImages = new List<BitmapSource>();

		protected double _progress;
		/// <summary>
		/// Stored as a double so fractional ticks from SetProgress accumulate; the getter rounds to
		/// a whole percent.
		/// </summary>
		public int Progress {
			get { return (int)Math.Round(_progress); }
			set {
				_progress = value;
				RaisePropertyChanged();
			}
		}
		public double ProgressStart;
		public double ProgressTick;

		/// <summary>
		/// Callback passed to CalcNet.Recalc, mapping a net's tick count onto its slice; with 3
		/// nets ProgressTick is 99/300 = 0.33, so 100 ticks in the second net (ProgressStart 34)
		/// give 34 + 33 = 67. MaxErr is raised too because errors change while iterating.
		/// </summary>
		public void SetProgress(int ticks)
		{
			_progress = ProgressStart + ticks * ProgressTick;
			RaisePropertyChanged("Progress");
			RaisePropertyChanged("MaxErr");
		}

		protected bool _calculated;
		public bool Calculated
		{
			get { return _calculated; }
			set {
				_calculated = value;
				RaisePropertyChanged();
			}
		}

		protected bool _balanced;
		public bool Balanced
		{
			get { return _balanced; }
			set {
				_balanced = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Largest MaxErr over all nets times 100; 0 when there are no nets.
		/// </summary>
		public double MaxErr
		{
			get {
				double err = 0;
				foreach (CalcNet net in CalcNets) {
					if (net.MaxErr > err) err = net.MaxErr;
				}
				return err * 100;
			}
		}

		/// <summary>Инициализирует неполную копию схемы для расчетов и хранения в памяти для Undo</summary>
		/// <param name="sch">Схема, которую нужно скопировать</param>
		public UndoScheme(Scheme sch)
		{
			// A null argument falls back to the application's current scheme.
			scheme = sch ?? (Application.Current as App).Scheme;
		}

		/// <summary>Создает полную копию копии схемы</summary>
		public object Clone()
		{
			// Dictionaries are copied entry by entry and calc objects are cloned, but A and
			// CalcNodePipes stay shared with the source snapshot.
			var s = new UndoScheme(scheme);
			s.Viscosity = Viscosity;
			s.Density = Density;
			s.Eq_Lambda = Eq_Lambda;
			s.Eq_Air = Eq_Air;
			s.Width = Width;
			s.Height = Height;
			s.ScaleX = ScaleX;
			s.ScaleY = ScaleY;
			s.BgVisible = BgVisible;
			s._bgImage = _bgImage;
			s.Nodes = new List<Dict>();
			foreach (var nn in Nodes) {
				s.Nodes.Add(new Dictionary<string, string>());
				foreach (var en in nn) s.Nodes[s.Nodes.Count - 1].Add(en.Key, en.Value);
			}
			s.Pipes = new List<Dict>();
			foreach (var np in Pipes) {
				s.Pipes.Add(new Dictionary<string, string>());
				foreach (var ep in np) s.Pipes[s.Pipes.Count - 1].Add(ep.Key, ep.Value);
			}
			// Maps each original calc object to its clone, so the clones' Start, End and Pipes can
			// be pointed at clones rather than originals.
			var NodeCloneProxy = new Dictionary<CalcNode, CalcNode>();
			var PipeCloneProxy = new Dictionary<CalcPipe, CalcPipe>();
			foreach (var n in CalcNodes) {
				var n2 = (CalcNode)n.Clone();
				NodeCloneProxy.Add(n, n2);
				s.CalcNodes.Add(n2);
			}
			foreach (var p in CalcPipes) {
				var p2 = (CalcPipe)p.Clone();
				// A pipe end that is not in CalcNodes throws KeyNotFoundException here.
				p2.Start = NodeCloneProxy[p.Start];
				p2.End = NodeCloneProxy[p.End];
				PipeCloneProxy.Add(p, p2);
				s.CalcPipes.Add(p2);
			}
			foreach (var n in CalcNodes) foreach (var p in n.Pipes) {
				NodeCloneProxy[n].Pipes.Add(PipeCloneProxy[p]);
			}
			// Reused rather than copied, so changing these through one snapshot changes the other.
			s.A = A;
			s.CalcNodePipes = CalcNodePipes;
			return s;
		}

		/// <summary>Инициализирует копию схемы входной схемой</summary>
		/// <param name="sch">Схема, копию которой нужно создать. По умолчанию текущая схема</param>
		public static UndoScheme FromScheme(Scheme sch)
		{
			/// Создание копии схемы
			var u = new UndoScheme(sch);

			/// Скопировать глобальные свойства
			u.Viscosity = scheme.Viscosity;
			// scheme here is the static field the constructor just set, i.e. sch or the
			// application's scheme.
			u.Density = scheme.Density;
			u.Eq_Lambda = scheme.Eq_Lambda;
			u.Eq_Air = scheme.Eq_Air;
			u.Width = scheme.Width;
			u.Height = scheme.Height;
			u.ScaleX = scheme.ScaleX;
			u.ScaleY = scheme.ScaleY;

			/// Создать матрицу связей для алгоритма Ньютона
			if (scheme.Nodes.Count > 0 && scheme.Pipes.Count > 0) u.A = new int[scheme.Nodes.Count, scheme.Pipes.Count];

			// Index i is shared by Nodes, CalcNodes, the rows of A and CalcNodePipes; all four are
			// filled in this loop.
			for (var i = 0; i < scheme.Nodes.Count; i++) {
				/// Узлы -> Узлы
				var nn = new Dictionary<string, string>();
				nn.Add("Id", scheme.Nodes[i].Id.ToString());
				nn.Add("Name", scheme.Nodes[i].Name);
				nn.Add("Type", scheme.Nodes[i].Type.ToString());
				nn.Add("Color", scheme.Nodes[i].Color.ToString());
				nn.Add("X", scheme.Nodes[i].X.ToString());
				nn.Add("Y", scheme.Nodes[i].Y.ToString());
				nn.Add("Level", scheme.Nodes[i].Level.ToString());
				nn.Add("NetLevel", scheme.Nodes[i].NetLevel.ToString());
				nn.Add("InputNet", scheme.Nodes[i].InputNet.ToString());
				nn.Add("OutputNet", scheme.Nodes[i].OutputNet.ToString());
				// Reflection adds every property that has a setter and a companion property named
				// with the "_un" suffix, stored under its own name.
				foreach (var prop in scheme.Nodes[i].GetType().GetProperties()) {
					if (scheme.Nodes[i].GetType().GetProperty(prop.Name + "_un") == null) continue;
					if (prop.SetMethod == null) continue;
					var val = scheme.Nodes[i].GetType().GetProperty(prop.Name).GetValue(scheme.Nodes[i]);
					nn.Add(prop.Name, val.ToString());
				}
				u.Nodes.Add(nn);

				/// Из схемы -> Узлы
				var cn = new CalcNode();
				cn.Orig = i;
				cn.Id = scheme.Nodes[i].Id;
				// Obj2Calc maps a scheme property name to a CalcNode field name; an absent
				// property or a null value leaves the field at its default.
				foreach (var obj in CalcNode.Obj2Calc) {
					var propInfo = scheme.Nodes[i].GetType().GetProperty(obj.Key);
					var val = (propInfo != null) ? propInfo.GetValue(scheme.Nodes[i]) : null;
					if (val != null) cn.GetType().GetField(obj.Value).SetValue(cn, val);
				}
				u.CalcNodes.Add(cn);

				/// Матрица инцидентности (связность узлов и труб)
				for (var j = 0; j < scheme.Pipes.Count; j++) {
					var a = 0;
					// A pipe whose start and end are the same node gets -1, because End is checked
					// last.
					if (scheme.Pipes[j].Start == scheme.Nodes[i]) a = 1;
					if (scheme.Pipes[j].End == scheme.Nodes[i]) a = -1;
					u.A[i, j] = a;
				}

				/// Из CalcNodePipes
				u.CalcNodePipes.Add(new List<int>());
				foreach (var p in scheme.Nodes[i].Pipes) {
					var j = scheme.Pipes.IndexOf(p);
					u.CalcNodePipes[i].Add(j);
				}
			}

			// Pipes are handled after all nodes, since each CalcPipe links to CalcNodes by node
			// index.
			for (var i = 0; i < scheme.Pipes.Count; i++) {
				/// Трубопроводы -> Трубопроводы
				var pp = new Dictionary<string, string>();
				pp.Add("Id", scheme.Pipes[i].Id.ToString());
				pp.Add("Name", scheme.Pipes[i].Name);
				pp.Add("Color", scheme.Pipes[i].Color.ToString());
				// Stored as node indices, not ids; ToScheme rewrites them from Start.Orig and
				// End.Orig.
				pp.Add("Node1", scheme.Nodes.IndexOf(scheme.Pipes[i].Node1).ToString());
				pp.Add("Node2", scheme.Nodes.IndexOf(scheme.Pipes[i].Node2).ToString());
				pp.Add("Level", scheme.Pipes[i].Level.ToString());
				pp.Add("NetLevel", scheme.Pipes[i].NetLevel.ToString());
				pp.Add("InputNet", scheme.Pipes[i].InputNet.ToString());
				pp.Add("OutputNet", scheme.Pipes[i].OutputNet.ToString());
				pp.Add("Autolength", scheme.Pipes[i].Autolength.ToString());
				foreach (var prop in scheme.Pipes[i].GetType().GetProperties()) {
					if (scheme.Pipes[i].GetType().GetProperty(prop.Name + "_un") == null) continue;
					if (prop.SetMethod == null) continue;
					var val = scheme.Pipes[i].GetType().GetProperty(prop.Name).GetValue(scheme.Pipes[i]);
					pp.Add(prop.Name, val.ToString());
				}
				u.Pipes.Add(pp);

				/// Из схемы -> Трубопроводы
				var cp = new CalcPipe();
				cp.Orig = i;
				cp.Id = scheme.Pipes[i].Id;
				// The pipe is also appended to both end nodes' Pipes lists, which RNets walks.
				cp.Start = u.CalcNodes[scheme.Nodes.IndexOf(scheme.Pipes[i].Start)];	cp.Start.Pipes.Add(cp);
				cp.End = u.CalcNodes[scheme.Nodes.IndexOf(scheme.Pipes[i].End)];		cp.End.Pipes.Add(cp);
				foreach (var obj in CalcPipe.Obj2Calc) {
					var propInfo = scheme.Pipes[i].GetType().GetProperty(obj.Key);
					var val = (propInfo != null) ? propInfo.GetValue(scheme.Pipes[i]) : null;
					if (val != null) cp.GetType().GetField(obj.Value).SetValue(cp, val);
				}
				u.CalcPipes.Add(cp);
			}

			/// BgImage
			u.BgImage = scheme.BgImage;
			u.BgVisible = scheme.BgVisible;

			return u;
		}

		/// <summary>
		/// Takes the saved lists as they are (the same list instances, not copies) and decodes only
		/// the background image; the calc lists and CalcNodePipes stay empty and A stays null.
		/// </summary>
		public static UndoScheme FromSave(Save s, Scheme sch)
		{
			/// Создание копии схемы
			var u = new UndoScheme(sch);

			/// Скопировать параметры из сохранения
			u.Nodes = s.Nodes;
			u.Pipes = s.Pipes;
			u.Viscosity = s.Viscosity;
			u.Density = s.Density;
			u.Width = s.Width;
			u.Eq_Lambda = s.Eq_Lambda;
			u.Eq_Air = s.Eq_Air;
			u.Height = s.Height;
			u.ScaleX = s.ScaleX;
			u.ScaleY = s.ScaleY;
			u.BgImage = null;
			if (s.BgImage != null && s.BgImage.Count() > 0) {
				using (Stream stream = new MemoryStream(s.BgImage)) {
					// OnLoad decodes all pixels before the using block disposes the stream; Freeze
					// makes the bitmap read-only so other threads can use it.
					var img = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames.First();
					img.Freeze();
					u.BgImage = img;
				}
			}
			u.BgVisible = s.BgVisible;

			return u;
		}

		/// <summary>Копирует нужные данные из копии схемы в саму схему</summary>
		public void ToScheme()
		{
			/// Копия -> Сохранение
			for (var i = 0; i < CalcNodes.Count; i++) {
				// Relies on Nodes and CalcNodes having the same order, as FromScheme builds them.
				Nodes[i]["Level"] = CalcNodes[i].Level.ToString();
				Nodes[i]["NetLevel"] = CalcNodes[i].NetLevel.ToString();
				Nodes[i]["InputNet"] = CalcNodes[i].NetIn.ToString();
				Nodes[i]["OutputNet"] = CalcNodes[i].NetOut.ToString();
				Nodes[i]["Debit"] = CalcNodes[i].Q.ToString();
				Nodes[i]["Qself"] = CalcNodes[i].Qself.ToString();
				Nodes[i]["InputPressure"] = CalcNodes[i].Pin.ToString();
				Nodes[i]["OutputPressure"] = CalcNodes[i].Pout.ToString();
			}
			for (var i = 0; i < CalcPipes.Count; i++) {
				Pipes[i]["NetLevel"] = CalcPipes[i].NetLevel.ToString();
				Pipes[i]["InputNet"] = CalcPipes[i].NetIn.ToString();
				Pipes[i]["OutputNet"] = CalcPipes[i].NetOut.ToString();
				Pipes[i]["Level"] = CalcPipes[i].Level.ToString();
				Pipes[i]["Diameter"] = CalcPipes[i].D.ToString();
				Pipes[i]["Debit"] = CalcPipes[i].Q.ToString();
				Pipes[i]["Qself"] = CalcPipes[i].Qself.ToString();
				Pipes[i]["PressureLossL"] = CalcPipes[i].PlossL.ToString();
				Pipes[i]["PressureLossH"] = CalcPipes[i].PlossH.ToString();
				Pipes[i]["Node1"] = CalcPipes[i].Start.Orig.ToString();
				Pipes[i]["Node2"] = CalcPipes[i].End.Orig.ToString();
			}

			/// Если это последняя копия, то можно записать данные и в схему
			if (MainWindow.context.Saves.CurrentUndoScheme != this) return;
			for (var i = 0; i < CalcNodes.Count; i++) {
				// _visible is false while the fields are assigned and true again before the single
				// RaiseAllPropertiesChanged call for this node.
				scheme.Nodes[i]._visible = false;
				scheme.Nodes[i].Level = CalcNodes[i].Level;
				scheme.Nodes[i].NetLevel = CalcNodes[i].NetLevel;
				scheme.Nodes[i].InputNet = CalcNodes[i].NetIn;
				scheme.Nodes[i].OutputNet = CalcNodes[i].NetOut;
				scheme.Nodes[i].Debit = CalcNodes[i].Q;
				scheme.Nodes[i].InputPressure = CalcNodes[i].Pin;
				scheme.Nodes[i].OutputPressure = CalcNodes[i].Pout;
				scheme.Nodes[i]._visible = true;
				scheme.Nodes[i].RaiseAllPropertiesChanged();
			}
			for (var i = 0; i < CalcPipes.Count; i++) {
				scheme.Pipes[i]._visible = false;
				scheme.Pipes[i].Diameter = CalcPipes[i].D;
				scheme.Pipes[i].Level = CalcPipes[i].Level;
				scheme.Pipes[i].NetLevel = CalcPipes[i].NetLevel;
				scheme.Pipes[i].InputNet = CalcPipes[i].NetIn;
				scheme.Pipes[i].OutputNet = CalcPipes[i].NetOut;
				scheme.Pipes[i].Debit = CalcPipes[i].Q;
				scheme.Pipes[i].PressureLossL = CalcPipes[i].PlossL;
				scheme.Pipes[i].PressureLossH = CalcPipes[i].PlossH;
				// Orig of the calc start node is its scheme index; if the calculation's start
				// differs from the scheme pipe's Start, Direction is toggled and RecalcArrs is
				// called.
				var inode = CalcPipes[i].Start.Orig;
				if (scheme.Pipes[i].Start != scheme.Nodes[inode]) scheme.Pipes[i].Direction = !scheme.Pipes[i].Direction;
				scheme.Pipes[i].RecalcArrs();
				scheme.Pipes[i]._visible = true;
				scheme.Pipes[i].RaiseAllPropertiesChanged();
			}
			scheme.RaiseAllPropertiesChanged();
		}

		public void Precalc()
		{
			SetNetLevels();
			SetNets();
		}

		/// <summary>
		/// async void: returns before the work ends, so callers see results only through
		/// PropertyChanged on Progress and Calculated.
		/// </summary>
		public async void Recalc()
		{
			await Task.Run(new Action(_recalc));
		}

		public void _recalc()
		{
			// Progress goes to 1 at the start and 100 at the end; DebitsPressures fills the range
			// in between.
			Progress = 1;
			SetNetLevels();
			SetNets();
			DebitsPressures();
			ToScheme();
			Progress = 100;
		}

		/// <summary>Производит расчет расходов и напоров</summary>
		protected void DebitsPressures()
		{
			// Nets are solved from the highest Level down; after each, its source nodes' Qself is
			// set to their solved Q.
			var OrderedCalcNets = CalcNets.OrderByDescending(net => net.Level);
			var n = 0;
			ProgressStart = 1;
			// Each net gets 99/count percent, split into 100 ticks.
			ProgressTick = 99.0 / (100 * OrderedCalcNets.Count());
			foreach (var net in OrderedCalcNets) {
				net.Recalc(SetProgress);
				foreach (var node in net.Sources) node.Qself = node.Q;
				n++;
				// Integer division: with 3 nets the slices start at 1, 34 and 67.
				ProgressStart = 1 + 99 * n / OrderedCalcNets.Count();
			}
			foreach (var node in CalcNodes) { 
				// Once all nets are done, Qself of every source-type node is reset to 0.
				if (CalcNode.SourceTypes.Contains(node.Type)) node.Qself = 0;
			}
			Calculated = true;
		}

		/// <summary>
		/// Levels are reset to -1 (unvisited), then flooded from each node of type source.
		/// </summary>
		protected void SetNetLevels()
		{
			foreach (var node in CalcNodes) node.NetLevel = -1;
			foreach (var pipe in CalcPipes) pipe.NetLevel = -1;
			foreach (var node in CalcNodes) {
				if (node.Type == (int)Node.NodeType.source) RNetLevels(node);
			}
		}

		/// <summary>
		/// Depth-first flood: a pipe takes the node's level, and the far node takes that level plus
		/// 1 if its type is reductor or above. Recursion goes on only where a level was set for the
		/// first time or lowered, so each element ends with the lowest level it can reach. Example:
		/// source 0, pipe 0, reductor 1, pipes beyond it 1.
		/// </summary>
		protected void RNetLevels(CalcNode n)
		{
			// A source is always put back to 0, even when reached from another source.
			if (n.Type == (int)Node.NodeType.source) n.NetLevel = 0;
			var inode = CalcNodes.IndexOf(n);
			foreach (var ipipe in CalcNodePipes[inode]) {
				var p = CalcPipes[ipipe];
				if (p.NetLevel <= n.NetLevel && p.NetLevel >= 0) continue;
				p.NetLevel = n.NetLevel;
				var n2 = (p.Start == n) ? p.End : p.Start;
				var l = n.NetLevel + (n2.Type >= (int)Node.NodeType.reductor ? 1 : 0);
				if (n2.NetLevel <= l && n2.NetLevel != -1) continue;
				n2.NetLevel = l;
				RNetLevels(n2);
			}
		}

		/// <summary>
		/// Starts one net from each leveled source-type node that has no outgoing net yet; RNets
		/// grows it through pipes of the same level.
		/// </summary>
		protected void SetNets()
		{
			foreach (var node in CalcNodes) { node.NetIn = -1; node.NetOut = -1; };
			foreach (var pipe in CalcPipes) { pipe.NetIn = -1; pipe.NetOut = -1; };
			CalcNets.Clear();
			foreach (var node in CalcNodes) {
				if (node.NetLevel < 0) continue;
				if (!CalcNode.SourceTypes.Contains(node.Type)) continue;
				if (node.NetOut >= 0) continue;
				// A net's id equals its position in CalcNets.
				var id = CalcNets.Count;
				var net = new CalcNet(id, node.NetLevel, Density, Viscosity, Eq_Lambda, Eq_Air);
				CalcNets.Add(net);
				node.NetOut = id;
				net.Nodes.Add(node);
				net.Sources.Add(node);
				RNets(node, net);
			}
			RaisePropertyChanged("Nets");
		}

		/// <summary>
		/// Pipes already given a NetOut are skipped, which stops revisiting. A plain far node joins
		/// the net fully. A source-type node at the same level becomes another source of this net.
		/// One at a deeper level only gets NetIn and later starts its own net in SetNets.
		/// </summary>
		protected void RNets(CalcNode n, CalcNet net)
		{
			foreach (var pipe in n.Pipes) {
				if (pipe.NetLevel != net.Level) continue;
				if (pipe.NetOut >= 0) continue;
				pipe.NetIn = net.Id;
				pipe.NetOut = net.Id;
				net.Pipes.Add(pipe);
				var n2 = (pipe.Start == n) ? pipe.End : pipe.Start;
				if (!net.Nodes.Contains(n2)) net.Nodes.Add(n2);
				if (!CalcNode.SourceTypes.Contains(n2.Type)) {
					n2.NetIn = net.Id;
					n2.NetOut = net.Id;
				} else if (n2.NetLevel == net.Level && !net.Sources.Contains(n2)) {
					n2.NetOut = net.Id;
					net.Sources.Add(n2);
				} else if (n2.NetLevel > net.Level) {
					n2.NetIn = net.Id;
				}
				RNets(n2, net);
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// When allProperties is true the event carries a null name, which WPF bindings treat as
		/// all properties changed.
		/// </summary>
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
		}
		public void RaiseAllPropertiesChanged()
		{
			RaisePropertyChanged("", true);
		}
		#endregion

	}
}
