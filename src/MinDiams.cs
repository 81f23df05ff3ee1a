/*
 * Sizes pipe diameters for a pipe network in two stages. Set4All clones the net for every pair of
 * standard diameter and failure scenario, which FillPossibleFailures builds. It checks the clones
 * in parallel through CheckD4All and picks the smallest diameter that keeps node pressures and
 * pipe speeds within limits in every scenario. The core pipes get that diameter, and the lowest
 * core-node pressures seen at it go into minPs. MinimizeDiams4Chains then sizes the remaining
 * pipes along paths from the core to each end node, which Chains2Node supplies. CheckAltitudes is
 * a separate static elevation check.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Stokes
{
    /// <summary>
    /// Instance state is shared by Set4All and its parallel workers; Set4All must fill minPs and
    /// the core diameters before MinimizeDiams4Chains runs.
    /// </summary>
    class MinDiams
    {
        public CalcNet Net;
        /// <summary>
        /// Work items for CheckD4All: the candidate diameter, the index into possibleFailures, and
        /// a clone whose pipes all have that diameter.
        /// </summary>
        public List<Tuple<double, int, CalcNet>> queue = new List<Tuple<double, int, CalcNet>>();
        /// <summary>
        /// Visiting order of the seven blocks that Set4All cuts DnormList into.
        /// </summary>
        public static List<int> sequence = new List<int> { 3, 0, 6, 1, 5, 2, 4 };
        /// <summary>
        /// Smallest diameter known to pass every scenario and largest known to fail one; CheckD4All
        /// skips candidates above the first or at or below the second, and writes both under
        /// locker.
        /// </summary>
        protected double minGood = double.PositiveInfinity;
        protected double maxBad = double.NegativeInfinity;
        /// <summary>
        /// Each inner list is one failure scenario handed to Net.Clone; one empty list is used when
        /// no other scenario applies.
        /// </summary>
        protected List<List<CalcObj>> possibleFailures = new List<List<CalcObj>>();
        /// <summary>
        /// Per diameter, how many scenario clones passed; reaching possibleFailures.Count makes
        /// that diameter minGood.
        /// </summary>
        protected Dictionary<double, int> checkedD = new Dictionary<double, int>();
        /// <summary>
        /// Lowest outlet pressure of each core node across all scenarios at the chosen diameter,
        /// keyed by the original net's node; chain sizing starts from these.
        /// </summary>
        protected Dictionary<CalcNode, double> minPs = new Dictionary<CalcNode, double>();

        protected object locker = new object();

        public MinDiams(CalcNet net)
        {
            Net = net;
        }

        /// <summary>
        /// Returns non-source nodes whose Min_Pin, corrected by the elevation term at their Z,
        /// exceeds the weakest source's Pout corrected the same way. With no sources Pnnp stays
        /// infinite and nothing is returned.
        /// </summary>
        public static List<CalcNode> CheckAltitudes(CalcNet net)
        {
            List<CalcNode> OutNodes = new List<CalcNode>();
            double Pnnp = double.PositiveInfinity;
            double Pe = 0;
            foreach (var node in net.Sources)
            {
                Pe = node.Pout + Calc.PressureLossH(0, node.Z, net.Density, node.Pout);
                if (Pnnp > Pe)
                    Pnnp = Pe;
            }

            foreach (var node in net.Nodes)
            {
                if (!net.Sources.Contains(node))
                {
                    Pe = node.Min_Pin + Calc.PressureLossH(0, node.Z, net.Density, Pnnp);
                    if (Pe > Pnnp)
                        OutNodes.Add(node);
                }
            }

            return OutNodes;
        }

        /// <summary>
        /// Returns false and leaves the net's diameters unchanged when no standard diameter passes
        /// every scenario; otherwise sets core pipes, fills minPs, sizes the other pipes and
        /// returns true.
        /// </summary>
        public bool Set4All()
        {
            ParallelLoopResult pallelResult;

            Net.Topology();

            FillPossibleFailures();
            checkedD.Clear();

            // DnormList is cut into seven blocks of boundary entries, and the loops take the k-th
            // entry of each block in sequence order, so early work items span the whole range and
            // the bounds can prune later ones. With 20 diameters boundary is 3, and the first
            // round visits indices 9, 0, 18, 3, 15, 6, 12; index 20 in the last round fails the
            // range check.
            int boundary = (int)Math.Ceiling((decimal)Calc.DnormList.Length / (decimal)sequence.Count);
            for (int k = 0; k < boundary; k++)
                for (int l = 0; l < sequence.Count; l++)
                {
                    int case_num = sequence[l] * boundary + k;
                    if (case_num < Calc.DnormList.Length)
                    {
                        for (int i = 0; i < possibleFailures.Count; i++)
                        {
                            // Each scenario gets its own clone, so parallel checks share no pipe
                            // or node state.
                            CalcNet d4n = (CalcNet)Net.Clone(possibleFailures[i]);
                            double nD = Calc.DnormList[case_num];
                            foreach (var pipe in d4n.Pipes)
                                pipe.D = nD;
                            queue.Add(new Tuple<double, int, CalcNet>(nD, i, d4n));
                        }
                    }
                }

            minGood = double.PositiveInfinity;
            maxBad = double.NegativeInfinity;
            double d_final = double.NegativeInfinity;
            // Items finish in any order, and minGood and maxBad tighten as results arrive.
            pallelResult = Parallel.For(0, queue.Count, CheckD4All);

            if (pallelResult.IsCompleted)
                d_final = minGood;
            // No standard diameter passed every failure case: nothing is sized.
            if (d_final == double.PositiveInfinity)
                return false;


            foreach (var pipe in Net.CorePipes)
                pipe.D = d_final;

            // Only clones at the winning diameter count; each clone node maps back through Orig as
            // an index into Net.Nodes, and the lowest Pout across scenarios is kept.
            minPs.Clear();
            for (int i = 0; i < queue.Count; i++)
                if (queue[i].Item1 == d_final)
                    foreach (var node in queue[i].Item3.CoreNodes)
                        if (!minPs.ContainsKey(Net.Nodes[node.Orig]))
                        {
                            minPs.Add(Net.Nodes[node.Orig], node.Pout);
                        }
                        else
                        {
                            if (minPs[Net.Nodes[node.Orig]] > node.Pout)
                            {
                                minPs[Net.Nodes[node.Orig]] = node.Pout;
                            }
                        }

            // Relies on the core diameters and minPs set above.
            MinimizeDiams4Chains();

            App.Log.AddLn(String.Format("Самый правильный диаметр: {0}", d_final));
            return true;
        }

        /// <summary>
        /// With several sources, each scenario keeps one source and lists every other source with
        /// its pipes in this net. A single-source net with as many pipes as nodes gets two
        /// single-pipe scenarios instead: the pipes at the first position where the first two
        /// chains into the first fusion node differ. When neither case applies, one empty scenario
        /// is added so each diameter still yields a work item.
        /// </summary>
        public void FillPossibleFailures()
        {
            possibleFailures.Clear();
            if (Net.Sources.Count > 1)
                foreach (var source in Net.Sources)
                {
                    List<CalcObj> subResult = new List<CalcObj>();
                    foreach (var other in Net.Sources)
                        if (other != source)
                        {
                            subResult.Add(other);
                            foreach (var pipe in other.Pipes)
                                if (Net.Pipes.Contains(pipe))
                                    subResult.Add(pipe);
                        }
                    possibleFailures.Add(subResult);
                }

            if (Net.Pipes.Count == Net.Nodes.Count && Net.Sources.Count == 1)
            {
                CalcPipe pipe1 = null;
                CalcPipe pipe2 = null;
                CalcNode fusionNode = null;
                foreach (var node in Net.Nodes)
                    if (Net.IsFusion(node))
                    {
                        fusionNode = node;
                        break;
                    }
                if (fusionNode != null)
                {
                    Dictionary<int, List<CalcPipe>> result = Chains2Node(fusionNode);
                    for (int i = 0; i < result[0].Count; i++)
                        if (result[0][i] != result[1][i])
                        {
                            pipe1 = result[0][i];
                            pipe2 = result[1][i];
                            break;
                        }
                }
                if (pipe1 != null && pipe2 != null)
                {
                    possibleFailures.Add(new List<CalcObj> { pipe1 });
                    possibleFailures.Add(new List<CalcObj> { pipe2 });
                }
            }
            if (possibleFailures.Count == 0)
                possibleFailures.Add(new List<CalcObj>());
        }

        /// <summary>
        /// Starts one chain per net pipe ending at node and walks upstream, each step taking the
        /// first net pipe that ends at the current tip, until a source or a node in starts is
        /// reached. The outer loop makes at most Net.Pipes.Count passes, each adding at most one
        /// pipe per chain. Lists are reversed at the end, so each chain runs from its upstream
        /// start down to node; keys are 0, 1, ... in node.Pipes order.
        /// </summary>
        public Dictionary<int, List<CalcPipe>> Chains2Node(CalcNode node, List<CalcNode> starts = null)
        {
            if (starts == null)
                starts = new List<CalcNode>();

            Dictionary<int, List<CalcNode>> resultNodes = new Dictionary<int, List<CalcNode>>();
            Dictionary<int, List<CalcPipe>> resultPipes = new Dictionary<int, List<CalcPipe>>();

            int i = 0;
            foreach (var pipe in node.Pipes)
            {
                if (Net.Pipes.Contains(pipe) && pipe.End == node)
                {
                    resultPipes.Add(i, new List<CalcPipe> { pipe });
                    resultNodes.Add(i, new List<CalcNode> { node, pipe.Start });
                    i++;
                }
            }

            for (int m = 0; m < Net.Pipes.Count; m++)
            {
                bool found = false;
                foreach (var nodeEnd in resultNodes)
                {
                    CalcNode node_ = nodeEnd.Value.Last();
                    if (!Net.Sources.Contains(node_) && !starts.Contains(node_))
                    {
                        foreach (CalcPipe pipe in node_.Pipes)
                        {
                            if (Net.Pipes.Contains(pipe) && pipe.End == node_)
                            {
                                resultPipes[nodeEnd.Key].Add(pipe);
                                resultNodes[nodeEnd.Key].Add(pipe.Start);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            break;
                    }
                }
            }

            foreach (var item in resultNodes)
            {
                resultNodes[item.Key].Reverse();
                resultPipes[item.Key].Reverse();
            }

            return resultPipes;
        }

        /// <summary>
        /// Evaluates one queue item: recalculates its clone and marks it failed at the first
        /// non-source node with Pin below Min_Pin or the first pipe whose speed exceeds Max_V.
        /// Speed comes from flow, diameter and the start node's Pout.
        /// </summary>
        protected void CheckD4All(int i)
        {
            var eTuple = queue[i];
            var d = eTuple.Item1;
            // The code treats results as monotone in d: a diameter above minGood cannot lower it,
            // and one at or below maxBad counts as failing without a check.
            if (d > minGood)
            {
                return;
            }
            if (d <= maxBad)
            {
                return;
            }
            var eNet = eTuple.Item3;
            eNet.Recalc(null);
            bool isOK = true;
            foreach (var node in eNet.Nodes)
                if (!eNet.Sources.Contains(node) && node.Pin < node.Min_Pin)
                {
                    isOK = false;
                    App.Log.AddLn(String.Format("n#{0}.P={1}<{2}", node.Orig, node.Pin, node.Min_Pin));
                    break;
                }
            foreach (var pipe in eNet.Pipes)
            {
                pipe.V = Calc.Speed(pipe.Q, pipe.D, pipe.Start.Pout, eNet.Density);
                if (pipe.V > pipe.Max_V)
                {
                    isOK = false;
                    App.Log.AddLn(String.Format("p#{0}.V={1}<{2}", pipe.Orig, pipe.V, pipe.Max_V));
                    break;
                }
            }
            // Bounds and counters are updated under locker because items finish concurrently.
            lock (locker)
            {
                if (!checkedD.ContainsKey(d))
                {
                    checkedD.Add(d, 0);
                }
                // A diameter becomes minGood only once its pass count reaches the number of
                // scenarios; the d <= minGood test keeps a larger diameter from replacing a
                // smaller one already found.
                if (isOK && d <= minGood)
                {
                    checkedD[d]++;
                    if (checkedD[d] >= possibleFailures.Count)
                    {
                        minGood = d;
                        App.Log.AddLn(String.Format("minGood = {0} (fail {1})", minGood * 1000, eTuple.Item2));
                    }
                }
                if (!isOK && d > maxBad)
                {
                    maxBad = d;
                    App.Log.AddLn(String.Format("maxBad = {0} (fail {1})", maxBad * 1000, eTuple.Item2));
                }
                App.Log.AddLn(String.Format("d{0} | {1}: {2}\n-------", d * 1000, eTuple.Item2, isOK));
            }
        }

        /// <summary>
        /// Sizes the non-core pipes along the first chain into each end node in three passes.
        /// First, each pipe gets a minimum outlet pressure by sharing the available drop by length.
        /// Next, each pipe takes the smallest standard diameter that keeps its outlet above that
        /// minimum and its speed within Max_V. Last, the final pipe of each chain shrinks while the
        /// end node still gets Min_Pin.
        /// </summary>
        protected void MinimizeDiams4Chains()
        {
            Dictionary<CalcNode, List<CalcPipe>> chainInputs = new Dictionary<CalcNode, List<CalcPipe>>();
            // Lowest allowed pressure at each non-core pipe's outlet, shared by all chains.
            Dictionary<CalcPipe, double> minPressures = new Dictionary<CalcPipe, double>();
            Dictionary<int, double> CalcDs = new Dictionary<int, double>();
            // Cap for the speed-driven growth below: the first pipe's diameter on entry.
            double maxD = Net.Pipes[0].D;

            foreach (var node in Net.Ends)
            {
                // Chains stop at core nodes, so each runs from a core node or source through
                // non-core pipes to the end; only chain 0 is used.
                Dictionary<int, List<CalcPipe>> chains = Chains2Node(node, Net.CoreNodes);
                if (chains.Count <= 0)
                    throw new Exception("No_chains_to_end");
                chainInputs.Add(node, chains[0]);
            }

            // Non-core pipes restart at the smallest standard size and at vacuum pressure, so the
            // max steps below only raise them, and a pipe on several chains keeps the strictest
            // value.
            foreach (var pipe in Net.Pipes)
                if (!Net.CorePipes.Contains(pipe))
                {
                    pipe.D = Calc.DnormList[0];
                    minPressures.Add(pipe, Calc.Pvacuum);
                }

            foreach (var chainInput in chainInputs)
            {
                var node = chainInput.Key;
                var Start = chainInput.Value.First().Start;

                // A chain starts at the lowest pressure its start node had in the failure checks
                // when known, otherwise at its Pout.
                var first = minPs.ContainsKey(Start) ? minPs[Start] : Start.Pout;
                for (int i = 0; i < chainInput.Value.Count; i++)
                {
                    var pipe1 = chainInput.Value[i];

                    double sumL = 0;
                    double share;
                    double minPressure = minPressures[pipe1];
                    for (int j = i; j < chainInput.Value.Count; j++)
                    {
                        var pipe2 = chainInput.Value[j];
                        double Pav = Calc.AvgPressure(Start.Pout, pipe2.End.Min_Pin,Net.Density);
                        double deltaZ4Ln = Calc.PressureLossH(pipe1.Start.Z, pipe2.End.Z, Net.Density, Pav);
                        sumL += pipe2.L;

                        // The drop from first down to end j, minus elevation, is shared by length,
                        // and the largest outlet minimum over all downstream j is kept. Example,
                        // with no elevation: first is 300, and pipe i is 100 long with 250 needed
                        // at its end. The next pipe is 300 long with 200 needed at its end. j = i
                        // gives 250; j = i+1 gives share 100 * 100 / 400 = 25 and so 275, which is
                        // kept.
                        share = first - pipe2.End.Min_Pin - deltaZ4Ln;
                        share = share * pipe1.L / sumL;
                        minPressure = first - share;

                        if (minPressures[pipe1] < minPressure)
                            minPressures[pipe1] = minPressure;
                    }
                    // The next pipe's inlet is taken at this outlet minimum.
                    first = minPressures[pipe1];
                }

                //в результате полчаем словарь с минимальными минимально допустимыми давлениями в начале труб.
                //по ним вычислим оптимальные диаметры и округим до ближайших больших стандартных значений

            }

            foreach (var chainInput in chainInputs)
            {
                var node = chainInput.Key;
                var Start = chainInput.Value.First().Start;

                var first = minPs.ContainsKey(Start) ? minPs[Start] : Start.Pout;
                foreach (var pipe in chainInput.Value)
                {
                    // MinDiameterP estimates a diameter from inlet and required outlet pressure,
                    // and DnormCeil rounds it up to a standard size. Max keeps any larger size an
                    // earlier chain gave this pipe.
                    double d = Calc.MinDiameterP(pipe.Q, pipe.L, first, minPressures[pipe], Net.Density, Net.Viscosity, pipe.n);
                    d = Calc.DnormCeil(d);
                    pipe.D = Math.Max(pipe.D, d);
                    double loss = Calc.PressureLossL(first, pipe.L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n);
                    // Up to five one-step increases, stopping at the largest standard size, when
                    // the estimate leaves the outlet at or below its minimum.
                    for (int i = 0; i < 5; i++)
                    {
                        if (first - loss > minPressures[pipe])
                            break;
                        pipe.D = Calc.DnormUp(pipe.D);
                        if (pipe.D >= Calc.DnormList[Calc.DnormList.Length - 1])
                            break;
                        loss = Calc.PressureLossL(first, pipe.L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n);
                    }
                    {
                        // Then grows the pipe while the speed at outlet pressure exceeds Max_V,
                        // stopping at maxD or the largest size; loss is refreshed after each step.
                        double V = Calc.Speed(pipe.Q, pipe.D, first - loss, Net.Density);
                        while (V > pipe.Max_V)
                        {
                            pipe.D = Calc.DnormUp(pipe.D);
                            if (pipe.D >= maxD || pipe.D >= Calc.DnormList[Calc.DnormList.Length - 1])
                                break;
                            loss = Calc.PressureLossL(first, pipe.L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n);
                            V = Calc.Speed(pipe.Q, pipe.D, first - loss, Net.Density);
                        }
                    }
                    // The next inlet is this outlet pressure, lowered by Ploss at a type 3 node;
                    // this pass leaves out elevation.
                    first = first - loss;
                    if (pipe.End.Type == 3) //редуктор
                        first -= pipe.End.Ploss;
                }
            }

            foreach (var chainInput in chainInputs)
            {
                var node = chainInput.Key;
                var Start = chainInput.Value.First().Start;

                var first = minPs.ContainsKey(Start) ? minPs[Start] : Start.Pout;
                var lastPipe = chainInput.Value.Last();
                foreach (var pipe in chainInput.Value)
                {
                    // Only pressures upstream of the final pipe are recomputed here, each pipe with
                    // its own elevation loss and the loss of a reducer at its end.
                    if (pipe.End == node)
                        break;
                    var loss = Calc.PressureLossL(first, pipe.L, pipe.D, pipe.Q, Net.Density, Net.Viscosity, pipe.n);
                    var deltaHeightPipe = Calc.PressureLossH(pipe.Start.Z, pipe.End.Z, Net.Density, Calc.AvgPressure(first, first - loss, Net.Density));
                    first = first - loss;
                    first = first - deltaHeightPipe;
                    if (pipe.End.Type == 3)
                        first -= pipe.End.Ploss;
                }

                //далее рассчитываем последний участок с фиксированным конечным давлением, но разными исходными диаметрами и потерями
                double d = lastPipe.D;
                // Steps the last pipe down one standard size at a time, at most five times. Each
                // size is kept if its outlet pressure, after friction and elevation loss, still
                // reaches node.Min_Pin with speed below Max_V. The first failing size ends the
                // search, and the last passing size stays.
                for (int j = 0; j < 5; j++)
                {
                    if (Calc.DnormList[0] >= d)
                        break;
                    d = Calc.DnormDown(d);
                    double lossNew = Calc.PressureLossL(first, lastPipe.L, d, lastPipe.Q, Net.Density, Net.Viscosity, lastPipe.n);
                    double deltaHeight = Calc.PressureLossH(lastPipe.Start.Z, lastPipe.End.Z, Net.Density, Calc.AvgPressure(first, first - lossNew, Net.Density));
                    double V = Calc.Speed(lastPipe.Q, d, first - lossNew - deltaHeight, Net.Density);
                    if ((first - lossNew - deltaHeight >= node.Min_Pin) && (V < lastPipe.Max_V))
                    {
                        lastPipe.D = d;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }
}
