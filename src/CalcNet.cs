/*
 * Computes steady flows and pressures in a network of nodes and pipes fed from source nodes. The
 * topology steps number nodes by hop distance from the sources and turn every pipe to point away
 * from them. They also find the end nodes and the core: every node with two or more incoming
 * pipes, plus everything upstream of it. Starting flows come from splitting each draw evenly back
 * toward the sources. BalanceDebits then repeats a pass that builds one linear equation per core
 * pipe, solves it, writes the flows back (flipping pipes whose flow came out negative), pushes
 * pressures downstream and measures how much the pressures arriving at each merging node disagree.
 * The index fields set by InitLevels and FillCore are shared with the matrix code, so the topology
 * steps must run before any balancing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace Stokes
{
    /// <summary>
    /// Nodes, Pipes and Sources are inputs that no method here rebuilds; CoreNodes, CorePipes and
    /// Ends are cleared and rebuilt by FillCore and FillEnds on each Topology or Recalc.
    /// </summary>
    public class CalcNet : ICloneable
    {
        /// <summary>
        /// Target relative pressure spread at merging nodes; the stop test in BalanceDebits scales
        /// it by (pass / BalanceMaxIterations)^3, so the full value applies only on the last
        /// allowed pass.
        /// </summary>
        public static double BalanceAccuracy = 0.001;
        /// <summary>
        /// Upper bound on balancing passes; also the value reported to the progress callback when
        /// the network has no loops.
        /// </summary>
        public static int BalanceMaxIterations = 100;

        public int Id;
        public int Level;
        public List<CalcNode> Nodes = new List<CalcNode>();
        public List<CalcPipe> Pipes = new List<CalcPipe>();
        public List<CalcNode> CoreNodes = new List<CalcNode>();
        public List<CalcPipe> CorePipes = new List<CalcPipe>();
        public List<CalcNode> Sources = new List<CalcNode>();
        public List<CalcNode> Ends = new List<CalcNode>();
        public int[,] A;
        public double Density;
        public double Viscosity;
        public int Eq_Lambda;
        public int Eq_Air;
        /// <summary>
        /// Independent loop count from FillStat; zero or less means flows follow from the tree
        /// alone and BalanceDebits skips the solve.
        /// </summary>
        public int Complexity;
        public bool Balanced;
        public int Iterations;
        /// <summary>
        /// Largest value in errs after the last pass; positive infinity when a merging node had no
        /// usable pressure, and Balanced is set from it being finite.
        /// </summary>
        public double MaxErr;
        public CalcNode MaxErrNode;
        public double Time;
        public string Log = "";
        public List<CalcObj> UnderPumped = new List<CalcObj>();

        /// <summary>
        /// Square system with one row and one column per core pipe, addressed by index_CorePipes,
        /// with its right side and its solution in the same pipe order; the sign of a solved value
        /// gives flow direction relative to the pipe's Start.
        /// </summary>
        double[,] matrix;
        double[] vector;
        double[] solve;
        /// <summary>
        /// Sum of all positive node and pipe draws; it caps solved flows and is the reference for
        /// the checks in IsSolveBad and CalcRs.
        /// </summary>
        double fullDebit;
        /// <summary>
        /// Relative pressure spread per merging core node, filled by CalcErrs; its keys also decide
        /// which rows of the matrix get loop equations.
        /// </summary>
        Dictionary<CalcNode, double> errs = new Dictionary<CalcNode, double>();
        /// <summary>
        /// Per node, incoming pipes whose pressure has not yet arrived during CalcPressures; a node
        /// is expanded only when this reaches zero.
        /// </summary>
        protected Dictionary<CalcNode, int> inputsLeft = new Dictionary<CalcNode, int>();
        /// <summary>
        /// Pressures delivered so far to each node; their average becomes Pin.
        /// </summary>
        protected Dictionary<CalcNode, List<double>> inputPressures = new Dictionary<CalcNode, List<double>>();
        /// <summary>
        /// Set when ApplySolve or CorrectDirections flips a pipe during a pass; a pass with any
        /// flip never ends the balancing loop.
        /// </summary>
        bool directionsChanged;
        /// <summary>
        /// Scratch maps for IsSolveBad: solved inflow count per core node, and nodes that would
        /// receive flow through a reversed pipe.
        /// </summary>
        Dictionary<CalcNode, int> inputs = new Dictionary<CalcNode, int>();
        Dictionary<CalcNode, bool> newEnds = new Dictionary<CalcNode, bool>();

        public CalcNet(int id, int level, double density, double viscosity, int eq_Lambda, int eq_Air)
        {
            Id = id;
            Level = level;
            Density = density;
            Viscosity = viscosity;
            Eq_Lambda = eq_Lambda;
            Eq_Air = eq_Air;
        }

        /// <summary>
        /// Builds a copy without the objects in skip, also dropping any pipe whose start or end
        /// node is skipped. Cloned pipes are rewired to the cloned nodes through nodeClones, and
        /// each cloned node's pipe list gets only clones of surviving pipes. Core lists, Ends and
        /// matrix state are not copied; Topology or Recalc rebuilds them on the copy.
        /// </summary>
        public object Clone(List<CalcObj> skip)
        {
            CalcNet n = new CalcNet(Id, Level, Density, Viscosity, Eq_Lambda, Eq_Air);
            Dictionary<CalcNode, CalcNode> nodeClones = new Dictionary<CalcNode, CalcNode>();
            Dictionary<CalcPipe, CalcPipe> pipeClones = new Dictionary<CalcPipe, CalcPipe>();
            foreach (CalcNode node in Nodes)
            {
                if (skip.Contains(node)) continue;

                CalcNode nodeClone = (CalcNode)node.Clone();
                nodeClones.Add(node, nodeClone);
                n.Nodes.Add(nodeClone);
            }
            foreach (CalcPipe pipe in Pipes)
            {
                if (skip.Contains(pipe)) continue;
                // A pipe touching a skipped node must be dropped here, because the nodeClones
                // lookups below would throw for a node that was never cloned.
                if (skip.Contains(pipe.Start) || skip.Contains(pipe.End)) continue;

                CalcPipe pipeClone = (CalcPipe)pipe.Clone();
                pipeClone.Start = nodeClones[pipe.Start];
                pipeClone.End = nodeClones[pipe.End];
                pipeClones.Add(pipe, pipeClone);
                n.Pipes.Add(pipeClone);
            }
            foreach (CalcNode node in Nodes)
            {
                foreach (CalcPipe pipe in node.Pipes)
                {
                    // Both the node and the pipe must have survived, so cloned nodes never list
                    // pipes that were skipped.
                    if (nodeClones.ContainsKey(node) && pipeClones.ContainsKey(pipe)) nodeClones[node].Pipes.Add(pipeClones[pipe]);
                }
            }
            foreach (CalcNode node in Sources)
            {
                if (nodeClones.ContainsKey(node)) n.Sources.Add(nodeClones[node]);
            }
            return n;
        }

        public object Clone()
        {
            return Clone(new List<CalcObj>());
        }

        /// <summary>
        /// Rebuilds levels, ends, core and starting flows exactly as Recalc does, but runs no
        /// balancing.
        /// </summary>
        public void Topology()
        {
            InitLevels();
            FillEnds();
            FillCore();
            InitDebits();
            FillStat();
        }

        /// <summary>
        /// Returns the number of balancing passes used. Afterwards each node whose type is not a
        /// source type is checked. sumAll is its own draw plus outgoing minus incoming pipe flow,
        /// and delta is node Q minus own draw minus outgoing flow. Either above 1e-5 in size is
        /// logged.
        /// </summary>
        public int Recalc(Action<int> setProgress=null)
        {
            Log = "";
            long t1 = DateTime.Now.Ticks;

            InitLevels();
            FillEnds();
            FillCore();
            InitDebits();
            FillStat();

            long t2 = DateTime.Now.Ticks;

            if (setProgress != null)
                BalanceDebits(setProgress);
            else
                BalanceDebits();

            long t3 = DateTime.Now.Ticks;

            // Ticks are 100 ns, so dividing by 10000 gives milliseconds; the long division
            // truncates before the value is stored as double.
            Time = (t3 - t1) / 10000;

            App.Log.AddLn(
                $"Сеть {Id}, complexity={Complexity}\n    Iter={Iterations}   MaxErr={MaxErr * 100}% "
                + (MaxErrNode != null ? $"(n#{MaxErrNode.Id})" : "")
                + $"   Time={Time} ms"
            );

            for (int i = 0; i < Nodes.Count; i++)
            {
                CalcNode n = Nodes[i];
                if (CalcNode.SourceTypes.Contains(n.Type)) continue;

                // Example: draw 0.1, one outgoing pipe carrying 0.3 and one incoming pipe carrying
                // 0.4 (each taken as Q plus half its own draw) give sumAll = 0.1 + 0.3 - 0.4 = 0,
                // and delta = 0.4 - 0.1 - 0.3 = 0 when ApplySolve set n.Q to 0.4.
                double sumOut = n.Qself, sumAll = n.Qself, delta = n.Q - n.Qself;
                foreach (var p in n.Pipes)
                {
                    sumOut += (p.Q + p.Qself / 2) * (p.Start == n ? 1 : 0);
                    sumAll += (p.Q + p.Qself / 2) * (p.Start == n ? 1 : -1);
                    delta -= (p.Q + p.Qself / 2) * (p.Start == n ? 1 : 0);
                }
                if (Math.Abs(sumAll) > 0.00001 || Math.Abs(delta) > 0.00001)
                {
                    var scheme=MainWindow.context.Scheme;
                    var nodeIdT=scheme.Nodes[n.Orig].IdT;
                    App.Log.AddLn($"    ошибка?    n{nodeIdT}: sumAll={sumAll}, sumOut={sumOut}, delta={delta}, Orig={n.Orig}");
                }
            }
            
            return Iterations;
        }

        /// <summary>
        /// Assigns each node its hop distance from the nearest source and caches list indices, then
        /// flips every pipe whose Start lies farther from the sources than its End. Only sources
        /// with NetLevel &gt;= 0 seed the walk. A seed's own Level is set to 0 only for the plain
        /// source type, but RInitLevels treats every member of Sources as level 0 anyway.
        /// </summary>
        protected void InitLevels()
        {
            for (int i = 0; i < Pipes.Count; i++)
            {
                CalcPipe p = Pipes[i];
                p.Level = -1;
                p.index_Pipes = i;
            }
            for (int i = 0; i < Nodes.Count; i++)
            {
                CalcNode n = Nodes[i];
                n.Level = -1;
                n.index_Nodes = i;
            }
            foreach (CalcNode n in Sources)
            {
                if (n.NetLevel >= 0)
                {
                    if (n.Type == (int)Node.NodeType.source) n.Level = 0;
                    RInitLevels(n);
                }
            }
            foreach (CalcPipe p in Pipes)
            {
                // Members of Sources count as level 0 whatever their Level field says; unreached
                // nodes keep -1, which compares below every real level.
                int startLvl = Sources.Contains(p.Start) ? 0 : p.Start.Level;
                int endLvl = Sources.Contains(p.End) ? 0 : p.End.Level;
                if (startLvl > endLvl)
                    p.ChangeDirection();
            }
        }

        /// <summary>
        /// Depth-first relaxation over this net's pipes: each pipe takes the level of its nearer
        /// end, and a neighbour is lowered to nlvl + 1 and walked again whenever this path is
        /// shorter. Example: pipes S-A and A-B from source S give A level 1 and B level 2, with
        /// pipe levels 0 and 1. A later pipe S-B lowers B to 1 and re-walks from B. Sources are
        /// never relabelled or entered.
        /// </summary>
        protected void RInitLevels(CalcNode n)
        {
            int nlvl = Sources.Contains(n) ? 0 : n.Level;

            foreach (CalcPipe p in n.Pipes)
            {
                if (p.NetOut == Id)
                {
                    if (p.Level >= nlvl || p.Level == -1)
                    {
                        p.Level = nlvl;
                        CalcNode m = p.Start == n ? p.End : p.Start;
                        // A neighbour is re-entered only when its level strictly drops, which ends
                        // the recursion on cycles.
                        if (m.Level > nlvl + 1 || m.Level == -1)
                        {
                            if (!Sources.Contains(m))
                            {
                                m.Level = nlvl + 1;
                                RInitLevels(m);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A node is an end when none of its pipes has a level at or above the node's own, meaning
        /// no pipe leads farther from the sources; a node with no pipes is always an end.
        /// </summary>
        protected void FillEnds()
        {
            Ends.Clear();
            foreach (CalcNode n in Nodes)
            {
                int outs = 0;
                foreach (CalcPipe p in n.Pipes)
                {
                    if (p.Level >= n.Level) outs++;
                }
                if (outs == 0) Ends.Add(n);
            }
        }

        /// <summary>
        /// Collects the core by walking upstream in rounds. The first round takes every node with
        /// two or more incoming pipes of this net, and each later round takes the start nodes of
        /// the incoming pipes just added. A node's position in CoreNodes and a pipe's position in
        /// CorePipes become the matrix indices used by MakeMatrix, CalcRs and ApplySolve;
        /// everything else keeps -1.
        /// </summary>
        protected void FillCore()
        {
            CoreNodes.Clear();
            CorePipes.Clear();

            List<CalcNode> last = new List<CalcNode>();
            foreach (CalcNode n in Nodes)
            {
                if (IsFusion(n))
                {
                    last.Add(n);
                }
            }
            foreach (CalcNode n in Nodes)
            {
                n.index_CoreNodes = -1;
            }
            foreach (CalcPipe p in Pipes)
            {
                p.index_CorePipes = -1;
            }
            List<CalcNode> starts = new List<CalcNode>();
            // Capped at Nodes.Count rounds; a round whose nodes were all indexed already leaves
            // starts empty, and the next round stops.
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (last.Count <= 0) break;

                foreach (CalcNode n in last)
                {
                    if (n.index_CoreNodes < 0)
                    {
                        n.index_CoreNodes = CoreNodes.Count;
                        CoreNodes.Add(n);
                        foreach (CalcPipe p in n.Pipes)
                        {
                            // Only incoming pipes are added, and only when their end node is first
                            // indexed, so no pipe enters CorePipes twice.
                            if (p.End == n && p.NetOut == Id)
                            {
                                p.index_CorePipes = CorePipes.Count;
                                CorePipes.Add(p);
                                if (p.Start.index_CoreNodes < 0)
                                {
                                    starts.Add(p.Start);
                                }
                            }
                        }
                    }
                }
                last.Clear();
                foreach (CalcNode n in starts)
                {
                    last.Add(n);
                }
                starts.Clear();
            }
        }

        /// <summary>
        /// Seeds flows before balancing. Each node draw is added to the node and split evenly over
        /// its incoming pipes, recursively back to a source. A pipe's own draw counts half on the
        /// pipe and in full on its start node, then travels upstream the same way. Example: a node
        /// with draw 0.2 and two incoming pipes gives each pipe 0.1, and each pipe's start node
        /// gains 0.1 and passes it on.
        /// </summary>
        protected void InitDebits()
        {
            foreach (CalcPipe p in Pipes)
            {
                p.Q = 0;
            }
            foreach (CalcNode n in Nodes)
            {
                n.Q = 0;
            }
            foreach (CalcNode n in Nodes)
            {
                if (n.Qself != 0)
                {
                    n.Q += n.Qself;
                    RInitDebits(n, n.Qself);
                }
            }
            foreach (CalcPipe p in Pipes)
            {
                if (p.Qself != 0)
                {
                    p.Q += p.Qself / 2;
                    p.Start.Q += p.Qself;
                    RInitDebits(p.Start, p.Qself);
                }
            }
        }

        /// <summary>
        /// Only incoming pipes of this net carry the share. A non-source node with none of them
        /// ends the walk; the quotient is then never used because the loop body does not run.
        /// </summary>
        protected void RInitDebits(CalcNode n, double Q)
        {
            if (Sources.Contains(n))
                return;

            List<CalcPipe> pipes = new List<CalcPipe>();
            foreach (CalcPipe p in n.Pipes)
            {
                if (p.NetOut == Id && n != p.Start)
                {
                    pipes.Add(p);
                }
            }

            double deb = Q / pipes.Count;
            foreach (CalcPipe p in pipes)
            {
                p.Q += deb;
                p.Start.Q += deb;
                RInitDebits(p.Start, deb);
            }
        }

        /// <summary>
        /// Counts independent loops with all sources joined into one node: pipes minus nodes plus
        /// sources, leaving out pipes and nodes still at level -1. Example: source S with pipes
        /// S-A, A-B, A-C and B-C gives 4 - 4 + 1 = 1; a tree grown from one source gives 0.
        /// </summary>
        protected void FillStat()
        {
            int noLevelPipes = 0, noLevelNodes = 0;
            foreach (CalcPipe p in Pipes)
            {
                if (p.Level < 0) noLevelPipes++;
            }
            foreach (CalcNode n in Nodes)
            {
                if (n.Level < 0) noLevelNodes++;
            }

            Complexity = Pipes.Count - Nodes.Count + Sources.Count - noLevelPipes + noLevelNodes;
        }

        /// <summary>
        /// With no loops, pressures follow directly and the solve is skipped. Otherwise each pass
        /// solves the core flows, writes them back, recomputes pressures over the core, flips pipes
        /// that cannot feed a source, and refreshes resistances and errors. The loop ends on a pass
        /// with no flips that meets the tolerance with a finite solution, reaches 50 consecutive
        /// non-finite results, or is judged unsolvable by IsSolveImpossible.
        /// </summary>
        public void BalanceDebits(Action<int> setProgress=null)
        {
            Iterations = 0;
            directionsChanged = false;

            fullDebit = 0;
            foreach (CalcNode n in Nodes)
                if (n.Qself > 0) fullDebit += n.Qself;
            foreach (CalcPipe p in Pipes)
                if (p.Qself > 0) fullDebit += p.Qself;

            Log += $"FullDebit = {fullDebit * 3600}\n";

            if (Complexity <= 0)
            {
                CalcPressures();
                Balanced = true;
                if (setProgress != null) setProgress(BalanceMaxIterations);
                return;
            }
            int lastMaxErrTimes = 0, errCnt=0;
            // These first errors come from the InitDebits flows; they decide which nodes get loop
            // rows in the first MakeMatrix call.
            CalcPressures(true);
            CalcRs();
            CalcErrs();
            // Infinity until a pass completes, so Balanced stays false if no pass runs.
            MaxErr = double.PositiveInfinity;
            lastMaxErrTimes = 0;
            errCnt=0;

            while (Iterations < BalanceMaxIterations)
            {
                Iterations++;

                // Loop rows use the averaged resistance r with no constant term; the rv and rf
                // secant terms apply only when fast is true.
                MakeMatrix(false);

                SolveMatrix();
                // Cleared after the solve so that only flips made during this pass count.
                directionsChanged = false;
                ApplySolve();
                CalcPressures(true);
                CorrectDirections();
                
                CalcRs();
                CalcErrs();
                CalcMaxErr();

                bool isImpossible=IsSolveImpossible();
                // errCnt counts consecutive passes with a NaN or infinite solution or an infinite
                // pressure spread; any pass without these resets it to 0.
                if (IsSolveHasInf() || MaxErr == double.PositiveInfinity)
                    errCnt+=1;
                else
                    errCnt=0;

                if (setProgress != null)
                    setProgress(Iterations);
                App.Log.AddLn($"iter {Iterations}: directionsChanged={directionsChanged}, Impossible={isImpossible}, errCnt={errCnt}, maxErr={MaxErr}"
                  + (MaxErrNode != null ? $" (n#{MaxErrNode.Id})" : "")
                );

                // Example with 100 passes allowed: at pass 50 the tolerance is 0.001 × 0.125 =
                // 0.000125, and at pass 100 it is the full 0.001, so early passes stop only on
                // much smaller errors.
                double progressCubed = Math.Pow((double)Iterations / BalanceMaxIterations, 3);

                if ((!directionsChanged && errCnt == 0 && MaxErr < BalanceAccuracy * progressCubed) || (!directionsChanged && (errCnt>=50 || isImpossible)))
                    break;

                lastMaxErrTimes++;
            }

            // Full pressure pass that also covers non-core pipes, then a last direction check;
            // flips made here do not cause another solve.
            CalcPressures();
            CorrectDirections();

            Balanced = MaxErr < double.PositiveInfinity;
        }

        /// <summary>
        /// Resets every non-source node to vacuum and counts its incoming pipes of this net, then
        /// pushes pressures downstream from each source. Pout is reset only for nodes whose type is
        /// not a source type, and members of Sources keep both Pin and Pout. Nothing is changed
        /// when there are no pipes or when density or viscosity is not positive.
        /// </summary>
        public void CalcPressures(bool coreOnly=false)
        {
            if(Pipes.Count==0)
                return;
            if(Density<=0 || Viscosity<=0)
                return;

            inputsLeft.Clear();
            inputPressures.Clear();

            foreach (CalcNode n in Nodes)
            {
                inputsLeft.Add(n, 0);
                inputPressures.Add(n, new List<double>());
                // Sources get no input count because RCalcPressures never delivers pressure to
                // them.
                if (!Sources.Contains(n))
                {
                    foreach (CalcPipe p in n.Pipes)
                    {
                        if (p.NetOut == Id && p.End == n)
                        {
                            inputsLeft[n]++;
                        }
                    }

                    n.Pin = Calc.Pvacuum;
                    if (!CalcNode.SourceTypes.Contains(n.Type))
                    {
                        n.Pout = Calc.Pvacuum;
                    }
                }
            }

            foreach (CalcNode n in Sources)
            {
                RCalcPressures(n, coreOnly);
            }
        }

        /// <summary>
        /// Walks the outgoing pipes of a node whose outlet pressure is known. Each pipe delivers
        /// start pressure minus its loss, clamped at vacuum, to its end node. That node is expanded
        /// only after every incoming pipe has delivered, and its Pin is the plain average: arrivals
        /// of 100 and 98 give 99. A node whose inputs never all arrive stays at vacuum. With
        /// coreOnly, pipes outside the core are skipped.
        /// </summary>
        protected void RCalcPressures(CalcNode start, bool coreOnly=false)
        {
            foreach (CalcPipe p in start.Pipes)
            {
                if (p.Start == start && p.NetOut == Id)
                {
                    if (coreOnly)
                    {
                        if (p.index_CorePipes < 0)
                        {
                            continue;
                        }
                    }

                    // Losses are computed only when the start is above vacuum; otherwise both
                    // parts are taken as zero.
                    if (start.Pout > Calc.Pvacuum)
                    {
                        p.PlossL = Calc.PressureLossL(start.Pout, p.L, p.D, p.Q, Density, Viscosity, p.n, Eq_Lambda);
                        // The height loss is evaluated at the mean of the pressures before and
                        // after friction.
                        double AvgP = Calc.AvgPressure(start.Pout, start.Pout - p.PlossL, Density);
                        p.PlossH = Calc.PressureLossH(start.Z, p.End.Z, Density, AvgP, Eq_Air);
                    }
                    else
                    {
                        p.PlossL = 0;
                        p.PlossH = 0;
                    }

                    p.V = Calc.Speed(p.Q, p.D, start.Pout - p.PlossL - p.PlossH, Density);

                    if (!Sources.Contains(p.End))
                    {
                        double Pend = start.Pout - p.Ploss;
                        if (Pend < Calc.Pvacuum)
                            Pend = Calc.Pvacuum;

                        inputsLeft[p.End]--;
                        inputPressures[p.End].Add(Pend);

                        if (inputsLeft[p.End] <= 0)
                        {
                            
                            p.End.Pin = inputPressures[p.End].Average();
                            // Source-type nodes keep their own Pout; only their Pin records the
                            // arrivals.
                            if (!CalcNode.SourceTypes.Contains(p.End.Type))
                            {
                                p.End.Pout = p.End.Pin;
                            }
                            if (p.End.Pout < Calc.Pvacuum)
                            {
                                p.End.Pout = Calc.Pvacuum;
                            }
                            RCalcPressures(p.End, coreOnly);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks each pipe of this net that enters a source. If the pressure at the pipe's start
        /// is below the source pressure plus the height term between the two, the pipe cannot feed
        /// the source. It is then flipped to leave the source and its flow is zeroed. Pipes already
        /// leaving a source are not touched.
        /// </summary>
        public void CorrectDirections()
        {
            foreach (CalcNode n in Sources)
            {
                foreach (CalcPipe p in n.Pipes)
                {
                    if (p.NetOut == Id)
                    {
                        double avgP = Calc.AvgPressure(n.Pout, p.Start.Pout, Density);
                        double lossH = n.Pout + Calc.PressureLossH(p.Start.Z, n.Z, Density, avgP, Eq_Air);
                        if (p.End == n && p.Start.Pout < lossH)
                        {
                            p.ChangeDirection();
                            p.Q = 0;
                            directionsChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives linear resistances for the core pipes. r is friction loss over flow when both
        /// are positive. Otherwise it comes from PressureLossL at the start pressure (10 when at
        /// vacuum) and the previous flow, or a diameter-based flow when the previous one is zero or
        /// above fullDebit. The result is averaged with the old r to damp swings: old 4 and new 2
        /// give 3.
        /// </summary>
        public void CalcRs()
        {
            int zeros = 0;
            for (int i = 0; i < CorePipes.Count; i++)
            {
                CalcPipe p = CorePipes[i];
                double pAfterLoss = p.Start.Pout - p.PlossL;
                double r;
                if (p.Q > 0 && p.Start.Pout > Calc.Pvacuum && p.PlossL > 0)
                    r = p.PlossL / p.Q;
                else
                {
                    double P0 = (p.Start.Pout > Calc.Pvacuum ? p.Start.Pout : 10);
                    double Q0 = Math.Abs(p.prevQ);
                    if (Q0 <= 0 || Q0 > fullDebit) Q0 = Math.PI / 20 * Math.Pow(p.D, 2) / 20;
                    r = Calc.PressureLossL(P0, p.L, p.D, Q0, Density, Viscosity, p.n, Eq_Lambda) / Q0;
                }
                p.r = (p.r + r) / 2;

                // When the pipe kept its start and both this pass and the previous one had
                // positive flow, the secant of after-friction pressure against flow gives rv and
                // the intercept rf, so loss ≈ rv·Q + rf. Example: previous Q 1 at 100, now Q 2 at
                // 90 with PlossL 15 gives rv 10 and rf -5.
                if (p.prevStart != null && p.prevStart == p.Start && p.prevQ != p.Q && p.Q > 0 && p.prevQ > 0
                    && p.Start.Pout > Calc.Pvacuum && p.prevP != pAfterLoss)
                {
                    p.rv = (p.prevP - pAfterLoss) / (p.Q - p.prevQ);
                    p.rf = p.PlossL - p.rv * p.Q;
                }
                else
                {
                    p.rv = p.r;
                    p.rf = 0;
                }

                // A non-positive slope or a positive intercept is rejected in favour of plain r.
                if (p.rv <= 0 || p.rf > 0)
                {
                    p.rv = p.r;
                    p.rf = 0;
                    zeros++;
                }
                // Kept for the secant in the next call.
                p.prevQ = p.Q;
                p.prevP = pAfterLoss;
                p.prevStart = p.Start;
            }
        }

        /// <summary>
        /// For each non-source core node with at least two incoming pipes, compares the pressures
        /// they deliver (start Pout minus pipe loss, passed through Calc.toAbs) and stores (max -
        /// min) / min. Example: 100 and 101 give 0.01. If either extreme is not positive, the entry
        /// is infinity. Nodes with one incoming pipe get no entry.
        /// </summary>
        public void CalcErrs()
        {
            errs.Clear();
            foreach (CalcNode n in CoreNodes)
            {
                if (!Sources.Contains(n))
                {
                    double min = -1, max = -1, P;
                    int cnt = 0;
                    foreach (CalcPipe p in n.Pipes)
                    {
                        if (p.End == n && p.NetOut == Id)
                        {
                            P = Calc.toAbs(p.Start.Pout - p.Ploss);
                            if (P < min || min < 0) min = P;
                            if (P > max || max < 0) max = P;
                            cnt++;
                        }
                    }
                    if (cnt > 1)
                    {
                        double err = (min > 0 && max > 0) ? (max - min) / min : double.PositiveInfinity;
                        errs.Add(n, err);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the largest entry; with no entries MaxErr is 0 and MaxErrNode is null, and an
        /// infinite entry beats every finite one.
        /// </summary>
        public void CalcMaxErr()
        {
            MaxErr = 0;
            MaxErrNode = null;
            foreach (var kvp in errs)
            {
                if (kvp.Value > MaxErr)
                {
                    MaxErr = kvp.Value;
                    MaxErrNode = kvp.Key;
                }
            }
        }

        /// <summary>
        /// Builds one equation per core pipe, in the pipe's own row. A pipe ending at a source gets
        /// Q = 0. A pipe ending at a node with one incoming pipe gets continuity there: its flow
        /// minus the other core flows equals the node draw plus the known non-core flows. A merging
        /// node with k incoming pipes gets one continuity row and k - 1 pressure rows, which keeps
        /// the matrix square.
        /// </summary>
        public void MakeMatrix(bool fast=false)
        {
            if (!fast)
                Log += $"Iter {Iterations} MakeMatrix fast={fast}\n";
            matrix = new double[CorePipes.Count, CorePipes.Count];
            vector = new double[CorePipes.Count];

            CalcPipe p;
            CalcNode n;

            for (int i = 0; i < CorePipes.Count; i++)
            {
                p = CorePipes[i];

                if (Sources.Contains(p.End))
                {
                    matrix[i, i] = 1;
                    vector[i] = 0;
                }
                else if (!IsFusion(p.End))
                {
                    vector[i] = p.End.Qself;
                    foreach (CalcPipe p1 in p.End.Pipes)
                    {
                        if (p1.NetOut == Id)
                        {
                            if (p1.index_CorePipes >= 0)
                            {
                                matrix[i, p1.index_CorePipes] = (p1.index_CorePipes == i ? 1 : -1);
                            }
                            else
                            {
                                vector[i] += p1.Q + p1.Qself / 2;
                            }
                        }
                    }
                }
            }

            foreach (var e in errs)
            {
                n = e.Key;

                var chains = Chains2Node(n);

                int refKey = chains.First().Key;
                CalcPipe cend = chains[refKey].Last();
                // The first chain is the reference; the row of its last pipe, the one entering n,
                // holds continuity at n.
                vector[cend.index_CorePipes] = n.Qself;
                foreach (CalcPipe p1 in n.Pipes)
                {
                    if (p1.NetOut == Id)
                    {
                        if (p1.index_CorePipes >= 0)
                        {
                            matrix[cend.index_CorePipes, p1.index_CorePipes] = (p1.End == n ? 1 : -1);
                        }
                        else
                        {
                            vector[cend.index_CorePipes] += p1.Q + p1.Qself / 2;
                        }
                    }
                }
                // Nodes of reductor type or higher also put the flows of pipes that start there
                // and belong to a higher net level on the right side.
                if (n.Type >= (int)Node.NodeType.reductor)
                {
                    foreach (CalcPipe p1 in n.Pipes)
                    {
                        if (p1.NetLevel > Level && p1.Start == n)
                        {
                            vector[cend.index_CorePipes] += p1.Q + p1.Qself / 2;
                        }
                    }
                }

                // Example: sources feed n through single pipes a (reference) and b. The row of b
                // becomes r_b·Q_b − r_a·Q_a = P_b − P_a plus height terms, while the row of a
                // holds Q_a + Q_b minus outgoing core flows. Because of += and -=, a pipe lying on
                // both chains cancels out.
                foreach (var c in chains)
                {
                    if (c.Key != refKey)
                    {
                        CalcPipe pl = c.Value.Last();

                        double vec = 0;
                        foreach (CalcPipe p1 in c.Value)
                        {
                            matrix[pl.index_CorePipes, p1.index_CorePipes] += (fast ? p1.rv : p1.r);
                            vec -= (fast ? p1.rf : 0);
                        }
                        foreach (CalcPipe p1 in chains[refKey])
                        {
                            matrix[pl.index_CorePipes, p1.index_CorePipes] -= (fast ? p1.rv : p1.r);
                            vec += (fast ? p1.rf : 0);
                        }

                        vector[pl.index_CorePipes] = vec;

                        // The right side adds this chain's start pressure minus the reference
                        // chain's, each corrected by the height term from its start height to 0.
                        vector[pl.index_CorePipes] -= chains[refKey].First().Start.Pout;
                        vector[pl.index_CorePipes] += c.Value.First().Start.Pout;
                        vector[pl.index_CorePipes] += Calc.PressureLossH(chains[refKey].First().Start.Z, 0, Density, chains[refKey].First().Start.Pout, Eq_Air);
                        vector[pl.index_CorePipes] -= Calc.PressureLossH(c.Value.First().Start.Z, 0, Density, c.Value.First().Start.Pout, Eq_Air);
                    }
                }
            }
        }

        /// <summary>
        /// True when at least two pipes of this net end at the node; these are the nodes where
        /// CalcErrs compares arriving pressures.
        /// </summary>
        public bool IsFusion(CalcNode n)
        {
            int cnt = 0;
            foreach (CalcPipe p in n.Pipes)
                if (p.NetOut == Id && p.End == n) cnt++;
            return cnt >= 2;
        }

        /// <summary>
        /// For each incoming pipe of this net, follows the path upstream by taking the first
        /// incoming pipe of each node reached. A chain stops at a source, a node in starts, or a
        /// node with no incoming pipe, and at most CorePipes.Count steps are taken. Lists are
        /// reversed before returning, so each chain runs from its upstream start to the pipe
        /// entering node; keys number the incoming pipes in node.Pipes order.
        /// </summary>
        public Dictionary<int, List<CalcPipe>> Chains2Node(CalcNode node, List<CalcNode> starts=null)
        {
            if (starts == null) starts = new List<CalcNode>();

            Dictionary<int, List<CalcNode>> res = new Dictionary<int, List<CalcNode>>();
            Dictionary<int, List<CalcPipe>> resP = new Dictionary<int, List<CalcPipe>>();
            int i = 0;
            foreach (CalcPipe p in node.Pipes)
            {
                if (p.NetOut == Id && p.End == node)
                {
                    resP.Add(i, new List<CalcPipe> { p });
                    res.Add(i, new List<CalcNode> { node, p.Start });
                    i++;
                }
            }


            for (int j = 0; j < CorePipes.Count; j++)
            {
                bool stop = true;
                foreach (KeyValuePair<int, List<CalcNode>> ss in res)
                {
                    CalcNode s = ss.Value.Last();
                    if (!Sources.Contains(s) && !starts.Contains(s))
                    {
                        foreach (CalcPipe p in s.Pipes)
                        {
                            if (p.NetOut == Id && p.End == s)
                            {
                                resP[ss.Key].Add(p);
                                res[ss.Key].Add(p.Start);
                                stop = false;
                                break;
                            }
                        }
                    }
                }
                if (stop) break;
            }

            foreach (KeyValuePair<int, List<CalcNode>> ss in res)
            {
                res[ss.Key].Reverse();
                resP[ss.Key].Reverse();
            }

            return resP;
        }

        /// <summary>
        /// Solves matrix · x = vector with Math.NET on a dense copy and keeps the result in
        /// core-pipe order.
        /// </summary>
        public void SolveMatrix()
        {
            var A = Matrix<double>.Build.DenseOfArray(matrix);
            var x = Vector<double>.Build.Dense(vector);

            var y = A.Solve(x);
            solve = new double[y.Count];
            for (int i = 0; i < y.Count; i++)
            {
                solve[i] = y[i];
            }
        }

        /// <summary>
        /// Reports the system as unsolvable when a merging node with infinite spread meets two
        /// conditions. First, every chain to it, walked only up to the nearest source or merging
        /// node, starts at a source or at a merging node with finite spread. Second, its own Pin is
        /// still vacuum. Each chain ends at the node itself, so the vacuum test is on that node.
        /// </summary>
        public bool IsSolveImpossible()
        {
            bool res = false;

            List<CalcNode> stopNodes = new List<CalcNode>();
            foreach (CalcNode n in CoreNodes)
            {
                if (errs.ContainsKey(n) | Sources.Contains(n))
                    stopNodes.Add(n);
            }

            foreach (CalcNode n in CoreNodes)
            {
                if (!stopNodes.Contains(n) || Sources.Contains(n))
                    continue;

                if (errs[n] < double.PositiveInfinity)
                    continue;

                Dictionary<int, List<CalcPipe>> chains = Chains2Node(n, stopNodes);

                int deadChains = 0;
                foreach (var c in chains)
                {
                    if (Sources.Contains(c.Value.First().Start) || errs.ContainsKey(c.Value.First().Start))
                    {
                        // Sources are tested first so errs is indexed only for keys it holds.
                        if (Sources.Contains(c.Value.First().Start) || errs[c.Value.First().Start] != double.PositiveInfinity)
                        {
                            if (c.Value.Last().End.Pin == Calc.Pvacuum)
                                deadChains++;
                        }
                    }
                }
                if (deadChains >= chains.Count)
                {
                    res = true;
                    break;
                }
            }

            return res;
        }

        public bool IsSolveHasInf()
        {
            for (int i = 0; i < solve.Length; i++)
            {
                if (Double.IsInfinity(solve[i]) || Double.IsNaN(solve[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the last solve for plausibility without writing it back. The net outflow summed
        /// over core nodes must stay within 1% of fullDebit, and no flow may exceed fullDebit. Each
        /// core node outside source types must receive flow through a core pipe. A node receiving
        /// flow through a reversed pipe, unless it is an end or a source, must not sit on a
        /// directed cycle.
        /// </summary>
        public bool IsSolveBad()
        {
            inputs.Clear();
            newEnds.Clear();

            double checkQout = 0;
            // A core pipe with both ends in the core adds its solved value at its start and
            // subtracts it at its end, so such terms cancel and the non-core Q values remain.
            foreach (CalcNode n in CoreNodes)
            {
                inputs.Add(n, 0);
                foreach (CalcPipe p in n.Pipes)
                {
                    if (p.index_CorePipes <= -1)
                    {
                        checkQout += p.Q;
                    }
                    else
                    {
                        if (p.Start == n)
                        {
                            checkQout += (solve[p.index_CorePipes]);
                        }
                        else
                        {
                            checkQout -= (solve[p.index_CorePipes]);
                        }
                    }
                }
            }
            if (Math.Abs(checkQout - fullDebit) > fullDebit * 0.01)
            {
                App.Log.AddLn($"  --  solve is bad: fullCoreQout = {checkQout * 3600}");
                return true;
            }

            for (int i = 0; i < CorePipes.Count; i++)
            {
                if (Math.Abs(solve[i]) > fullDebit * 1.00001)
                    return true;

                // A non-negative value means flow from Start to End, so End receives; a negative
                // value means Start receives.
                CalcNode n = solve[i] >= 0 ? CorePipes[i].End : CorePipes[i].Start;
                inputs[n]++;

                if (solve[i] < 0 && !newEnds.ContainsKey(n))
                {
                    newEnds.Add(n, true);
                }
            }
            foreach (var nv in inputs)
            {
                if (nv.Value == 0 && !CalcNode.SourceTypes.Contains(nv.Key.Type))
                {
                    return true;
                }
            }

            if (newEnds.Count > 0)
            {
                foreach (var nv in newEnds)
                {
                    CalcNode n = nv.Key;

                    if (!Ends.Contains(n) && !Sources.Contains(n))
                    {

                        int c = IsInCycle(n);
                        if (c >= 0)
                        {

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Breadth-first walk upstream from n along solved flow directions, for at most
        /// CoreNodes.Count layers. Returns the index of the core pipe whose upstream node is n
        /// again, or of the pipe being examined when a layer grows past CoreNodes.Count; returns -1
        /// when neither happens.
        /// </summary>
        protected int IsInCycle(CalcNode n)
        {
            bool res = false;
            int index = -1;

            List<CalcNode> next = new List<CalcNode>();
            List<CalcNode> toCheck = new List<CalcNode> { n };

            for (int i = 0; i < CoreNodes.Count; i++)
            {
                if (i > 0)
                {
                    toCheck.Clear();
                    foreach (CalcNode n1 in next)
                    {
                        toCheck.Add(n1);
                    }
                }
                next.Clear();

                if (toCheck.Count <= 0)
                    break;

                foreach (CalcNode n1 in toCheck)
                {
                    CalcNode other;

                    foreach (CalcPipe p in n1.Pipes)
                    {
                        if (p.index_CorePipes < 0)
                            continue;

                        // A pipe feeds n1 if it ends at n1 with a non-negative value or starts at
                        // n1 with a negative one.
                        if (p.End == n1 && solve[p.index_CorePipes] >= 0)
                        {
                            other = p.Start;
                        }
                        else if (p.Start == n1 && solve[p.index_CorePipes] < 0)
                        {
                            other = p.End;
                        }
                        else
                            continue;

                        if (other == n || next.Count > CoreNodes.Count)
                        {
                            res = true;
                            index = p.index_CorePipes;
                            break;
                        }
                        else
                            next.Add(other);
                    }
                    if (res) break;
                }
                if (res) break;
            }

            return index;
        }

        /// <summary>
        /// Writes solved flows onto core pipes as magnitudes capped at fullDebit, and flips each
        /// pipe whose value was negative so that its Start stays the upstream end. A negative value
        /// on a pipe leaving a source is written as 0, but the pipe is still flipped. Example: -0.3
        /// on pipe A→B sets Q to 0.3 and turns the pipe into B→A.
        /// </summary>
        public void ApplySolve()
        {
            foreach (CalcNode n in Nodes)
            {
                n.Q = 0 + n.Qself;
            }
            for (int i = 0; i < solve.Length; i++)
            {
                double s=Math.Abs(solve[i]);
                if (s>fullDebit) s=fullDebit;
                if (solve[i] < 0 && Sources.Contains(CorePipes[i].Start))
                    s=0;
                CorePipes[i].Q = s;
                if (solve[i] < 0)
                {
                    CorePipes[i].ChangeDirection();
                    directionsChanged = true;
                }
            }
            // After the solve, each node's Q becomes its own draw plus the flows of the pipes that
            // start at it, each with half its own draw, as in InitDebits.
            foreach (CalcPipe p in Pipes)
            {
                p.Start.Q += p.Q + p.Qself / 2;
            }
        }
    }
}
