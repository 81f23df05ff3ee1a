using System.Collections.Generic;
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
    }
}
