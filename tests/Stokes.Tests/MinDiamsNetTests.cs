using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Stokes.Tests
{
    /// <summary>
    /// MinDiamsNet on nets built by hand as UndoScheme.SetNets builds them (net 0, level 0).
    /// </summary>
    public class MinDiamsNetTests
    {
        class Probe : MinDiamsNet
        {
            public Probe(CalcNet net) : base(net) { }
            public List<List<CalcObj>> Cases => possibleFailures;
        }

        internal static CalcNode Node(CalcNet net, byte type, double z = 0)
        {
            var n = new CalcNode { Type = type, Id = net.Nodes.Count + 1, Z = z, NetLevel = 0, NetOut = 0, NetIn = type == 0 ? -1 : 0 };
            net.Nodes.Add(n);
            if (type == 0) net.Sources.Add(n);
            return n;
        }

        internal static CalcPipe Pipe(CalcNet net, CalcNode a, CalcNode b)
        {
            var p = new CalcPipe { Start = a, End = b, NetLevel = 0, NetIn = 0, NetOut = 0, L = 100, D = 0.05 };
            a.Pipes.Add(p);
            b.Pipes.Add(p);
            net.Pipes.Add(p);
            return p;
        }

        // Two sources feeding one consumer: S1 -> K <- S2.
        static CalcNet TwoSources(out CalcPipe p1, out CalcPipe p2)
        {
            var net = new CalcNet(0, 0, 1000, 1e-6, 0, 1);
            CalcNode s1 = Node(net, 0), s2 = Node(net, 0), k = Node(net, 1);
            k.Qself = 0.001;
            p1 = Pipe(net, s1, k);
            p2 = Pipe(net, s2, k);
            return net;
        }

        [Fact]
        public void TwoSources_EachCaseDropsOneSourceWithItsPipe()
        {
            CalcNet net = TwoSources(out CalcPipe p1, out CalcPipe p2);
            var m = new Probe(net);
            m.Init();
            Assert.Equal(2, m.Cases.Count);
            Assert.Equal(new CalcObj[] { net.Sources[0], p1 }, m.Cases[0]);
            Assert.Equal(new CalcObj[] { net.Sources[1], p2 }, m.Cases[1]);
            // With Source_fails 2 each case keeps one source and drops the others.
            m.Source_fails = 2;
            m.Init();
            Assert.Equal(new CalcObj[] { net.Sources[1], p2 }, m.Cases[0]);
            Assert.Equal(new CalcObj[] { net.Sources[0], p1 }, m.Cases[1]);
        }

        [Fact]
        public void OneRing_CasesAreThePipesWhereTheChainsDiverge()
        {
            // S -> X, then X -> A -> C and X -> B -> C: the chains into C part after S -> X.
            var net = new CalcNet(0, 0, 1000, 1e-6, 0, 1);
            CalcNode s = Node(net, 0), x = Node(net, 3), a = Node(net, 3), b = Node(net, 3), c = Node(net, 1);
            Pipe(net, s, x);
            CalcPipe xa = Pipe(net, x, a), xb = Pipe(net, x, b);
            Pipe(net, a, c);
            Pipe(net, b, c);
            var m = new Probe(net);
            m.Init();
            Assert.Equal(2, m.Cases.Count);
            Assert.Equal(new CalcObj[] { xa }, m.Cases[0]);
            Assert.Equal(new CalcObj[] { xb }, m.Cases[1]);
        }

        [Fact]
        public void Init_LoopedNetWithoutEndNode_QueuesItsEntries()
        {
            // S feeds A, B and C, with pipes A-B and B-C: every node has a second pipe on its level.
            var net = new CalcNet(0, 0, 1000, 1e-6, 0, 1);
            CalcNode s = Node(net, 0), a = Node(net, 1), b = Node(net, 1), c = Node(net, 1);
            Pipe(net, s, a);
            Pipe(net, s, b);
            Pipe(net, s, c);
            Pipe(net, a, b);
            Pipe(net, b, c);
            var m = new MinDiamsNet(net) { Diams = new List<double> { 0.025, 0.05 } };
            m.Init();
            Assert.Empty(net.Ends);
            Assert.Equal(2, m.Queue.Count);
        }

        [Fact]
        public void CheckAltitudes_FlagsTheConsumerSetTooHigh()
        {
            // Water: a 100 kPa source at 0 m reaches 5 m (49 kPa) but not 20 m (196 kPa).
            var net = new CalcNet(0, 0, 1000, 1e-6, 0, 1);
            CalcNode s = Node(net, 0), low = Node(net, 1, 5), high = Node(net, 1, 20);
            s.Pout = 100000;
            Pipe(net, s, low);
            Pipe(net, low, high);
            Assert.Equal(new[] { high }, new MinDiamsNet(net).CheckAltitudes());
            // With one source allowed to fail, each of two sources must reach the consumer alone.
            net = new CalcNet(0, 0, 1000, 1e-6, 0, 1);
            CalcNode weak = Node(net, 0), strong = Node(net, 0), k = Node(net, 1, 15);
            weak.Pout = 100000;
            strong.Pout = 300000;
            Pipe(net, weak, k);
            Pipe(net, strong, k);
            Assert.Equal(new[] { k }, new MinDiamsNet(net).CheckAltitudes());
        }

        [Fact]
        public void Init_QueuesOneCloneAtEachDiameterPerCase()
        {
            CalcNet net = TwoSources(out CalcPipe p1, out _);
            var m = new MinDiamsNet(net) { Diams = new List<double> { 0.1, 0.025, 0.05 } };
            m.Init();
            Assert.Equal(6, m.Queue.Count);
            foreach (double d in m.Diams)
            {
                var entries = m.Queue.Where(q => q.Item1 == d).ToList();
                Assert.Equal(new[] { 0, 1 }, entries.Select(q => q.Item2).OrderBy(i => i));
                foreach (var q in entries)
                {
                    Assert.Equal(2, q.Item3.Nodes.Count);
                    Assert.Equal(d, Assert.Single(q.Item3.Pipes).D);
                }
            }
            Assert.Equal(0.05, p1.D);
            // An unchecked net queues nothing, even after an earlier run.
            m.IsChecked = false;
            m.Init();
            Assert.Empty(m.Queue);
        }
    }
}
