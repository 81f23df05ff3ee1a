/*
 * Searches a sorted list of diameters for the smallest one that, put on every pipe, keeps node
 * pressures and pipe speeds within limits in each failure scenario, then sizes the branch pipes
 * leading to end nodes. Init must run first: it builds the scenarios and a queue of prepared net
 * clones, and sums their cost estimates into Weight. Set4All checks the queue in parallel,
 * narrowing MinGood and MaxBad under a lock, applies the result to the core pipes, and passes the
 * lowest core pressures on to MinimizeDiams4Chains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Stokes {
	/// <summary>
	/// Receives each queue entry's cost estimate once that entry is checked or skipped; it runs on
	/// parallel worker threads.
	/// </summary>
	public delegate void WeightUp(double weight);

	public class MinDiamsNet : INotifyPropertyChanged {
		/// <summary>
		/// Block order for probing Diams in Init, so the queue spreads over the sorted range
		/// instead of running in ascending order.
		/// </summary>
		public static List<int> sequence = new(){3, 0, 6, 1, 5, 2, 4};
		
		public bool IsChecked {
			get => _isChecked;
			set {
				_isChecked = value;
				RaisePropertyChanged();
			}
		}
		public bool IsSolvable {
			get => _isSolvable;
			set {
				_isSolvable = value;
				if(!_isSolvable) {
					IsChecked = false;
				}
				RaisePropertyChanged();
			}
		}
		public string Name {
			get => _name;
			set {
				_name = value;
				RaisePropertyChanged();
			}
		}
		public string Log {
			get => _log;
			set {
				_log = value;
				RaisePropertyChanged();
			}
		}
		public double Progress {
			get => _progress;
			set {
				_progress = value;
				RaisePropertyChanged();
			}
		}
		public double Weight {
			get => _weight;
			set {
				_weight = value;
				RaisePropertyChanged();
			}
		}
		/// <summary>
		/// Sorting mutates the assigned list itself; later code relies on ascending order, with
		/// Diams[0] the smallest and the last entry the largest.
		/// </summary>
		public List<double> Diams {
			get => _diams;
			set {
				_diams = value;
				_diams.Sort();
				RaisePropertyChanged();
			}
		}

		protected bool _isChecked, _isSolvable;
		protected string _name = "", _log = "";
		/// <summary>
		/// Source_fails 1 makes one scenario per source, listing that source and its pipes; 2 lists
		/// all the other sources instead; Ring_fails 1 lists one of two ring pipes.
		/// </summary>
		public int Ring_fails = 1, Source_fails = 1;
		public bool UseVmax = true;
		protected double _progress, _weight;
		protected List<double> _diams = new();
		public List<Tuple<double, int, CalcNet, double>> Queue = new();

		public CalcNet Net;
		private WeightUp WeightUpper;
		/// <summary>
		/// One object list per scenario; its count is how many passes a diameter needs in
		/// CheckD4All.
		/// </summary>
		protected List<List<CalcObj>> possibleFailures = new();

		/// <summary>
		/// During Set4All, MinGood only falls and MaxBad only rises; diameters above MinGood or at
		/// or below MaxBad are skipped.
		/// </summary>
		public double MinGood = Double.PositiveInfinity;
		public double MaxBad = Double.NegativeInfinity;

		/// <summary>
		/// Holds the passing-scenario count per diameter, and the lowest outlet pressure per core
		/// node Orig seen at the chosen diameter.
		/// </summary>
		protected Dictionary<double, int> checkedD = new();
		protected Dictionary<int, double> minPs = new();
		protected object locker = new object();

		public MinDiamsNet(CalcNet net) {
			Net = net;
			Log = "";
			IsSolvable = true;
			IsChecked = true;
		}

		/// <summary>
		/// For each non-source node, counts the sources whose altitude-corrected outlet pressure
		/// does not exceed the node's altitude-corrected minimum, and flags the node when that
		/// count exceeds cntNeed. Example: with three sources and Source_fails 1, cntNeed is 1, so
		/// two short sources fail the node; with Source_fails 2, any short source does; otherwise
		/// only all three.
		/// </summary>
		public List<CalcNode> CheckAltitudes() {
			List<CalcNode> failedNodes = new();
			foreach(CalcNode node in Net.Nodes) {
				if(!Net.Sources.Contains(node)) {
					int count = 0;
					int cntNeed = Net.Sources.Count-1;
					if(Source_fails == 2) {
						cntNeed = 0;
					}
					if(Source_fails == 1 && Net.Sources.Count > 1) {
						cntNeed = Net.Sources.Count-2;
					}
					foreach(CalcNode source in Net.Sources) {
						double Pnout = source.Pout + Calc.PressureLossH(0, source.Z, Net.Density, source.Pout, Net.Eq_Air);
						double Pkin = node.Min_Pin + Calc.PressureLossH(0, node.Z, Net.Density, Pnout, Net.Eq_Air);
						if(Pnout <= Pkin) {
							count++;
						}
					}
					if(count > cntNeed) {
						failedNodes.Add(node);
					}
				}
			}
			return failedNodes;
		}

		public void Init() {
			Log = "";
			Progress = 0d;
			Weight = 0d;
			Net.Topology();
			Weight += Weight_Recalc(Net);
			FillPossibleFailures();
			checkedD.Clear();
			Queue.Clear();
			if(!IsChecked) {
				return;
			}
			// Diams is split into sequence.Count blocks of blockSize. Example: 14 diameters give blockSize
			// 2 and probe indices 6,0,12,2,10,4,8, then 7,1,13,3,11,5,9.
			int blockSize = (int)Math.Ceiling((decimal)Diams.Count / sequence.Count);
			for(int offset = 0; offset < blockSize; offset++) {
				for(int ind = 0; ind < sequence.Count; ind++) {
					int dInd = sequence[ind]*blockSize + offset;
					if(dInd >= Diams.Count) {
						continue;
					}
					// One clone per scenario for this diameter, built from Net with that
					// scenario's object list, with curD set on every pipe before Topology.
					for(int pfi = 0; pfi < possibleFailures.Count; pfi++) {
						CalcNet nwNet = (CalcNet)Net.Clone(possibleFailures[pfi]);
						double curD = Diams[dInd];
						foreach(CalcPipe pipe in nwNet.Pipes) {
							pipe.D = curD;
						}
						nwNet.Topology();
						double w = Weight_Recalc(nwNet);
						w += Weight_Minimize(nwNet);
						Weight += w;
						Queue.Add(new Tuple<double, int, CalcNet, double>(curD, pfi, nwNet, w));
					}
				}
			}
		}

		/// <summary>
		/// Nets with positive Complexity cost BalanceMaxIterations times the core pipe count plus
		/// the cube of half that count (integer halving), plus one per branch pipe. Example: 10
		/// core pipes out of 14 give 135 times BalanceMaxIterations plus 4; otherwise the cost is
		/// the pipe count.
		/// </summary>
		public static double Weight_Recalc(CalcNet net) {
			double w = 0d;
			if(net.Complexity > 0) {
				w += CalcNet.BalanceMaxIterations*(net.CorePipes.Count + Math.Pow(net.CorePipes.Count/2, 3))
					+ net.Pipes.Count-net.CorePipes.Count;
			}
			else {
				w += net.Pipes.Count;
			}
			return w;
		}

		public static double Weight_Minimize(CalcNet net) {
			// Integer division before widening: 7 branch pipes over 2 ends gives 3, so 2*3*3*4 =
			// 72. A net without an end node adds nothing.
			double d = net.Ends.Count == 0 ? 0 : (net.Pipes.Count-net.CorePipes.Count) / net.Ends.Count;
			return net.Ends.Count*d*d*4;
		}

		/// <summary>
		/// The ring case needs a single-source net with as many pipes as nodes. It takes the first
		/// fusion node, compares its chains 0 and 1 from the upstream end, and lists the first pair
		/// of pipes that differ, one per scenario. That node needs at least two incoming pipes. If
		/// no case applies, one empty scenario keeps the queue and the pass count working.
		/// </summary>
		public void FillPossibleFailures() {
			possibleFailures.Clear();
			if(Net.Sources.Count > 1 && Source_fails == 2) {
				foreach(CalcNode source in Net.Sources) {
					List<CalcObj> lst = new();
					foreach(CalcNode snode in Net.Sources) {
						if(snode != source) {
							lst.Add(snode);
							foreach(CalcPipe pipe in snode.Pipes) {
								if(Net.Pipes.Contains(pipe)) {
									lst.Add(pipe);
								}
							}
						}
					}
					possibleFailures.Add(lst);
				}
			}
			else if(Net.Sources.Count > 1 && Source_fails == 1) {
				foreach(CalcNode source in Net.Sources) {
					List<CalcObj> lst = new();
					foreach(CalcNode snode in Net.Sources) {
						if(snode == source) {
							lst.Add(snode);
							foreach(CalcPipe pipe in snode.Pipes) {
								if(Net.Pipes.Contains(pipe)) {
									lst.Add(pipe);
								}
							}
						}
					}
					possibleFailures.Add(lst);
				}
			}
			else if(Net.Pipes.Count == Net.Nodes.Count && Net.Sources.Count == 1 && Ring_fails == 1) {
				CalcPipe pipeA = null, pipeB = null;
				CalcNode fNode = null;
				foreach(CalcNode node in Net.Nodes) {
					if(Net.IsFusion(node)) {
						fNode = node;
						break;
					}
				}
				if(fNode != null) {
					var chains = Chains2Node(fNode);
					for(int i = 0; i < chains[0].Count; i++) {
						if(chains[0][i] != chains[1][i]) {
							pipeA = chains[0][i];
							pipeB = chains[1][i];
							break;
						}
					}
				}
				if(pipeA != null && pipeB != null) {
					possibleFailures.Add(new(){ pipeA });
					possibleFailures.Add(new(){ pipeB });
				}
			}
			if(possibleFailures.Count == 0) {
				possibleFailures.Add(new());
			}
		}
		
		/// <summary>
		/// MinGood ends as the smallest diameter that passed every scenario. If none passed, every
		/// pipe gets the largest diameter and false is returned. Otherwise the core pipes take
		/// MinGood, and minPs keeps each core node's lowest Pout across that diameter's clones as
		/// the worst-case start pressure for branch chains.
		/// </summary>
		public bool Set4All() {
			Net.Topology();
			MinGood = Double.PositiveInfinity;
			MaxBad = Double.NegativeInfinity;
			double bestD = Double.NegativeInfinity;
			ParallelLoopResult res = Parallel.For(0, Queue.Count, CheckD4All);
			if(res.IsCompleted) {
				bestD = MinGood;
			}
			if(bestD == Double.PositiveInfinity) {
				bestD = Diams[Diams.Count-1];
				foreach(CalcPipe pipe in Net.Pipes) {
					pipe.D = bestD;
				}
				Log += "    " + App.Trans.Get("mindiams_err_small_maxd") + "\n";
				return false;
			}
			foreach(CalcPipe pipe in Net.CorePipes) {
				pipe.D = bestD;
			}
			minPs.Clear();
			foreach(CalcNode node in Net.CoreNodes) {
				minPs.Add(node.Orig, Double.PositiveInfinity);
			}
			for(int i = 0; i < Queue.Count; i++) {
				if(Queue[i].Item1 == bestD) {
					foreach(CalcNode node in Queue[i].Item3.Nodes) {
						if(minPs.ContainsKey(node.Orig) && node.Pout < minPs[node.Orig])
							minPs[node.Orig] = node.Pout;
					}
				}
			}
			MinimizeDiams4Chains();
			return true;
		}

		/// <summary>
		/// Copies each original node's Qself onto the clone node with the same Id, and rebuilds the
		/// clone only if a value changed, so demands edited after Init still apply.
		/// </summary>
		public void RefreshQ(CalcNet cloneNet) {
			bool refr = false;
			foreach(CalcNode cloneNode in cloneNet.Nodes) {
				foreach(CalcNode origNode in Net.Nodes) {
					if(cloneNode.Id == origNode.Id && cloneNode.Qself != origNode.Qself) {
						cloneNode.Qself = origNode.Qself;
						refr = true;
					}
				}
			}
			if(refr)
				cloneNet.Topology();
		}

		/// <summary>
		/// Walks upstream from node, one chain per incoming pipe, always following the first pipe
		/// that ends at the chain's last node, until it reaches a source or a node in starts;
		/// passes are capped at the pipe count. Reversing puts each chain in flow order: S to A to
		/// B, with node B, yields [S-A, A-B]. A node already in starts gives no chains.
		/// </summary>
		public Dictionary<int, List<CalcPipe>> Chains2Node(CalcNode node, List<CalcNode> starts = null) {
			if(starts == null) {
				starts = new List<CalcNode>();
			}
			Dictionary<int, List<CalcNode>> chainsNodes = new();
			Dictionary<int, List<CalcPipe>> chainsPipes = new();
			if(starts.Contains(node)) {
				return chainsPipes;
			}
			int N = 0;
			foreach(CalcPipe pipe in node.Pipes) {
				if(Net.Pipes.Contains(pipe) && pipe.End == node) {
					chainsPipes.Add(N, new() { pipe });
					chainsNodes.Add(N, new() { node, pipe.Start });
					N++;
				}
			}
			for(int n = 0; n < Net.Pipes.Count; n++) {
				bool succ = false;
				foreach(KeyValuePair<int, List<CalcNode>> pair in chainsNodes) {
					CalcNode nod = pair.Value.Last();
					if(!Net.Sources.Contains(nod) && !starts.Contains(nod)) {
						foreach(CalcPipe pipe in nod.Pipes) {
							if(Net.Pipes.Contains(pipe) && pipe.End == nod) {
								chainsPipes[pair.Key].Add(pipe);
								chainsNodes[pair.Key].Add(pipe.Start);
								succ = true;
								break;
							}
						}
						// Ends this pass early when this chain cannot grow and no earlier chain in
						// the pass did.
						if(!succ) {
							break;
						}
					}
				}
			}
			foreach(var pair in chainsNodes) {
				chainsNodes[pair.Key].Reverse();
				chainsPipes[pair.Key].Reverse();
			}
			return chainsPipes;
		}

		/// <summary>
		/// Skipped entries still report their weight. Otherwise the clone is recalculated, and it
		/// fails on any non-source node below Min_Pin or, with UseVmax, on any pipe faster than
		/// Max_V at the end pressure Start.Pout minus Ploss.
		/// </summary>
		protected void CheckD4All(int i) {
			var entry = Queue[i];
			double d = entry.Item1;
			if(d > MinGood || d <= MaxBad) {
				WeightUpper(entry.Item4);
				return;
			}
			CalcNet cloneNet = entry.Item3;
			RefreshQ(cloneNet);
			cloneNet.Recalc(null);
			bool ok = true;
			foreach(CalcNode node in cloneNet.Nodes) {
				if(!cloneNet.Sources.Contains(node) && node.Pin < node.Min_Pin) {
					ok = false;
					break;
				}
			}
			if(ok && UseVmax) {
				foreach(CalcPipe pipe in cloneNet.Pipes) {
					pipe.V = Calc.Speed(pipe.Q, pipe.D, pipe.Start.Pout-pipe.Ploss, cloneNet.Density);
					if(pipe.V > pipe.Max_V) {
						ok = false;
						break;
					}
				}
			}
			// Example: with two scenarios, diameter 50 passing both raises checkedD[50] to 2 and
			// sets MinGood to 50; passes above the current MinGood are not counted.
			lock(locker) {
				if(!checkedD.ContainsKey(d)) {
					checkedD.Add(d, 0);
				}
				if(ok && d <= MinGood) {
					checkedD[d]++;
					if(checkedD[d] >= possibleFailures.Count) {
						MinGood = d;
					}
				}
				if(!ok && d > MaxBad) {
					MaxBad = d;
				}
				Progress += entry.Item4/Weight;
			}
			WeightUpper(entry.Item4);
		}

		/// <summary>
		/// Sizes pipes outside the core along each end node's first chain from the core. Phase one
		/// sets a minimum pressure per pipe, phase two picks diameters walking down from the start
		/// pressure, and phase three tries smaller sizes for the last pipe.
		/// </summary>
		protected void MinimizeDiams4Chains() {
			Dictionary<CalcNode, List<CalcPipe>> chainsEndNodes = new();
			Dictionary<int, double> minPs4Pipes = new();
			foreach(CalcNode node in Net.Ends) {
				Dictionary<int, List<CalcPipe>> chains = Chains2Node(node, Net.CoreNodes);
				if(chains.Count > 0) {
					chainsEndNodes.Add(node, chains[0]);
				}
			}
			foreach(CalcPipe pipe in Net.Pipes) {
				if(!Net.CorePipes.Contains(pipe)) {
					pipe.D = Diams[0];
					minPs4Pipes.Add(pipe.Orig, Calc.Pvacuum);
				}
			}
			foreach(var pair in chainsEndNodes) {
				CalcNode endNode = pair.Key;
				List<CalcPipe> chain = pair.Value;
				CalcNode startNode = chain.First().Start;
				double Pnstart = minPs.ContainsKey(startNode.Orig) ? minPs[startNode.Orig] : startNode.Pout;
				double avgP = Calc.AvgPressure(Pnstart, endNode.Min_Pin, Net.Density);
				double znk = Calc.PressureLossH(startNode.Z, endNode.Z, Net.Density, avgP, Net.Eq_Air);
				double Pkin = endNode.Min_Pin + znk;
				double L = 0d;
				Dictionary<CalcPipe, double> sumLs = new();
				// Each pipe's requirement is its end node's minimum plus the altitude loss from
				// the chain start; pipes shared by several chains keep the highest requirement.
				for(int i = 0; i < chain.Count; i++) {
					CalcPipe pipe = chain[i];
					L += pipe.L;
					sumLs.Add(pipe, L);
					avgP = Calc.AvgPressure(Pnstart, pipe.End.Min_Pin, Net.Density);
					znk = Calc.PressureLossH(startNode.Z, pipe.End.Z, Net.Density, avgP, Net.Eq_Air);
					double pip = pipe.End.Min_Pin + znk;
					if(minPs4Pipes[pipe.Orig] < pip) {
						minPs4Pipes[pipe.Orig] = pip;
					}
				}
				// Each requirement implies a straight-line pressure for the other pipes over
				// cumulative length. Example: start 300 and pipe A needing 200 at 100; pipe B
				// upstream at 50 gives 300-100*50/100 = 250; downstream at 150, with length 200
				// and Pkin 150, gives 200-50*50/100 = 175.
				for(int i = 0; i < chain.Count; i++) {
					CalcPipe pipeA = chain[i];
					for(int j = 0; j < chain.Count; j++) {
						if(j != i) {
							CalcPipe pipeB = chain[j];
							double val;
							if(j < i) {
								double difPi = Pnstart - minPs4Pipes[pipeA.Orig];
								val = Pnstart - difPi*sumLs[pipeB]/sumLs[pipeA];
							}
							else {
								double difPi = minPs4Pipes[pipeA.Orig] - Pkin;
								val = minPs4Pipes[pipeA.Orig] - difPi*(sumLs[pipeB]-sumLs[pipeA])/(L-sumLs[pipeA]);
							}
							if(minPs4Pipes[pipeB.Orig] < val) {
								minPs4Pipes[pipeB.Orig] = val;
							}
						}
					}
				}
			}

			foreach(var pair in chainsEndNodes) {
				List<CalcPipe> chain = pair.Value;
				CalcNode startNode = chain.First().Start;
				double Pnstart = minPs.ContainsKey(startNode.Orig) ? minPs[startNode.Orig] : startNode.Pout;
				bool forceMaxD = false;
				// Each pipe takes the computed minimum rounded up to a listed size, never below a
				// size another chain set, then grows one size at a time, first for pressure and
				// then for speed. The pressure loop forces MinGood on the whole chain past MinGood
				// or at the largest size. The speed loop forces it at MinGood and stops at the
				// largest size. A start pressure at or below the requirement also forces it.
				foreach(CalcPipe pipe in chain) {
					if(!minPs4Pipes.ContainsKey(pipe.Orig)) {
						forceMaxD = true;
						break;
					}
					if(Pnstart <= minPs4Pipes[pipe.Orig]) {
						forceMaxD = true;
						break;
					}
					double L = pipe.L;
					double D = Calc.MinDiameterP(pipe.Q, L, Pnstart, minPs4Pipes[pipe.Orig], Net.Density, Net.Viscosity, pipe.n);
					D = Calc.DnormCeil(D, Diams);
					pipe.D = Math.Max(pipe.D, D);
					double pLoss = Calc.PressureLossL(Pnstart, L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n, Net.Eq_Lambda);
					for(int i = 0; i < Diams.Count; i++) {
						if(Pnstart-pLoss >= minPs4Pipes[pipe.Orig]) {
							break;
						}
						pipe.D = Calc.DnormUp(pipe.D, Diams);
						if(pipe.D > MinGood || pipe.D >= Diams[Diams.Count-1]) {
							forceMaxD = true;
							break;
						}
						pLoss = Calc.PressureLossL(Pnstart, L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n, Net.Eq_Lambda);
					}
					double v = Calc.Speed(pipe.Q, pipe.D, Pnstart-pLoss, Net.Density);
					while(UseVmax && v > pipe.Max_V && !forceMaxD) {
						pipe.D = Calc.DnormUp(pipe.D, Diams);
						if(pipe.D >= MinGood) {
							forceMaxD = true;
							break;
						}
						if(pipe.D >= Diams[Diams.Count-1]) {
							break;
						}
						pLoss = Calc.PressureLossL(Pnstart, L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n, Net.Eq_Lambda);
						v = Calc.Speed(pipe.Q, pipe.D, Pnstart-pLoss, Net.Density);
					}
					if(forceMaxD) {
						break;
					}
					// Only the length loss is subtracted, because the requirements already include
					// altitude.
					Pnstart -= pLoss;
				}
				if(forceMaxD) {
					foreach(CalcPipe pipe in chain) {
						pipe.D = MinGood;
					}
				}
			}

			// Recomputes the pressure at the last pipe's start with the chosen sizes, including
			// altitude losses. It then shrinks that pipe by up to five sizes while end pressure
			// stays at or above Min_Pin and speed stays below Max_V, or UseVmax is off.
			foreach(var pair in chainsEndNodes) {
				CalcNode endNode = pair.Key;
				List<CalcPipe> chain = pair.Value;
				CalcNode startNode = chain.First().Start;
				double Pnstart = minPs.ContainsKey(startNode.Orig) ? minPs[startNode.Orig] : startNode.Pout;
				CalcPipe lastPipe = chain.Last();
				foreach(CalcPipe pipe in chain) {
					if(pipe.End == endNode)
						break;
					double pLoss = Calc.PressureLossL(Pnstart, pipe.L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n, Net.Eq_Lambda);
					double znLoss = Calc.PressureLossH(pipe.Start.Z, pipe.End.Z, Net.Density, Calc.AvgPressure(Pnstart, Pnstart-pLoss, Net.Density), Net.Eq_Air);
					Pnstart -= pLoss;
					Pnstart -= znLoss;
				}
				double curD = lastPipe.D;
				for(int i = 0; i < 5; i++) {
					if(Diams[0] >= curD)
						break;
					curD = Calc.DnormDown(curD, Diams);
					double pLoss = Calc.PressureLossL(Pnstart, lastPipe.L, curD, lastPipe.Q, Net.Density, Net.Viscosity, lastPipe.n, Net.Eq_Lambda);
					double znk = Calc.PressureLossH(lastPipe.Start.Z, lastPipe.End.Z, Net.Density, Calc.AvgPressure(Pnstart, Pnstart-pLoss, Net.Density), Net.Eq_Air);
					double v = Calc.Speed(lastPipe.Q, curD, Pnstart-pLoss-znk, Net.Density);
					if(Pnstart-pLoss-znk >= endNode.Min_Pin && (v < lastPipe.Max_V || !UseVmax)) {
						lastPipe.D = curD;
					}
					else {
						break;
					}
				}
			}

		}

		/// <summary>
		/// Replaces any earlier callback; it is called from parallel workers outside the lock.
		/// </summary>
		public void RegisterWeightUpper(WeightUp dlgt) {
			WeightUpper = dlgt;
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
