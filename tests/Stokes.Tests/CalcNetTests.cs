using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
namespace Stokes.Tests
{
    public class CalcNetTests
    {
        // Source -> splitter -> two consumers, wired as UndoScheme.FromScheme and SetNets wire them.
        [Fact]
        public void TreeNetFlowsAndPressures()
        {
            var s = new CalcNode { Type = 0, Pout = 300000, NetIn = -1 };
            var sp = new CalcNode { Type = 3 };
            var c1 = new CalcNode { Type = 1, Qself = 0.002 };
            var c2 = new CalcNode { Type = 1, Qself = 0.001, Z = 5 };
            var net = new CalcNet(0, 0, 1000, 1e-6, 0, 1);
            foreach (var n in new[] { s, sp, c1, c2 }) { n.NetLevel = 0; n.NetOut = 0; if (n != s) n.NetIn = 0; net.Nodes.Add(n); }
            net.Sources.Add(s);
            var pipes = new List<CalcPipe>();
            foreach (var ends in new[] { new[] { s, sp }, new[] { sp, c1 }, new[] { sp, c2 } })
            {
                var p = new CalcPipe { Start = ends[0], End = ends[1], L = 200, D = 0.05, n = 0.0001, NetLevel = 0, NetIn = 0, NetOut = 0 };
                ends[0].Pipes.Add(p); ends[1].Pipes.Add(p); net.Pipes.Add(p); pipes.Add(p);
            }
            net.Topology();
            net.CalcPressures();
            Assert.Equal(0.003, pipes[0].Q, 12);
            Assert.Equal(0.002, pipes[1].Q, 12);
            Assert.Equal(0.001, pipes[2].Q, 12);
            foreach (var p in pipes)
            {
                Assert.True(p.PlossL > 0);
                Assert.Equal(p.Start.Pout - p.PlossL - p.PlossH, p.End.Pin, 6);
            }
            Assert.Equal(1000 * 9.81 * 5, pipes[2].PlossH, 6);
            Assert.True(pipes[1].PlossL > pipes[2].PlossL);
        }

        // A ring S -> A -> B -> D, A -> C -> D with a branch B -> E that draws on its own length:
        // one balancing step as BalanceDebits runs it keeps every node's flow equal to its inflow.
        [Fact]
        public void RingBalanceStepKeepsEachNodesFlowEqualToItsInflow()
        {
            var net = new CalcNet(0, 0, 1000, 1e-6, 0, 1);
            var nodes = new[] { 0, 3, 3, 3, 1, 1 }.Select(type => MinDiamsNetTests.Node(net, (byte)type)).ToList();
            nodes[0].Pout = 300000;
            nodes[4].Qself = 0.002; nodes[5].Qself = 0.001;
            foreach (var ends in new[] { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 1, 3 }, new[] { 2, 4 }, new[] { 3, 4 }, new[] { 2, 5 } })
                MinDiamsNetTests.Pipe(net, nodes[ends[0]], nodes[ends[1]]);
            net.Pipes.Last().Qself = 0.0004;
            net.Topology();
            // BalanceDebits (which names App, so cannot run here) first sums the net's full debit.
            typeof(CalcNet).GetField("fullDebit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(net, 0.0034);
            net.CalcPressures(true);
            net.CalcRs();
            net.CalcErrs();
            net.MakeMatrix();
            net.SolveMatrix();
            net.ApplySolve();
            foreach (var n in nodes.Skip(1))
            {
                double inflow = n.Pipes.Where(p => p.End == n).Sum(p => p.Q - p.Qself / 2);
                Assert.Equal(inflow, n.Q, 9);
            }
        }
    }
}
