/*
 * Models one subnet of a pipe network and computes its steady flows, pressures and pipe diameters.
 * Recalc orients pipes by levels from the sources, pushes consumer demand back toward the sources,
 * copies diameters into CalcDiameters, and then calls BalanceDebits. BalanceDebits repeats a
 * cycle: propagate pressures, build a linear system of flow conservation and loop pressure
 * equalities, solve it with Math.NET and apply the flows, until the pressures arriving at merge
 * nodes agree. MinDiameters runs the same balancing inside a bisection over Calc.DnormList for
 * each failure scenario, then shrinks the branch pipes that lead to consumers. State is shared
 * through mutable pipe and node fields and through arrays indexed by position in Pipes and Nodes,
 * so the Init* calls must come before any balancing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Stokes
{
    /// <summary>
    /// Pipe-indexed arrays (CalcDiameters, rs, solve, matrix rows and columns) and node-indexed
    /// keys (errs, minPs) rely on Pipes and Nodes keeping their order between the calls that fill
    /// them and the calls that read them.
    /// </summary>
    public class Net
    {
        public int Id = -1;
        public int Level = -1;
        /// <summary>
        /// Relative tolerance on the pressure spread at merge nodes; BalanceDebits scales it by
        /// (iteration + 1) / 100.
        /// </summary>
        public static double BalanceAccuracy = 0.000001;
        
        public List<Node> Nodes = new List<Node>();
        public List<Pipe> Pipes = new List<Pipe>();
        /// <summary>
        /// Membership in Sources and Consumers decides how the pressure, debit and matrix passes
        /// treat a node.
        /// </summary>
        public List<Node> Sources = new List<Node>();
        public List<Node> Consumers = new List<Node>();
        public double Density, Viscosity;
        protected string log = "";
        /// <summary>
        /// Indexed like Pipes and filled by InitDiameters or by the diameter search; pressure and
        /// resistance calculations read this list, not the pipes' own diameters.
        /// </summary>
        private List<double> CalcDiameters = new List<double>();

        /// <summary>
        /// Keys are Nodes indices of merge nodes; values are the relative pressure spreads from
        /// CalcErrs.
        /// </summary>
        protected Dictionary<int, double> errs = new Dictionary<int, double>();
        protected Dictionary<int, List<int>> fusions = new Dictionary<int, List<int>>();
        /// <summary>
        /// Per-pipe chord resistance, secant offset and secant resistance from CalcRs, indexed like
        /// Pipes.
        /// </summary>
        protected double[] rs, rfs, rvs;
        private Dictionary<int, int> solveErrs = new Dictionary<int, int>();
        private double[,] matrix;
        private double[] vector;
        private double[] solve;
        /// <summary>
        /// Scratch state for CalcPressures: for each node, the incoming pipes not yet delivered and
        /// the pressures delivered so far.
        /// </summary>
        protected Dictionary<Node, int> inputsLeft = new Dictionary<Node, int>();
        protected Dictionary<Node, List<double>> inputPressures = new Dictionary<Node, List<double>>();
        private double fullDebit;
        /// <summary>
        /// Per-pipe values from the previous CalcRs call, used to build the secant resistance.
        /// </summary>
        private Dictionary<int, double> prevQ = new Dictionary<int, double>();
        private Dictionary<int, bool> prevDirections = new Dictionary<int, bool>();
        private Dictionary<int, double> prevP = new Dictionary<int, double>();
        /// <summary>
        /// Set when ApplySolve or CorrectDirections reverses a pipe; BalanceDebits will not stop
        /// after an iteration that set it.
        /// </summary>
        private bool directionsChanged;
        protected int progressCounter;
        /// <summary>
        /// Diameter given to pipes taken out in a failure scenario; the speed check in
        /// GetMinDiam4All skips pipes at exactly this value.
        /// </summary>
        protected double zeroDiameter = Calc.DnormList.First() / 1.2;
        /// <summary>
        /// Maps each core node index to the lowest output pressure seen across failure scenarios;
        /// presence of a key marks the node as core.
        /// </summary>
        protected Dictionary<int, double> minPs = new Dictionary<int, double>();

        public Net(int id, int level, double density, double viscosity)
        {
            Id = id;
            Level = level;
            Density = density;
            Viscosity = viscosity;
        }

        /// <summary>
        /// Returns the iteration count from BalanceDebits, or 0 when the subnet has no more pipes
        /// than consumers and only pressures are computed.
        /// </summary>
        public int Recalc(Action<int> setProgress = null)
        {
            InitLevels();
            InitDebits();
            InitDiameters();
            return BalanceDebits(setProgress);
        }

        /// <summary>
        /// Failure scenarios for MinDiams, each a list of Pipes indices taken out of service;
        /// FillFailures builds the list and always leaves at least one entry.
        /// </summary>
        public List<List<int>> PosibleFailures = new List<List<int>>();
        public void MinDiameters(Action<int> setProgress = null)
        {
            InitLevels();
            InitDebits();
            InitDiameters();
            try
            {
                MinDiams(setProgress);
            }
            catch (MessageException msg)
            {
                // A MessageException, such as the one from CheckAltitudes, already carries the
                // user text and is shown unchanged.
                MainWindow.context.ErrorMessage(msg.Message ?? "", "");
            }
            catch (Exception ex)
            {
                // Other exceptions use the translated template when it exists, with __err__
                // replaced by the exception text; the stack trace goes to the log.
                var m = App.Trans.Translates.ContainsKey("msg_mindiam_exception") ? App.Trans.Translates["msg_mindiam_exception"] : "An error occurred during automatic diameter selection:\n__err__\n\nContact the developer.";
                m = m.Replace("__err__", ex.Message);
                MainWindow.context.ErrorMessage(m, "");
                App.Log.AddLn(ex.Message);
                App.Log.AddLn(ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets all levels to -1, then gives each reached node its hop distance from a source and
        /// each pipe the level of its nearer end. Only sources with NetLevel &gt;= 0 seed the walk.
        /// </summary>
        protected void InitLevels()
        {
            foreach (Pipe p in Pipes) p.Level = -1;
            foreach (Node n in Nodes) n.Level = -1;
            foreach (Node n in Sources)
            {
                if (n.NetLevel >= 0)
                {
                    if (n.Type == (int) NodeType.Source) n.Level = 0;
                    RInitLevels(n);
                }
            }

            // Toggles _direction for every pipe whose Start has a higher level than its End,
            // including ends left at -1.
            foreach (Pipe p in Pipes)
            {
                if (p.Start.Level > p.End.Level) p._direction = !p._direction;
            }
        }

        /// <summary>
        /// Depth-first relaxation that re-expands a node whenever a shorter path reaches it.
        /// Example with pipes S-A, A-B and S-B: if S-A is taken first, B gets level 2 through A;
        /// the S-B pipe later lowers B to 1 and recurses from B again.
        /// </summary>
        protected void RInitLevels(Node n)
        {
            // A member of Sources always expands from level 0, whatever its stored Level.
            int level = Sources.Contains(n) ? 0 : n.Level;
            foreach (Pipe p in n.Pipes)
            {
                if (Pipes.Contains(p))
                {
                    if (p.Level >= level || p.Level == -1)
                    {
                        p.Level = level;
                        Node n2 = p.Node1 == n ? p.Node2 : p.Node1;
                        if (n2.Level > level + 1 || n2.Level == -1)
                        {
                            n2.Level = level + 1;
                            RInitLevels(n2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a first-guess flow. Each consumer keeps its own _debit and pushes it upstream;
        /// every pipe and every other node starts at zero and accumulates what passes through it.
        /// </summary>
        protected void InitDebits()
        {
            foreach (Pipe p in Pipes) p._debit = 0;
            foreach (Node n in Nodes) if (!Consumers.Contains(n)) n._debit = 0;
            foreach (Node n in Consumers) RInitDebits(n, n._debit);
        }

        /// <summary>
        /// Splits the debit equally over the node's incoming subnet pipes and recurses into each
        /// pipe's Start until it reaches a source or a zero share. Example: 12 arriving over three
        /// incoming pipes puts 4 on each pipe and on each upstream node. A node with no incoming
        /// pipes adds nothing.
        /// </summary>
        protected void RInitDebits(Node n, double debit)
        {
            if (debit == 0) return;
            if (Sources.Contains(n)) return;
            var next = new List<Pipe>();
            foreach (Pipe p in n.Pipes)
            {
                if (Pipes.Contains(p) && n != p.Start) next.Add(p);
            }
            double d = debit / next.Count;
            foreach (Pipe p in next)
            {
                p._debit += d;
                p.Start._debit += d;
                RInitDebits(p.Start, d);
            }
        }

        protected void InitDiameters() {
            CalcDiameters.Clear();
            foreach (Pipe p in Pipes) CalcDiameters.Add(p._diameter);
        }

        /// <summary>
        /// Returns the number of iterations run, which is at most 100. The maximum merge error is
        /// logged as a percentage.
        /// </summary>
        public int BalanceDebits(Action<int> setProgress = null)
        {
            // Ticks are 100 ns units, so the difference divided by 10000 below gives milliseconds.
            var dtcounter1 = System.DateTime.Now.Ticks;
            int ret = 0;
            log = "";
            directionsChanged = false;
            fullDebit = 0;
            // fullDebit, the total consumption, caps any single pipe flow in ApplySolve.
            foreach (Node n in Consumers) fullDebit += n.Debit;
            CalcPressures();
            if (Pipes.Count <= Consumers.Count) return ret;
            CalcRs();
            CalcErrs();
            int i = 0;
            double maxErr = double.PositiveInfinity;
            int maxOscillating = 0;
            int endlessOscillations = 0;
            for (i = 0; i < 100; i++)
            {
                // Stops when no pipe was reversed in the last iteration and one of two things
                // holds. Either the merge error is below a tolerance that grows from
                // BalanceAccuracy/100 at i = 0 to BalanceAccuracy at i = 99, or the solution has
                // been infinite or NaN for 50 iterations in a row.
                if (((directionsChanged == false && endlessOscillations == 0) && (maxErr < BalanceAccuracy * (i + 1) / 100)) || (directionsChanged == false && endlessOscillations >= 50)) break;
                directionsChanged = false;
                // Iterations with maxOscillating at 0, 3, 6 and so on use the plain resistances
                // rs; the others use the secant form.
                MakeMatrix(maxOscillating % 3 != 0);
                maxOscillating++;
                SolveMatrix();
                // When the solved flows close a loop through an intermediate node, the matrix is
                // rebuilt with rs and solved again; setting maxOscillating to 1 makes the next two
                // iterations use the secant form.
                if (IsSolveHasCycles()) {
                    MakeMatrix();
                    maxOscillating = 1;
                    SolveMatrix();
                }
                // Flows are applied before pressures are propagated. Directions into sources are
                // then corrected against the new pressures, and only after that are resistances
                // and errors recomputed for the next matrix.
                ApplySolve();
                CalcPressures();
                CorrectDirections();
                CalcRs();
                CalcErrs();
                maxErr = MaxErr();
                if (IsSolveHasInf() || maxErr == double.PositiveInfinity) endlessOscillations++;
                else endlessOscillations = 0;
                if (setProgress != null) setProgress(i);
            }
            if (ret == 0) ret = i;
            var dtcounter2 = System.DateTime.Now.Ticks;
            log += string.Format("Подсеть {0} балансировалась {1} итер., {2} мс. Ret={3}, MaxErr={4}%",
                                     Sources[0].IdT, i, (dtcounter2 - dtcounter1) / 10000, ret, maxErr * 100);
            App.Log.AddLn(log);
            return ret;
        }

        /// <summary>
        /// Propagates pressures downstream from every source. A node is expanded only after all of
        /// its incoming subnet pipes, counted in inputsLeft, have delivered. Non-source inputs and
        /// intermediate outputs are reset to vacuum first; consumer outputs are kept. Nothing is
        /// done when there are no pipes or the density or viscosity is not positive.
        /// </summary>
        public void CalcPressures()
        {
            if (Pipes.Count == 0) return;
            if (Density <= 0 || Viscosity <= 0) return;
            inputsLeft.Clear();
            inputPressures.Clear();
            foreach (Node n in Nodes)
            {
                inputsLeft.Add(n, 0);
                inputPressures.Add(n, new List<double>());
                if (!Sources.Contains(n)) {
                    foreach (Pipe p in n.Pipes) if (Pipes.Contains(p) && p.End == n) inputsLeft[n]++;
                    n._inputPressure = Calc.Pvacuum;
                    if (!Consumers.Contains(n)) n._outputPressure = Calc.Pvacuum;
                }
            }

            foreach(Node n in Sources) RCalcPressures(n);
        }

        /// <summary>
        /// Friction loss uses the CalcDiameters entry and the current debit. Height loss uses the
        /// average of the start pressure and the friction-reduced end pressure. A start at vacuum
        /// gives zero loss, and an arriving pressure below vacuum is raised to vacuum.
        /// </summary>
        protected void RCalcPressures(Node start) {
            foreach (Pipe p in start.Pipes) {
                if (p.Start == start && Pipes.Contains(p)) {
                    if (start._outputPressure > Calc.Pvacuum) {
                        p._pressureLossL = Calc.PressureLossL(start._outputPressure, p.LengthEff, CalcDiameters[Pipes.IndexOf(p)], p._debit, Density, Viscosity, p.Roughness);
                        double pavg = Calc.AvgPressure(start._outputPressure, start._outputPressure - p._pressureLossL, Density);
                        p._pressureLossH = Calc.PressureLossH(start.Altitude, p.End.Altitude, Density, pavg);
                    } else {
                        p._pressureLossL = 0;
                        p._pressureLossH = 0;
                    }
                    double next_input = start._outputPressure - p.PressureLoss;
                    if (next_input < Calc.Pvacuum) next_input = Calc.Pvacuum;
                    inputsLeft[p.End]--;
                    inputPressures[p.End].Add(next_input);
                    // The node's input pressure is the plain average of all arriving pressures. A
                    // node with an incoming pipe whose start is never expanded is never expanded
                    // itself.
                    if (inputsLeft[p.End] <= 0) {
                        p.End._inputPressure = inputPressures[p.End].Average();
                        if (p.End.Type == (int)NodeType.Splitter) { p.End._outputPressure = p.End._inputPressure - (p.End as Splitter).PressureLoss; }
                        if (p.End._outputPressure < Calc.Pvacuum) p.End._outputPressure = Calc.Pvacuum;
                        RCalcPressures(p.End);
                    } 
                }
            }
        }

        /// <summary>
        /// Reverses any pipe that enters a source and would deliver less than that source's output
        /// pressure, and sets directionsChanged.
        /// </summary>
        public void CorrectDirections() {
            for (int i = 0; i < Pipes.Count; i++) {
                Pipe p = Pipes[i];
                if (Sources.Contains(p.End)) {
                    if (p.Start._outputPressure - p.PressureLoss < p.End._outputPressure) {
                        p._direction = !p._direction;
                        directionsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// rs is the chord resistance, friction loss divided by flow. rvs is the drop in end
        /// pressure per unit of extra flow since the previous call, and rfs is the offset such that
        /// loss is roughly rfs + rvs * flow. Previous values are stored by pipe index and never
        /// cleared, so they carry over between BalanceDebits runs.
        /// </summary>
        public void CalcRs() {
            int unconstant = 0;
            rs = new double[Pipes.Count];
            rvs = new double[Pipes.Count];
            rfs = new double[Pipes.Count];
            for (int i = 0; i < Pipes.Count; i++) {
                Pipe p = Pipes[i];
                double end_pressure = p.Start._outputPressure - p._pressureLossL;
                if (p._debit > 0 && p.Start._outputPressure > Calc.Pvacuum && p._pressureLossL > 0) rs[i] = p._pressureLossL / p._debit;
                else {
                    double pressure = p.Start._outputPressure > Calc.Pvacuum ? p.Start._outputPressure : 0;
                    // Without a usable flow, the resistance is taken at a reference flow of
                    // Max_Speed * π * D² / 20. That is a fifth of Max_Speed times the
                    // cross-section π * D² / 4; for example, D = 0.1 and Max_Speed = 20 give about
                    // 0.0314. This path uses Length, and a start pressure of 0 when the start is
                    // at vacuum.
                    double debit = p.Max_Speed * Math.PI * Math.Pow(CalcDiameters[Pipes.IndexOf(p)], 2) / 20;
                    rs[i] = Calc.PressureLossL(pressure, p.Length, CalcDiameters[Pipes.IndexOf(p)], debit, Density, Viscosity, p.Roughness) / debit;
                }
                // The secant form is used only if the direction is unchanged, both flow and end
                // pressure moved, and the start has pressure. Otherwise rvs is rs and rfs stays 0
                // from the fresh array.
                if (prevDirections.ContainsKey(i) && prevDirections[i] == p._direction 
                    && prevQ[i] != p._debit && p.Start._outputPressure > Calc.Pvacuum && prevP[i] != end_pressure) {
                    rvs[i] = (prevP[i] - p.Start._outputPressure + p._pressureLossL) / (p._debit - prevQ[i]);
                    rfs[i] = p._pressureLossL - rvs[i] * p._debit;
                }
                else rvs[i] = rs[i];
                // A non-positive slope is replaced by the chord resistance with zero offset, so
                // rvs stays positive.
                if (rvs[i] <= 0) { rvs[i] = rs[i]; rfs[i] = 0; unconstant++; }
                prevQ[i] = p._debit;
                prevP[i] = end_pressure;
                prevDirections[i] = p._direction;
            }
        }

        /// <summary>
        /// For each node with more than one incoming subnet pipe, records the relative spread of
        /// the absolute pressures those pipes deliver, keyed by node index. Example: arrivals of
        /// 5.00 and 5.05 give 0.01. A non-positive extreme gives infinity. These keys are also the
        /// merge nodes for which MakeMatrix writes loop rows.
        /// </summary>
        public void CalcErrs() {
            errs.Clear();
            for (int i = 0; i < Nodes.Count;  i++) {
                double min = -1, max = -1;
                int plc = 0;
                Node n = Nodes[i];
                for (int j = 0; j < n.Pipes.Count; j++) {
                    Pipe p = n.Pipes[j];
                    if (Pipes.Contains(p) && p.End == n) {
                        double abs = Calc.toAbs(p.Start._outputPressure - p.PressureLoss);
                        if (abs < min || min < 0) min = abs;
                        if (abs > max || max < 0) max = abs;
                        plc++;
                    }
                }
                if (plc > 1) {
                    double err = (min > 0 && max > 0) ? (max - min) / min : double.PositiveInfinity;
                    errs.Add(i, err);
                }
            }
        }

        public double MaxErr() {
            double err = 0;
            foreach (var e in errs) if (e.Value > err) err = e.Value;
            return err;
        }

        /// <summary>
        /// One unknown and one row per pipe; the unknown is the flow along the pipe's current
        /// direction. In the first pass, a pipe ending at a non-fusion node gets a balance row: its
        /// flow equals the consumer's demand, zero at a source, or the sum of the node's other
        /// subnet pipes. With fast set, loop rows use rvs and move the rfs offsets to the
        /// right-hand side.
        /// </summary>
        public void MakeMatrix(bool fast = false) {
            matrix = new double[Pipes.Count, Pipes.Count];
            vector = new double[Pipes.Count];
            for (int iRow = 0; iRow < Pipes.Count; iRow++) {
                Pipe p = Pipes[iRow];
                if (!p.End.IsFusion) {
                    if (Consumers.Contains(p.End)) {
                        matrix[iRow, iRow] = 1;
                        vector[iRow] = p.End._debit;
                    } else if (Sources.Contains(p.End)) {
                        matrix[iRow, iRow] = 1;
                        vector[iRow] = 0;
                    } else {
                        // A pipe of another subnet at this node has no column here.
                        foreach (Pipe r in p.End.Pipes) {
                            int iCol = Pipes.IndexOf(r);
                            if (iCol >= 0) matrix[iRow, iCol] = iCol == iRow ? 1 : -1;
                        }
                    }
                }
            }

            foreach (var err in errs) {
                Node node = Nodes[err.Key];
                // For each incoming pipe, Chains gives a path back to a source, ordered from the
                // source end; the path's last pipe is the one entering the node.
                var chains = Chains(node);
                int chain0 = chains.First().Key;
                int i = chains[chain0].Last();
                // The last pipe of chain 0 carries the node's conservation row: +1 for incoming
                // and -1 for outgoing pipes. At a consumer, only the incoming pipes are summed,
                // and they must equal its Debit.
                foreach (Pipe p in node.Pipes) {
                    int j = Pipes.IndexOf(p);
                    if (j >= 0 && (!Consumers.Contains(node) || p.End == node)) {
                        matrix[i, j] = p.End == node ? 1 : -1;
                    }
                }

                if (Consumers.Contains(node)) vector[i] = node.Debit;
                // Each other chain's last pipe carries a loop row that sets the node pressure
                // reached through that chain equal to the one reached through chain 0. Each is the
                // start output pressure, less PressureLossH from the start altitude to 0, less the
                // summed friction terms along the chain. Pipes shared by both chains cancel.
                foreach (var kv in chains) {
                    if (kv.Key != chain0) {
                        int lastj = kv.Value.Last();
                        double vector1 = 0;
                        foreach (int j1 in kv.Value) {
                            matrix[lastj, j1] += fast ? rvs[j1] : rs[j1];
                            vector1 -= fast ? rfs[j1] : 0;
                        }
                        foreach (int j2 in chains[chain0]) {
                            matrix[lastj, j2] -= fast ? rvs[j2] : rs[j2];
                            vector1 += fast ? rfs[j2] : 0;
                        }
                        vector[lastj] = vector1;

                        vector[lastj] += -Pipes[chains[chain0].First()].Start._outputPressure + Pipes[kv.Value.First()].Start._outputPressure;
                        vector[lastj] += Calc.PressureLossH(Pipes[chains[chain0].First()].Start.Altitude, 0, Density, Pipes[chains[chain0].First()].Start._outputPressure);
                        vector[lastj] -= Calc.PressureLossH(Pipes[kv.Value.First()].Start.Altitude, 0, Density, Pipes[kv.Value.First()].Start._outputPressure);
                    }
                }
            }
        }

        /// <summary>
        /// Opens one chain per incoming subnet pipe of f, keyed 0, 1 and so on in f.Pipes order.
        /// For at most Pipes.Count rounds, each chain not yet at a source is extended by the first
        /// incoming pipe of its last node. The returned pipe lists are reversed so they run from
        /// the upstream end to f.
        /// </summary>
        public Dictionary<int, List<int>> Chains(Node f) {
            Dictionary<int, List<int>> ret = new Dictionary<int, List<int>>();
            Dictionary<int, List<int>> chainsPipes = new Dictionary<int, List<int>>();
            int chain = 0;
            int nodeId = Nodes.IndexOf(f);
            foreach (Pipe p in f.Pipes) {
                if (Pipes.Contains(p) && p.End == f) {
                    int iPipe = Pipes.IndexOf(p);
                    int iNode = Nodes.IndexOf(p.Start);
                    chainsPipes.Add(chain, new List<int> { iPipe });
                    ret.Add(chain++, new List<int> { nodeId, iNode }); 
                }
            }
            for (int limit = 0; limit < Pipes.Count; limit++) {
                bool found = false;
                foreach (KeyValuePair<int, List<int>> kv in ret) {
                    Node n = Nodes[kv.Value.Last()];
                    if (!Sources.Contains(n)) {
                        int ipipe = -1;
                        foreach (Pipe p in n.Pipes) {
                            if (Pipes.Contains(p) && p.End == n) {
                                ipipe = Pipes.IndexOf(p);
                                chainsPipes[kv.Key].Add(ipipe);
                                ret[kv.Key].Add(Nodes.IndexOf(p.Start));
                                found = true;
                                break;
                            }
                        }
                        if (!found) break;
                    }
                }
            }
            foreach (var kv in ret) { ret[kv.Key].Reverse(); chainsPipes[kv.Key].Reverse(); }
            return chainsPipes;
        }

        /// <summary>
        /// A negative entry in solve means flow against the pipe's current direction.
        /// </summary>
        public void SolveMatrix() {
            Matrix<double> A = Matrix<double>.Build.SparseOfArray(matrix);
            Vector<double> b = Vector<double>.Build.Dense(vector);
            Vector<double> res = A.Solve(b);
            solve = new double[res.Count];
            for (int i = 0; i < res.Count; i++) solve[i] = res[i];
        }

        public bool IsSolveHasInf() {
            for (int i = 0; i < solve.Length; i++) {
                if (double.IsInfinity(solve[i]) || double.IsNaN(solve[i])) return true;
            }
            return false;
        }

        public bool IsSolveHasCycles() {
            for (int i = 0; i < Nodes.Count; i++) {
                Node n = Nodes[i];
                if (!Consumers.Contains(n) && !Sources.Contains(n) && IsInCycle(n) >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Breadth-first walk upstream along the solved flows: through incoming pipes with
        /// non-negative flow and outgoing pipes with negative flow. Returns the index of the first
        /// pipe that leads back to n, or -1. There is no visited set; the walk is bounded by
        /// Nodes.Count rounds.
        /// </summary>
        protected int IsInCycle(Node n) {
            bool isCycle = false;
            int iProblem = -1;
            List<Node> cur = new List<Node>(), next = new List<Node> { n };
            for (int i = 0; i < Nodes.Count; i++) {
                if (i > 0) {
                    next.Clear();
                    foreach (Node n1 in cur) next.Add(n1);
                }
                cur.Clear();
                if (next.Count <= 0) break;
                foreach (Node node in next) {
                    if (Nodes.Contains(node)) {
                        Node n1;
                        foreach (Pipe p in node.Pipes) {
                            if (Pipes.Contains(p)) {
                                int ip = Pipes.IndexOf(p);
                                if (p.End == node && solve[ip] >= 0) n1 = p.Start;
                                else if (p.Start == node && solve[ip] < 0) n1 = p.End;
                                else continue;

                                if (n1 == n) {
                                    isCycle = true;
                                    iProblem = ip;
                                    break;
                                }
                                else cur.Add(n1);
                            }
                        }
                        if (isCycle) break;
                    }
                }
                if (isCycle) break;
            }
            return iProblem;
        }

        /// <summary>
        /// Each pipe gets the magnitude of its solved flow, capped at fullDebit; for example,
        /// fullDebit 10 and -14 give 10. A negative value toggles the pipe's direction.
        /// Non-consumer node debits are rebuilt from the Start read after any toggle.
        /// </summary>
        public void ApplySolve() {
            foreach (Node n in Nodes) {
                if (!Consumers.Contains(n)) n._debit = 0;
            }
            for (int i = 0; i < solve.Length; i++) {
                double s = Math.Abs(solve[i]);
                if (s > fullDebit) s = fullDebit;
                // A negative flow on a pipe starting at a source is set to zero, though the
                // direction is still toggled.
                if (solve[i] < 0 && Sources.Contains(Pipes[i].Start)) s = 0;
                Pipes[i]._debit = s;
                if (solve[i] < 0) {
                    Pipes[i]._direction = !Pipes[i]._direction;
                    directionsChanged = true;
                }
                Pipes[i].Start._debit += s;
            }
        }

        protected void MinDiams(Action<int> setProgress = null)
        {
            if (Pipes.Count == 0) return;
            if ((Density <= 0 || Viscosity <= 0)) return;
            // CheckAltitudes throws before any search if the weakest source cannot cover some
            // node's minimum pressure.
            CheckAltitudes();
            initMinPs();
            var ret = -1.0;
            foreach (var pairOut in PosibleFailures) {
                var calcDiam = GetMinDiam4All(pairOut, setProgress);
                App.Log.AddLn($"---\n{pairOut.Count} pipes off: minD = {calcDiam}\n");
                // The search leaves CalcDiameters at its last trial. When pipe 0's trial value
                // differs from the result, the net is rebalanced at the chosen diameter so that
                // the pressures read below belong to it.
                if (CalcDiameters[0] != calcDiam) {
                    foreach (Pipe p in Pipes) {
                        if (pairOut.Contains(Pipes.IndexOf(p))) CalcDiameters[Pipes.IndexOf(p)] = zeroDiameter;
                        else CalcDiameters[Pipes.IndexOf(p)] = calcDiam;
                    }
                    InitLevels();
                    InitDebits();
                    BalanceDebits(null);
                }
                // Advances the progress base by the search's step budget, so the next scenario
                // reports further along.
                progressCounter += (int)Math.Ceiling(Math.Log(Calc.DnormList.Count(), 2)) + 2;
                if (ret < calcDiam) ret = calcDiam;

                // Keeps the lowest output pressure of each core node across scenarios;
                // MinimizeDiams4Chains starts branch calculations from these values.
                foreach (int i in new List<int>(minPs.Keys)) 
                    if (Nodes[i].OutputPressure < minPs[i]) 
                        minPs[i] = Nodes[i].OutputPressure;
                if (calcDiam == Calc.DnormList.Last()) break;
            }
            // Every pipe gets the largest diameter any scenario needed; branch pipes are then
            // reduced and the net is rebalanced with the final diameters.
            foreach (Pipe p in Pipes) p._diameter = ret;
            MinimizeDiams4Chains();
            InitLevels();
            InitDebits();
            InitDiameters();
            BalanceDebits();
        }

        /// <summary>
        /// Refers pressures to altitude 0 with PressureLossH. A node fails when its minimum input
        /// pressure, referred the same way, exceeds the lowest referred source pressure, so even a
        /// frictionless path could not serve it.
        /// </summary>
        public void CheckAltitudes() {
            double minSourceP = double.PositiveInfinity;
            double p = 0;
            foreach (Node s in Sources) {
                p = s.OutputPressure + Calc.PressureLossH(0, s.Altitude, Density, s.OutputPressure);
                if (minSourceP > p) minSourceP = p;
            }
            foreach (Node n in Nodes) {
                if (!Sources.Contains(n)) {
                    p = n.Min_InputPressure + Calc.PressureLossH(0, n.Altitude, Density, minSourceP);
                    if (p > minSourceP) {
                        throw new MessageException((App.Trans.Translates.ContainsKey("msg_mindiam_badpressures")
                            ? App.Trans.Translates["msg_mindiam_badpressures"]
                            : "The pressure of one or more sources is below than minimum allowable for the node #__id__.")
                            .Replace("__id__", n.IdT));
                    }
                }
            }
        }

        /// <summary>
        /// With several sources, builds one scenario per source that cuts every subnet pipe
        /// attached to all the other sources. With one source and as many pipes as nodes (a single
        /// ring if the subnet is connected), the two pipes where the ring splits are each cut in
        /// turn. Otherwise a single empty scenario keeps the net intact.
        /// </summary>
        public void FillFailures() {
            PosibleFailures.Clear();
            if (Sources.Count > 1) {
                foreach (Node s1 in Sources) {
                    var pairOut = new List<int>();
                    foreach (Node s2 in Sources) {
                        if (s2 != s1) foreach (Pipe p in s2.Pipes) {
                                if (Pipes.Contains(p)) {
                                    int i = Pipes.IndexOf(p);
                                    pairOut.Add(i);
                                }
                            }
                    }
                    PosibleFailures.Add(pairOut);
                }
            }
            if (Pipes.Count == Nodes.Count && Sources.Count == 1) {
                var iPipe1 = -1;
                var iPipe2 = -1;
                var iFusion = -1;
                foreach (Node n in Nodes) if (n.IsFusion) { iFusion = Nodes.IndexOf(n); break; }
                if (iFusion >= 0) {
                    var fusion = Nodes[iFusion];
                    var chains = this.Chains(fusion);
                    // Example: a ring S-A-F and S-B-F with fusion F gives chains [S-A, A-F] and
                    // [S-B, B-F]. They differ first at index 0, so S-A and S-B become the two
                    // scenarios.
                    for (var i = 0; i < chains[0].Count; i++) {
                        if (chains[0][i] != chains[1][i]) {
                            iPipe1 = chains[0][i];
                            iPipe2 = chains[1][i];
                            break;
                        }
                    }
                }

                if (iPipe1 >= 0 && iPipe2 >= 0) {
                    PosibleFailures.Add(new List<int> { iPipe1 });
                    PosibleFailures.Add(new List<int> { iPipe2 });
                }
            }
            if (PosibleFailures.Count == 0) PosibleFailures.Add(new List<int>());
        }

        /// <summary>
        /// Marks the core: each non-source fusion node plus every node upstream of one, found level
        /// by level for at most Nodes.Count levels. Each starts at infinity, so the first
        /// scenario's pressure replaces it.
        /// </summary>
        protected void initMinPs() {
            minPs.Clear();
            var current = new List<Node>();
            foreach (Node n in Nodes) {
                if (n.IsFusion && !Sources.Contains(n)) {
                    current.Add(n);
                    minPs.Add(Nodes.IndexOf(n), double.PositiveInfinity);
                }
            }
            var next = new List<Node>();
            for (int i = 0; i < Nodes.Count; i++) {
                if (current.Count <= 0) break;
                foreach (Node n in current) {
                    foreach (Pipe p in n.Pipes) if (Pipes.Contains(p) && p.Start != n) {
                        int in1 = Nodes.IndexOf(p.Start);
                        if (!minPs.ContainsKey(in1)) {
                            minPs.Add(in1, double.PositiveInfinity); 
                            next.Add(p.Start);
                        }
                    }
                }
                current.Clear();
                foreach (Node n in next) current.Add(n);
                next.Clear();
            }
        }
        
        /// <summary>
        /// Bisects over Calc.DnormList indices for the first diameter that works with failed pipes
        /// at zeroDiameter and all others at that size. It works if the rebalanced net gives every
        /// non-source node its Min_InputPressure and keeps working pipes within Max_Speed. It tries
        /// index 0 first and the last index second. It returns the best passing size, or the last
        /// entry if none passed.
        /// </summary>
        protected double GetMinDiam4All(List<int> failure, Action<int> setProgress = null) {
            int minBad = -1, maxGood = -1, curr = 0;
            double d = 0d;
            bool isGood = true;
            for (int i = 0; i <= Math.Ceiling(Math.Log(Calc.DnormList.Count(), 2)) + 2; i++) {
                if (minBad < 0) curr = 0;
                else if (maxGood < 0) curr = Calc.DnormList.Count() - 1;
                else curr = (int)Math.Round((minBad + maxGood) / 2d);
                if (curr == minBad || curr == maxGood || minBad >= Calc.DnormList.Count() - 1 || maxGood == 0) break;
                d = Calc.DnormList[curr];
                App.Log.AddLn($"\nCheck {d * 1000} mm (#{curr}):");
                foreach (Pipe p in Pipes) {
                    if (failure.Contains(Pipes.IndexOf(p))) CalcDiameters[Pipes.IndexOf(p)] = zeroDiameter;
                    else CalcDiameters[Pipes.IndexOf(p)] = d;
                }
                InitLevels();
                InitDebits();
                BalanceDebits(null);
                isGood = true;
                foreach (Node n in Nodes) {
                    if (!Sources.Contains(n))
                    {
                        if (n.InputPressure < n.Min_InputPressure) {
                            isGood = false;
                            App.Log.AddLn("n#" + n.IdT + " badP");
                            break;
                        }
                    }
                }
                if (isGood) {
                    foreach (Pipe p in Pipes) {
                        if (Calc.Speed(p._debit, CalcDiameters[Pipes.IndexOf(p)], p.Start.OutputPressure, Density) > p.Max_Speed
                                                                                && CalcDiameters[Pipes.IndexOf(p)] != zeroDiameter) {
                            isGood = false;
                            App.Log.AddLn("p#" + p.IdT + " badSpeed");
                            break;
                        }
                    }
                }
                if (isGood) {
                    maxGood = curr;
                    App.Log.AddLn($"{d * 1000} mm (#{curr}) is minGood");
                } else {
                    minBad = curr;
                    App.Log.AddLn($"{d * 1000} mm (#{curr}) is maxBad");
                } 
                if (setProgress != null) setProgress(progressCounter + i);
            }
            d = maxGood >= 0 ? Calc.DnormList[maxGood] : Calc.DnormList.Last();
            return d;
        }

        /// <summary>
        /// Shrinks the branches from the core to consumers, while the uniform diameter defaultD
        /// stays on the core and caps speed upsizing. Each chain is traced from its consumer up to
        /// the first core node or source and stored in flow order. The method first sets a target
        /// pressure at each branch pipe's end, then picks diameters from those targets, then tries
        /// smaller sizes for each chain's last pipe.
        /// </summary>
        protected void MinimizeDiams4Chains() {
            var chains = new Dictionary<int, List<int>>();
            var chainsLength = new Dictionary<int, double>();
            var chainsPrDiff = new Dictionary<int, double>();
            var defaultD = Pipes[0]._diameter;
            foreach (Node n in Consumers) {
                // A consumer on the core (a merge point or upstream of one) keeps the core diameter.
                if (minPs.ContainsKey(Nodes.IndexOf(n))) continue;
                int ichain = Nodes.IndexOf(n);
                chainsLength.Add(ichain, 0);
                Node curr = n;
                var pipes = new List<int>();
                for (int i = 0; i < Pipes.Count; i++) {
                    foreach (Pipe p in curr.Pipes) {
                        if (Pipes.Contains(p) && p.End == curr) {
                            pipes.Add(Pipes.IndexOf(p));
                            chainsLength[ichain] += p.LengthEff;
                            curr = p.Start;
                            break;
                        }
                    }
                    if (minPs.ContainsKey(Nodes.IndexOf(curr)) || Sources.Contains(curr)) break;
                }
                pipes.Reverse();
                chains.Add(ichain, pipes);
            }
            // Every pipe ending outside the core, which includes every chain pipe, restarts at the
            // first listed size with a vacuum target.
            for (int iP = 0; iP < Pipes.Count; iP++) {
                Pipe p = Pipes[iP];
                if (!minPs.ContainsKey(Nodes.IndexOf(p.End))) {
                    p._diameter = Calc.DnormList[0];
                    chainsPrDiff.Add(iP, Calc.Pvacuum);
                }
            }
            foreach (var kv in chains) {
                var start = Pipes[kv.Value.First()].Start;
                // A branch starting on the core uses the lowest pressure that node reached over
                // all scenarios.
                double pr1 = minPs.ContainsKey(Nodes.IndexOf(start)) ? minPs[Nodes.IndexOf(start)] : start.OutputPressure;
                for (var i = 0; i < kv.Value.Count; i++) {
                    var ip = kv.Value[i];
                    var p = Pipes[ip];
                    double length = 0, prdiff = chainsPrDiff[ip];
                    // The surplus down to each downstream minimum, net of height, is shared by
                    // length, and the highest end pressure is kept. Example: pr1 = 500 and two
                    // pipes of length 100 on level ground needing 200 and 300 at their ends. The
                    // first pipe gets max(200, 500 - 200 * 100 / 200 = 400) = 400, and the second
                    // gets 400 - 100 = 300.
                    for (var j = i; j < kv.Value.Count; j++) {
                        var jp = Pipes[kv.Value[j]];
                        var avr = Calc.AvgPressure(start.OutputPressure, jp.End.Min_InputPressure, Density);
                        length += jp.LengthEff;
                        double dpr = pr1 - jp.End.Min_InputPressure - Calc.PressureLossH(p.Start.Altitude, jp.End.Altitude, Density, avr);
                        prdiff = pr1 - dpr * p.LengthEff / length;
                        if (chainsPrDiff[ip] < prdiff) chainsPrDiff[ip] = prdiff;
                    }
                    pr1 = chainsPrDiff[ip];
                }
            }
            
            foreach (var kv in chains) {
                var start = Pipes[kv.Value.First()].Start;
                double pr1 = minPs.ContainsKey(Nodes.IndexOf(start)) ? minPs[Nodes.IndexOf(start)] : start.OutputPressure;
                foreach (var ip in kv.Value) {
                    var p = Pipes[ip];
                    // Diameter from Calc.MinDiameterP, rounded up to a listed size. It then steps
                    // up at most five sizes, stopping at the last size, until the pressure after
                    // friction loss exceeds the target.
                    var d = Calc.MinDiameterP(p.Debit, p.LengthEff, pr1, chainsPrDiff[ip], Density, Viscosity, p.Roughness);
                    d = Calc.DnormCeil(d);
                    p._diameter = Math.Max(p._diameter, d);
                    double pl = Calc.PressureLossL(pr1, p.LengthEff, p._diameter, p.Debit, Density, Viscosity, p.Roughness);
                    for (int i = 0; i < 5; i++) {
                        if (pr1 - pl > chainsPrDiff[ip]) break;
                        p._diameter = Calc.DnormUp(p._diameter);
                        if (p._diameter >= Calc.DnormList[Calc.DnormList.Length - 1]) break;
                        pl = Calc.PressureLossL(pr1, p.LengthEff, p._diameter, p.Debit, Density, Viscosity, p.Roughness);
                    }
                    double speed = Calc.Speed(p.Debit, p._diameter, pr1 - pl, Density);
                    // Steps up while the speed exceeds Max_Speed, stopping once it reaches
                    // defaultD or the last size.
                    while (speed > p.Max_Speed) {
                        p._diameter = Calc.DnormUp(p._diameter);
                        if (p._diameter >= defaultD || p._diameter >= Calc.DnormList[Calc.DnormList.Length - 1]) break;
                        pl = Calc.PressureLossL(pr1, p.LengthEff, p._diameter, p.Debit, Density, Viscosity, p.Roughness);
                        speed = Calc.Speed(p.Debit, p._diameter, pr1 - pl, Density);
                    }
                    pr1 -= pl;
                    if (p.End.Type == (int)NodeType.Splitter) pr1 -= (p.End as Splitter).PressureLoss;
                }
            }

            // Replays each chain with friction, height and splitter losses up to the pipe ending
            // at the consumer. That pipe then tries up to five smaller sizes, keeping each that
            // still delivers Min_InputPressure below Max_Speed.
            foreach (var kv in chains) {
                var curr = Nodes[kv.Key];
                var start = Pipes[kv.Value.First()].Start;
                double pr1 = minPs.ContainsKey(Nodes.IndexOf(start)) ? minPs[Nodes.IndexOf(start)] : start.OutputPressure;
                Pipe p = Pipes[kv.Value.Last()];
                foreach (var ip in kv.Value) {
                    p = Pipes[ip];
                    if (p.End == curr) break;
                    double pl = Calc.PressureLossL(pr1, p.LengthEff, p._diameter, p.Debit, Density, Viscosity, p.Roughness);
                    double plh = Calc.PressureLossH(p.Start.Altitude, p.End.Altitude, Density, Calc.AvgPressure(pr1, pr1 - pl, Density));
                    pr1 -= pl;
                    pr1 -= plh;
                    if (p.End.Type == (int)NodeType.Splitter) pr1 -= (p.End as Splitter).PressureLoss;
                }
                double d = p._diameter;
                for (var i = 0; i < 5; i++) {
                    d = Calc.DnormDown(d);
                    double pl = Calc.PressureLossL(pr1, p.LengthEff, d, p.Debit, Density, Viscosity, p.Roughness);
                    double plh = Calc.PressureLossH(p.Start.Altitude, p.End.Altitude, Density, Calc.AvgPressure(pr1, pr1 - pl, Density));
                    double v = Calc.Speed(p.Debit, d, pr1 - pl - plh, Density);
                    if (pr1 - pl - plh >= curr.Min_InputPressure && v < p.Max_Speed) p._diameter = d;
                    else break;
                }
            }
        }
    }
}
