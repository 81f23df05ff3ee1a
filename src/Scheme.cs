/*
 * Keeps the editable pipe-network model: its nodes and pipes, the scheme size, the drawing scale,
 * an optional background image and the fluid parameters, all exposed as properties that raise
 * PropertyChanged for binding. Removed nodes and pipes are kept in pools in _hiddenObjs, keyed by
 * type, and _addNode and _addPipe reuse them before creating new ones, taking ids from the running
 * counter _lastId. New, LoadFromSave and AddFromCopy build or extend the model only through those
 * two helpers and then call Precalc. Precalc runs SetNetLevels and then SetNets to label the
 * topology, and refreshes every node and pipe. The selection methods set flags on objects and
 * raise change on the selection properties, which SelectedParams turns into a label-to-text
 * summary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Stokes.Properties;

namespace Stokes
{
    /// <summary>
    /// Raises PropertyChanged through RaisePropertyChanged. Many setters raise both the SI-valued
    /// property and its display-unit "_val" twin, so a binding to either one refreshes.
    /// </summary>
    public class Scheme : INotifyPropertyChanged
    {
        /// <summary>
        /// Counts objects taken back out of the pools by _addNode or _addPipe. LoadFromSave sets it
        /// to zero and logs it when it finishes.
        /// </summary>
        public int reanimatedObjs = 0;
        /// <summary>
        /// Counts objects moved into the pools during the current LoadFromSave or DelObjs call.
        /// Both reset it to zero at their start.
        /// </summary>
        public int hiddenObjs = 0;
        /// <summary>
        /// Cached count of nodes plus pipes. New, LoadFromSave and the Objs getter update it.
        /// ObjsCount returns this stored value without recounting.
        /// </summary>
        protected int _objsCount = 0;

        protected ObservableCollection<Node> _nodes = new ObservableCollection<Node>();
        protected ObservableCollection<Pipe> _pipes = new ObservableCollection<Pipe>();
        /// <summary>
        /// Pools of removed objects, keyed by the node type value, with key 100 holding pipes
        /// (SelectedParams also treats Type 100 as a pipe). Objects here have already been Reset
        /// and taken out of _nodes or _pipes. The add helpers take the first entry of a list before
        /// they construct anything new.
        /// </summary>
        protected Dictionary<byte, List<Obj>> _hiddenObjs = new Dictionary<byte, List<Obj>>()
        {
            { (int)Node.NodeType.source, new List<Obj>() },
            { (int)Node.NodeType.consumer, new List<Obj>() },
            { (int)Node.NodeType.splitter, new List<Obj>() },
            { (int)Node.NodeType.reductor, new List<Obj>() },
            { (int)Node.NodeType.pump, new List<Obj>() },
            { 100, new List<Obj>() }
        };
        /// <summary>
        /// Combined list of pipes and nodes, filled only by the Objs getter. Entries are added
        /// there but never removed, so pooled objects stay in it.
        /// </summary>
        protected ObservableCollection<Obj> _objs = new ObservableCollection<Obj>();

        protected int _width = Convert.ToInt32(Settings.Default.SchemeWidth);
        protected int _height = Convert.ToInt32(Settings.Default.SchemeHeight);
        /// <summary>
        /// Scale factors per axis, kept in SI length units. ScaleX_val and ScaleY_val convert them
        /// to the display unit, and CalcAutoLength receives them to turn geometry into pipe length.
        /// </summary>
        protected double _scaleX = Convert.ToInt32(Settings.Default.SchemeScaleX);
        protected double _scaleY = Convert.ToInt32(Settings.Default.SchemeScaleY);
        protected BitmapSource _bgImage = null;
        /// <summary>
        /// Stored apart from the image. The BgVisible getter still reports false whenever _bgImage
        /// is null.
        /// </summary>
        protected bool _bgVisible = false;

        /// <summary>
        /// Autolength mode given to pipes created by _addPipe. Any value above zero makes the
        /// length come from CalcAutoLength; zero uses _newPipes_Length, which is in SI units.
        /// </summary>
        protected int _newPipes_Autolength = 2;
        protected double _newPipes_Length = 100.0;

        protected double _density = 0.73;
        protected double _viscosity = 0.0000143;
        /// <summary>
        /// Selected index of the friction-factor equation and of the air-pressure option.
        /// Eq_Lambda_dic and Eq_Air_dic label only the indexes listed in eq_Lambda_keys and
        /// eq_Air_keys.
        /// </summary>
        protected int _eq_Lambda = 0;
        protected int _eq_Air = 1;
        protected static List<int> eq_Lambda_keys = new List<int>() { 0, 1, 2 };
        protected static List<int> eq_Air_keys = new List<int>() { 0, 1 };

        /// <summary>
        /// Last id handed out. The add helpers increment it first, so after a reset to 0 the next
        /// object gets id 1.
        /// </summary>
        protected int _lastId = 0;
        /// <summary>
        /// Together with CopyCnt, detects repeated pastes of the same CopyObjs, so that each paste
        /// can be shifted further than the one before.
        /// </summary>
        public Guid CopiedGuid = Guid.Empty;
        public int CopyCnt = 0;

        public Scheme()
        {
        }

        /// <summary>
        /// Clears the scheme back to defaults with a single source. Every existing object is Reset
        /// and pooled, not discarded, so the new source at (50,200) is itself a pooled source
        /// whenever one existed.
        /// </summary>
        public void New()
        {
            // Walks backwards without removing anything; the collections are cleared only after
            // both loops. Pipes are pooled before nodes.
            for (int i = _pipes.Count - 1; i >= 0; i--)
            {
                Pipe p = _pipes[i];
                // Resetting before pooling gives a later reuse default values. The change
                // notification lets views bound to the object show its reset state.
                p.Reset();
                _hiddenObjs[100].Add(p);
                p.RaiseAllPropertiesChanged();
            }
            for (int i = _nodes.Count - 1; i >= 0; i--)
            {
                Node n = _nodes[i];
                n.Reset();
                _hiddenObjs[n.Type].Add(n);
                n.RaiseAllPropertiesChanged();
            }
            _nodes.Clear();
            _pipes.Clear();
            _lastId = 0;
            _width = Convert.ToInt32(Settings.Default.SchemeWidth);
            _height = Convert.ToInt32(Settings.Default.SchemeHeight);
            _scaleX = Convert.ToDouble(Settings.Default.SchemeScaleX);
            _scaleY = Convert.ToDouble(Settings.Default.SchemeScaleY);
            _bgImage = null;
            _bgVisible = false;
            _density = 0.73;
            _viscosity = 0.0000143;
            _eq_Lambda = 0;
            _eq_Air = 1;
            // _lastId was just set to 0, so this source gets id 1.
            _addNode(new Point(50, 200), (int)Node.NodeType.source);
            // Recounted after the source is added, so a fresh scheme reports 1.
            _objsCount = _nodes.Count + _pipes.Count;
            RaiseAllPropertiesChanged();
            Precalc();
        }

        /// <summary>
        /// Rebuilds the whole model from an UndoScheme snapshot. All current objects are pooled,
        /// the settings are copied, and nodes and pipes are recreated in snapshot order through the
        /// add helpers. Each saved node Type must be one the _addNode switch handles: for any other
        /// type it returns null and the next line that uses the node throws.
        /// </summary>
        public void LoadFromSave (UndoScheme ss)
        {
            reanimatedObjs = 0;
            hiddenObjs = 0;
            // Keeps the objects that were pooled here, so the objects not reused by the rebuild
            // can be notified at the end.
            List<Obj> pipes0 = new List<Obj>();
            List<Obj> nodes0 = new List<Obj>();
            // Removes from _pipes while stepping down by index, so the indexes still to visit stay
            // valid.
            for (int i = _pipes.Count - 1; i >= 0; i--)
            {
                Pipe p = _pipes[i];
                _pipes.Remove(p);
                p.Reset();
                _hiddenObjs[100].Add(p);
                pipes0.Add(p);
                hiddenObjs++;
            }
            for (int i = _nodes.Count - 1; i >= 0; i--)
            {
                Node n = _nodes[i];
                _nodes.Remove(n);
                n.Reset();
                _hiddenObjs[n.Type].Add(n);
                nodes0.Add(n);
                hiddenObjs++;
            }
            App.Log.AddLn($"hiddenObjs: {hiddenObjs}; _hiddenObjs.Count: {_hiddenObjs[0].Count}, {_hiddenObjs[1].Count}, {_hiddenObjs[3].Count}, {_hiddenObjs[4].Count}, {_hiddenObjs[5].Count}, {_hiddenObjs[100].Count}");
            _nodes.Clear();
            _pipes.Clear();
            _lastId = 0;
            // Tracks the highest id met during the load. _lastId stays 0 while loading, so the
            // helpers hand out 1, 2, 3 and so on, and those are replaced by the saved "Id" when
            // one is present. The maximum of the ids that remain becomes _lastId at the end.
            int lastId = 0;
            _viscosity = ss.Viscosity;
            _density = ss.Density;
            _eq_Lambda = ss.Eq_Lambda;
            _eq_Air = ss.Eq_Air;
            _width = ss.Width;
            _height = ss.Height;
            _scaleX = ss.ScaleX;
            _scaleY = ss.ScaleY;
            _bgImage = ss.BgImage;
            _bgVisible = ss.BgVisible;

            for (int i = 0; i < ss.Nodes.Count; i++)
            {
                // int.Parse and byte.Parse use the current culture and throw when the key is
                // missing or the text is not a number.
                int x = int.Parse(ss.Nodes[i]["X"]);
                int y = int.Parse(ss.Nodes[i]["Y"]);
                Node n = _addNode(new Point(x, y), byte.Parse(ss.Nodes[i]["Type"]));
                if (ss.Nodes[i].ContainsKey("Id")) { n.Id = int.Parse(ss.Nodes[i]["Id"]); }
                if (n.Id > lastId) { lastId = n.Id; }
                if (ss.Nodes[i].ContainsKey("Name"))
                {
                    n.Name = ss.Nodes[i]["Name"];
                }
                if (ss.Nodes[i].ContainsKey("Color"))
                {
                    n.Color = int.Parse(ss.Nodes[i]["Color"]);
                }
                if (ss.Nodes[i].ContainsKey("NetLevel"))
                {
                    n.NetLevel = int.Parse(ss.Nodes[i]["NetLevel"]);
                }
                if (ss.Nodes[i].ContainsKey("InputNet"))
                {
                    n.InputNet = int.Parse(ss.Nodes[i]["InputNet"]);
                }
                if (ss.Nodes[i].ContainsKey("OutputNet"))
                {
                    n.OutputNet = int.Parse(ss.Nodes[i]["OutputNet"]);
                }
                if (ss.Nodes[i].ContainsKey("Level"))
                {
                    n.Level = int.Parse(ss.Nodes[i]["Level"]);
                }
                // Copies every writable property that has a companion "<name>_un" property, which
                // marks it as a unit-bearing quantity. The property must accept a double, since
                // SetValue receives one.
                foreach (var v in n.GetType().GetProperties())
                {
                    if (n.GetType().GetProperty(v.Name + "_un") == null) continue;
                    if (!ss.Nodes[i].ContainsKey(v.Name)) continue;
                    if (v.SetMethod == null) continue;
                    double vv = 0.0;
                    // A comma is turned into a dot and the text is read with the invariant
                    // culture, so "0,05" becomes 0.05. When TryParse fails, vv is set to 0.0 and
                    // that zero is written.
                    double.TryParse(ss.Nodes[i][v.Name].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out vv);
                    n.GetType().GetProperty(v.Name).SetValue(n, vv);
                }
                n.RaiseAllPropertiesChanged();
            }
            for (int i = 0; i < ss.Pipes.Count; i++)
            {
                // Node1 and Node2 are indexes into ss.Nodes. They index _nodes correctly because
                // _nodes was emptied and the nodes were appended in the same order.
                Node n1 = _nodes[int.Parse(ss.Pipes[i]["Node1"])];
                Node n2 = _nodes[int.Parse(ss.Pipes[i]["Node2"])];
                // The CanConnect check is skipped so that saved links are restored as they were.
                // AvailableConnections is still checked, and when it fails p is null and the next
                // line throws.
                Pipe p = _addPipe(n1, n2, false);
                if (ss.Pipes[i].ContainsKey("Id")) { p.Id = int.Parse(ss.Pipes[i]["Id"]); }
                if (p.Id > lastId) { lastId = p.Id; }
                if (ss.Pipes[i].ContainsKey("Name"))
                {
                    p.Name = ss.Pipes[i]["Name"];
                }
                if (ss.Pipes[i].ContainsKey("Color"))
                {
                    p.Color = int.Parse(ss.Pipes[i]["Color"]);
                }
                if (ss.Pipes[i].ContainsKey("NetLevel"))
                {
                    p.NetLevel = int.Parse(ss.Pipes[i]["NetLevel"]);
                }
                if (ss.Pipes[i].ContainsKey("InputNet"))
                {
                    p.InputNet = int.Parse(ss.Pipes[i]["InputNet"]);
                }
                if (ss.Pipes[i].ContainsKey("OutputNet"))
                {
                    p.OutputNet = int.Parse(ss.Pipes[i]["OutputNet"]);
                }
                if (ss.Pipes[i].ContainsKey("Level"))
                {
                    p.Level = int.Parse(ss.Pipes[i]["Level"]);
                }
                if (ss.Pipes[i].ContainsKey("Autolength"))
                {
                    p.Autolength = int.Parse(ss.Pipes[i]["Autolength"]);
                }
                foreach (var v in p.GetType().GetProperties())
                {
                    if (p.GetType().GetProperty(v.Name + "_un") == null) continue;
                    if (!ss.Pipes[i].ContainsKey(v.Name)) continue;
                    if (v.SetMethod == null) continue;
                    double vv = 0.0;
                    double.TryParse(ss.Pipes[i][v.Name].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out vv);
                    p.GetType().GetProperty(v.Name).SetValue(p, vv);
                }
                // Autolength pipes get their length recomputed from the current scale and node
                // positions, which replaces any saved Length.
                if (p.Autolength > 0)
                {
                    p.Length = p.CalcAutoLength(ScaleX, ScaleY, p.Autolength);
                }
                // Runs only after the nodes, length and saved quantities are set, so it works on
                // final values.
                p.RecalcArrs();
                p.RaiseAllPropertiesChanged();
            }
            // Notifies old objects that this load did not reuse: _visible is still false and the
            // rebuilt collection does not hold them. Reused objects were notified when they were
            // rebuilt.
            foreach (Obj o in pipes0)
            {
                if (!o._visible && !_pipes.Contains<Obj>(o))
                {
                    o.RaiseAllPropertiesChanged();
                }
            }
            foreach (Obj o in nodes0)
            {
                if (!o._visible && !_nodes.Contains<Obj>(o))
                {
                    o.RaiseAllPropertiesChanged();
                }
            }
            // Restores the counter from the highest loaded id, so objects added later never repeat
            // a saved id.
            _lastId = lastId;
            _objsCount = _nodes.Count + _pipes.Count;
            RaiseAllPropertiesChanged();
            App.Log.AddLn("Time from start: " + ((DateTime.Now.Ticks - App.TStart) / TimeSpan.TicksPerMillisecond) + " мс.");
            App.Log.AddLn($"reanimatedObjs: {reanimatedObjs}");
            Precalc();
        }

        public ObservableCollection<Node> Nodes { get { return _nodes; } }
        public ObservableCollection<Pipe> Pipes { get { return _pipes; } }
        /// <summary>
        /// Brings _objs up to date with the current pipes and nodes, and recounts _objsCount, every
        /// time it is read. New pipes are inserted at the front and new nodes appended. Starting
        /// from an empty _objs with pipes p1, p2 and node n1, the result is p2, p1, n1.
        /// </summary>
        public ObservableCollection<Obj> Objs { get {
                _objsCount = 0;
                foreach (Obj o in _pipes)
                {
                    _objsCount++;
                    if (!_objs.Contains(o)) { _objs.Insert(0, o); }
                }
                foreach (Obj o in _nodes)
                {
                    _objsCount++;
                    if (!_objs.Contains(o)) { _objs.Add(o); }
                }
                return _objs;
            }
        }
        public int ObjsCount { get { return _objsCount; } }

        /// <summary>
        /// Builds a new list on each read, pipes first and then nodes, so callers may change the
        /// collections while they iterate over it.
        /// </summary>
        public List<Obj> SelectedObjs { get {
                List<Obj> l = new List<Obj>();
                foreach (Obj o in _pipes)
                {
                    if (!o.Selected) { continue; }
                    l.Add(o);
                }
                foreach (Obj o in _nodes)
                {
                    if (!o.Selected) { continue; }
                    l.Add(o);
                }
                return l;
            }
        }
        public List<Node> SelectedNodes { get {
                List<Node> l = new List<Node>();
                foreach (Node o in _nodes)
                {
                    if (!o.Selected) { continue; }
                    l.Add(o);
                }
                return l;
            }
        }
        public List<Pipe> SelectedPipes { get {
                List<Pipe> l = new List<Pipe>();
                foreach (Pipe o in _pipes)
                {
                    if (!o.Selected) { continue; }
                    l.Add(o);
                }
                return l;
            }
        }
        /// <summary>
        /// Picks one of four summaries. With two or more selected objects it gives counts per type
        /// and totals. With exactly one object that is a pipe it gives the pipe's values, and with
        /// exactly one node it gives that node's values. With nothing selected it gives the fluid
        /// settings. Every selection getter builds a fresh list, so each SelectedPipes[0] or
        /// SelectedNodes[0] rescans the collections.
        /// </summary>
        public Dictionary<string, string> SelectedParams { get {
                Dictionary<string, string> h = new Dictionary<string, string>();
                if (SelectedObjs.Count > 1)
                {
                    // Maps runtime type names to translated labels. Selected objects whose type is
                    // not in this map are not listed in the counts.
                    Dictionary<string, string> hn = new Dictionary<string, string>
                    {
                        { typeof(Pipe).ToString(), App.Trans.Get("pipe") },
                        { typeof(Source).ToString(), App.Trans.Get("source") },
                        { typeof(Consumer).ToString(), App.Trans.Get("consumer") },
                        { typeof(Splitter).ToString(), App.Trans.Get("splitter") },
                        { typeof(Reductor).ToString(), App.Trans.Get("reductor") },
                        { typeof(Pump).ToString(), App.Trans.Get("pump") }
                    };
                    Dictionary<string, int> k = new Dictionary<string, int>();
                    double q = 0.0;
                    double l = 0.0;
                    foreach (Obj o in SelectedObjs)
                    {
                        if (!k.ContainsKey(o.GetType().ToString()))
                        {
                            k.Add(o.GetType().ToString(), 1);
                        } else
                        {
                            k[o.GetType().ToString()]++;
                        }
                        // Sums consumer Qself and pipe Length in SI. Two consumers with Qself 0.5
                        // and 1.0 give q = 1.5, which is then converted to the display unit of the
                        // first node.
                        if (o.Type == (int)Node.NodeType.consumer) q += o.Qself;
                        if (o.Type == 100) l += (o as Pipe).Length;
                    }
                    foreach (KeyValuePair<string, int> kv in k)
                    {
                        if (hn.ContainsKey(kv.Key))
                        {
                            h.Add(hn[kv.Key], kv.Value.ToString() + " " + App.Trans.Get("pcs"));
                        }
                    }
                    // Nodes[0] exists here, because two or more selected objects means at least
                    // one node, since every pipe has two nodes. Pipes[0] is read only when l is
                    // positive, that is, when a pipe was selected.
                    h.Add(App.Trans.Get("sum_q"), Calc.fromSI(q, Nodes[0].Debit_unk) + " " + Nodes[0].Debit_un);
                    if (l > 0.0)
                    {
                        h.Add(App.Trans.Get("sum_l"), Calc.fromSI(l, Pipes[0].Length_unk) + " " + Pipes[0].Length_un);
                    }
                }
                else if (SelectedPipes.Count == 1)
                {
                    h.Add("Q, " + SelectedPipes[0].Debit_un, SelectedPipes[0].Debit_val.ToString());
                    // Shows the label for the pipe's Autolength mode, taken from
                    // Pipe.Autolength_dic.
                    h.Add("L", Pipe.Autolength_dic[SelectedPipes[0].Autolength]);
                    h.Add("L, " + SelectedPipes[0].Length_un, SelectedPipes[0].Length_val.ToString());
                    h.Add(App.Trans.Get("params_length_coeff2") + ", " + SelectedPipes[0].LengthEff_un, SelectedPipes[0].LengthEff_val.ToString());
                    h.Add("D, " + SelectedPipes[0].Diameter_un, SelectedPipes[0].Diameter_val.ToString());
                    h.Add("n, " + SelectedPipes[0].Roughness_un, SelectedPipes[0].Roughness_val.ToString());
                    h.Add("V, " + SelectedPipes[0].Speed_un, SelectedPipes[0].Speed_val.ToString());
                    h.Add("Vmax, " + SelectedPipes[0].Max_Speed_un, SelectedPipes[0].Max_Speed_val.ToString());
                    h.Add("Re ", SelectedPipes[0].Re_val.ToString());
                    h.Add("λ ", SelectedPipes[0].Lambda_val.ToString());
                    h.Add("ΔP(L), " + SelectedPipes[0].PressureLossL_un, SelectedPipes[0].PressureLossL_val.ToString());
                    h.Add("Zin, " + SelectedPipes[0].Start.Altitude_un, SelectedPipes[0].Start.Altitude_val.ToString());
                    h.Add("Zout, " + SelectedPipes[0].End.Altitude_un, SelectedPipes[0].End.Altitude_val.ToString());
                    h.Add("ΔP(H), " + SelectedPipes[0].PressureLossH_un, SelectedPipes[0].PressureLossH_val.ToString());
                    h.Add("ΔP, " + SelectedPipes[0].PressureLoss_un, SelectedPipes[0].PressureLoss_val.ToString());
                    // Head-loss rows appear only when Calc.isGas says the density is a liquid's.
                    if (!Calc.isGas(_density))
                    {
                        h.Add("ΔH, " + SelectedPipes[0].HeadLoss_un, SelectedPipes[0].HeadLoss_val.ToString());
                    }
                } else if (SelectedNodes.Count == 1)
                {
                    switch (SelectedNodes[0].Type)
                    {
                        case (int)Node.NodeType.source:
                            h.Add("Q, " + SelectedNodes[0].Debit_un, SelectedNodes[0].Debit_val.ToString());
                            h.Add("P, " + SelectedNodes[0].OutputPressure_un, SelectedNodes[0].OutputPressure_val.ToString());
                            if (!Calc.isGas(_density))
                            {
                                h.Add("H, " + SelectedNodes[0].OutputHead_un, SelectedNodes[0].OutputHead_val.ToString());
                            }
                            h.Add("Z, " + SelectedNodes[0].Altitude_un, SelectedNodes[0].Altitude_val.ToString());
                            break;
                        case (int)Node.NodeType.consumer:
                            h.Add("Qself, " + SelectedNodes[0].Qself_un, SelectedNodes[0].Qself_val.ToString());
                            h.Add("Q, " + SelectedNodes[0].Debit_un, SelectedNodes[0].Debit_val.ToString());
                            h.Add("P, " + SelectedNodes[0].InputPressure_un, SelectedNodes[0].InputPressure_val.ToString());
                            // Casts the node to the class that matches its Type. If the two did
                            // not match, the cast would give null and the property read would
                            // throw.
                            h.Add("min P, " + (SelectedNodes[0] as Consumer).Min_InputPressure_un, (SelectedNodes[0] as Consumer).Min_InputPressure_val.ToString());
                            h.Add("max P, " + (SelectedNodes[0] as Consumer).Max_InputPressure_un, (SelectedNodes[0] as Consumer).Max_InputPressure_val.ToString());
                            if (!Calc.isGas(_density))
                            {
                                h.Add("H, " + SelectedNodes[0].InputHead_un, SelectedNodes[0].InputHead_val.ToString());
                            }
                            h.Add("Z, " + SelectedNodes[0].Altitude_un, SelectedNodes[0].Altitude_val.ToString());
                            break;
                        case (int)Node.NodeType.splitter:
                            h.Add("Q, " + SelectedNodes[0].Debit_un, SelectedNodes[0].Debit_val.ToString());
                            h.Add("P, " + SelectedNodes[0].InputPressure_un, SelectedNodes[0].InputPressure_val.ToString());
                            h.Add("min P, " + (SelectedNodes[0] as Splitter).Min_InputPressure_un, (SelectedNodes[0] as Splitter).Min_InputPressure_val.ToString());
                            h.Add("max P, " + (SelectedNodes[0] as Splitter).Max_InputPressure_un, (SelectedNodes[0] as Splitter).Max_InputPressure_val.ToString());
                            if (!Calc.isGas(_density))
                            {
                                h.Add("H, " + SelectedNodes[0].InputHead_un, SelectedNodes[0].InputHead_val.ToString());
                            }
                            h.Add("Z, " + SelectedNodes[0].Altitude_un, SelectedNodes[0].Altitude_val.ToString());
                            break;
                        case (int)Node.NodeType.reductor:
                            h.Add("Q, " + SelectedNodes[0].Debit_un, SelectedNodes[0].Debit_val.ToString());
                            h.Add("Pout, " + (SelectedNodes[0] as Reductor).OutputPressure_un, (SelectedNodes[0] as Reductor).OutputPressure_val.ToString());
                            if (!Calc.isGas(_density))
                            {
                                h.Add("Hout, " + SelectedNodes[0].OutputHead_un, SelectedNodes[0].OutputHead_val.ToString());
                            }
                            h.Add("Pin, " + (SelectedNodes[0] as Reductor).InputPressure_un, (SelectedNodes[0] as Reductor).InputPressure_val.ToString());
                            h.Add("min Pin, " + (SelectedNodes[0] as Reductor).Min_InputPressure_un, (SelectedNodes[0] as Reductor).Min_InputPressure_val.ToString());
                            h.Add("max Pin, " + (SelectedNodes[0] as Reductor).Max_InputPressure_un, (SelectedNodes[0] as Reductor).Max_InputPressure_val.ToString());
                            if (!Calc.isGas(_density))
                            {
                                h.Add("Hin, " + SelectedNodes[0].InputHead_un, SelectedNodes[0].InputHead_val.ToString());
                            }
                            h.Add("Z, " + SelectedNodes[0].Altitude_un, SelectedNodes[0].Altitude_val.ToString());
                            break;
                        case (int)Node.NodeType.pump:
                            h.Add("Q, " + SelectedNodes[0].Debit_un, SelectedNodes[0].Debit_val.ToString());
                            h.Add("Pout, " + (SelectedNodes[0] as Pump).OutputPressure_un, (SelectedNodes[0] as Pump).OutputPressure_val.ToString());
                            if (!Calc.isGas(_density))
                            {
                                h.Add("Hout, " + SelectedNodes[0].OutputHead_un, SelectedNodes[0].OutputHead_val.ToString());
                            }
                            h.Add("Pin, " + (SelectedNodes[0] as Pump).InputPressure_un, (SelectedNodes[0] as Pump).InputPressure_val.ToString());
                            h.Add("min Pin, " + (SelectedNodes[0] as Pump).Min_InputPressure_un, (SelectedNodes[0] as Pump).Min_InputPressure_val.ToString());
                            h.Add("max Pin, " + (SelectedNodes[0] as Pump).Max_InputPressure_un, (SelectedNodes[0] as Pump).Max_InputPressure_val.ToString());
                            if (!Calc.isGas(_density))
                            {
                                h.Add("Hin, " + SelectedNodes[0].InputHead_un, SelectedNodes[0].InputHead_val.ToString());
                            }
                            h.Add("Z, " + SelectedNodes[0].Altitude_un, SelectedNodes[0].Altitude_val.ToString());
                            break;
                    }
                }
                else
                {
                    // Nothing selected: shows the fluid kind, viscosity and density in display
                    // units, and the labels of the two chosen equation options.
                    h.Add(App.Trans.Get("fluid"), (Calc.isGas(_density) ? App.Trans.Get("gas") : App.Trans.Get("liquid")));
                    h.Add("ν, " + Viscosity_un, Viscosity_val.ToString());
                    h.Add("ρ, " + Density_un, Density_val.ToString());
                    h.Add("λ", Eq_Lambda_dic[Eq_Lambda]);
                    h.Add(App.Trans.Get("airp"), Eq_Air_dic[Eq_Air]);
                }
                return h;
            }
        }

        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
        public string Length_unk { get { return Settings.Default.un_Length; } }
        public string Length_un { get { return App.Trans.Get(Length_unk); } }
        /// <summary>
        /// The setter converts from the display unit to SI before storing, and raises both names so
        /// that bindings to ScaleX and to ScaleX_val refresh.
        /// </summary>
        public double ScaleX_val { get { return Calc.fromSI(_scaleX, Length_unk); } set { _scaleX = Calc.toSI(value, Length_unk); RaisePropertyChanged("ScaleX_val"); RaisePropertyChanged("ScaleX"); } }
        public double ScaleX { get { return _scaleX; } set { _scaleX = value; RaisePropertyChanged("ScaleX_val"); RaisePropertyChanged("ScaleX"); } }
        public double ScaleY_val { get { return Calc.fromSI(_scaleY, Length_unk); } set { _scaleY = Calc.toSI(value, Length_unk); RaisePropertyChanged("ScaleY_val"); RaisePropertyChanged("ScaleY"); } }
        public double ScaleY { get { return _scaleY; } set { _scaleY = value; RaisePropertyChanged("ScaleY_val"); RaisePropertyChanged("ScaleY"); } }
        /// <summary>
        /// Default mode for new pipes only. Existing pipes keep their own Autolength.
        /// </summary>
        public int NewPipes_Autolength { get { return _newPipes_Autolength; } set { _newPipes_Autolength = value; RaisePropertyChanged("NewPipes_Autolength"); } }
        public static Dictionary<int, string> Autolength_dic { get { return Pipe.Autolength_dic; } }
        public double NewPipes_Length { get { return _newPipes_Length; } set { _newPipes_Length = value; RaisePropertyChanged("NewPipes_Length_val"); RaisePropertyChanged("NewPipes_Length"); } }
        public double NewPipes_Length_val { get { return Calc.fromSI(_newPipes_Length, Length_unk); } set { _newPipes_Length = Calc.toSI(value, Length_unk); RaisePropertyChanged("NewPipes_Length_val"); RaisePropertyChanged("NewPipes_Length"); } }

        /// <summary>
        /// Sets a new size of at least 50 in each direction and moves the nodes with it. With move
        /// set, positions and the background are stretched by the size ratio; otherwise the nodes
        /// are shifted by half the growth, which keeps the drawing centred. The old _width and
        /// _height are read before they are overwritten at the end.
        /// </summary>
        protected void _resize(int w, int h, bool move = false)
        {
            w = w > 50 ? w : 50;
            h = h > 50 ? h : 50;
            if (move)
            {
                // Going from a width of 800 to 1000 gives qx = 1.25, so a node at X = 400 moves to
                // 500.
                double qx = (double)w / _width;
                double qy = (double)h / _height;
                foreach (Node n in _nodes)
                {
                    n.Center = new Point((int)Math.Round(n.X * qx), (int)Math.Round(n.Y * qy));
                    // Records the new Center through SaveMove, as _addNode does after it places a
                    // node.
                    n.SaveMove();
                }
                if (_bgImage != null)
                {
                    // Scales a clone with high-quality bitmap scaling, so the background keeps its
                    // proportion to the node positions.
                    BitmapSource bgImage0 = _bgImage.Clone();
                    RenderOptions.SetBitmapScalingMode(bgImage0, BitmapScalingMode.HighQuality);
                    _bgImage = new TransformedBitmap(bgImage0, new ScaleTransform(qx, qy));
                }
            }
            else
            {
                // Going from a width of 800 to 1000 gives dx = round(200 / 2) = 100, so every node
                // moves 100 to the right. A shrink gives a negative shift.
                int dx = (int)Math.Round((w - _width) / 2.0);
                int dy = (int)Math.Round((h - _height) / 2.0);
                foreach (Node n in _nodes)
                {
                    n.Center = new Point(n.X + dx, n.Y + dy);
                    n.SaveMove();
                }
            }
            _width = w;
            _height = h;
        }
        /// <summary>
        /// Public wrapper that also refreshes every binding on the scheme.
        /// </summary>
        public void Resize(int w, int h, bool move = false)
        {
            _resize(w, h, move);
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Multiplies both scales by ratio and recomputes the length of each autolength pipe. It
        /// returns how many of those lengths actually changed, so fixed-length pipes never count.
        /// </summary>
        protected int _rescale(double ratio)
        {
            int res = 0;
            _scaleX = _scaleX * ratio;
            _scaleY = _scaleY * ratio;
            foreach (Pipe p in Pipes)
            {
                if (p.Autolength > 0)
                {
                    double oldLength = p.Length;
                    p.Length = p.CalcAutoLength(_scaleX, _scaleY, p.Autolength);
                    if (oldLength != p.Length) { res++; }
                }
            }
            return res;
        }
        /// <summary>
        /// Raises change on the scheme and on all pipes only when at least one length changed;
        /// otherwise no notification is raised, even though both scales were multiplied.
        /// </summary>
        public int Rescale(double ratio)
        {
            int res = _rescale(ratio);
            if (res > 0)
            {
                RaiseAllPropertiesChanged();
                foreach (Pipe p in Pipes)
                {
                    p.RaiseAllPropertiesChanged();
                }
            }
            return res;
        }

        public BitmapSource BgImage
        {
            get { return _bgImage; }
            // A non-null image turns display on and grows the scheme to at least the image size,
            // through a centring Resize. A scheme of 800x600 given a 1024x500 image becomes
            // 1024x600, with nodes shifted 112 to the right.
            set
            {
                _bgImage = value;
                _bgVisible = false;
                if (_bgImage != null)
                {
                    _bgVisible = true;
                    int newWidth = Math.Max(_bgImage.PixelWidth, _width);
                    int newHeight = Math.Max(_bgImage.PixelHeight, _height);
                    Resize(newWidth, newHeight);
                }
                RaisePropertyChanged("Bg");
                RaisePropertyChanged("BgImage");
                RaisePropertyChanged("BgVisible");
            }
        }
        public bool BgVisible
        {
            get
            {
                if (_bgImage == null) return false;
                return _bgVisible;
            }
            set
            {
                _bgVisible = value;
                RaisePropertyChanged("Bg");
                RaisePropertyChanged("BgVisible");
            }
        }
        /// <summary>
        /// Crops the image to the scheme size, taking its centre part when the image is larger.
        /// With a width of 800 and an image of 1000, dx = -100, so the crop starts at x = 100 and
        /// is 800 wide. A smaller image is returned whole from x = 0.
        /// </summary>
        public CroppedBitmap Bg
        {
            get
            {
                if (!_bgVisible || _bgImage == null) return null;
                int dx = (int)Math.Round((_width - _bgImage.PixelWidth) / 2.0);
                int dy = (int)Math.Round((_height - _bgImage.PixelHeight) / 2.0);
                int w = Math.Min(_bgImage.PixelWidth, _width);
                int h = Math.Min(_bgImage.PixelHeight, _height);
                return new CroppedBitmap(_bgImage, new System.Windows.Int32Rect(Math.Max(-dx, 0), Math.Max(-dy, 0), w, h));
            }
        }
        /// <summary>
        /// Gives the image's placement as fractions of the scheme size, written with the invariant
        /// culture so the decimal separator is a dot. A 1000x600 scheme with an 800x600 image gives
        /// dx = 100 and "0.1,0,0.8,1". Without a visible image the whole area "0,0,1,1" is
        /// returned.
        /// </summary>
        public string BgRect
        {
            get
            {
                if (!_bgVisible || _bgImage == null) return "0,0,1,1";
                int dx = (int)Math.Round((_width - _bgImage.PixelWidth) / 2.0);
                int dy = (int)Math.Round((_height - _bgImage.PixelHeight) / 2.0);
                int w = Math.Min(_bgImage.PixelWidth, _width);
                int h = Math.Min(_bgImage.PixelHeight, _height);
                dx = dx > 0 ? dx : 0;
                dy = dy > 0 ? dy : 0;
                string x = ((double)dx / _width).ToString(CultureInfo.InvariantCulture);
                string y = ((double)dy / _height).ToString(CultureInfo.InvariantCulture);
                string width = ((double)w / _width).ToString(CultureInfo.InvariantCulture);
                string height = ((double)h / _height).ToString(CultureInfo.InvariantCulture);
                return $"{x},{y},{width},{height}";
            }
        }

        public string Density_unk { get { return Settings.Default.un_Density; } }
        public string Density_un { get { return App.Trans.Get(Density_unk); } }
        /// <summary>
        /// Stored in SI. Changing it also raises IsGas and IsLiquid, since both are derived from
        /// density through Calc.isGas.
        /// </summary>
        public double Density_val { get { return Calc.fromSI(_density, Density_unk); } set { _density = Calc.toSI(value, Density_unk); RaisePropertyChanged("Density_val"); RaisePropertyChanged("Density"); RaisePropertyChanged("IsGas"); RaisePropertyChanged("IsLiquid"); } }
        public double Density { get { return _density; } set { _density = value; RaisePropertyChanged("Density_val"); RaisePropertyChanged("Density"); RaisePropertyChanged("IsGas"); RaisePropertyChanged("IsLiquid"); } }

        public bool IsGas { get { return Calc.isGas(_density); } }
        public bool IsLiquid { get { return !Calc.isGas(_density); } }

        public string Viscosity_unk { get { return Settings.Default.un_Viscosity; } }
        public string Viscosity_un { get { return App.Trans.Get(Viscosity_unk); } }
        /// <summary>
        /// Converts between display units and SI. The setter raises both names, like the other unit
        /// pairs.
        /// </summary>
        public double Viscosity_val { get { return Calc.fromSI(_viscosity, Viscosity_unk); } set { _viscosity = Calc.toSI(value, Viscosity_unk); RaisePropertyChanged("Viscosity_val"); RaisePropertyChanged("Viscosity"); } }
        public double Viscosity { get { return _viscosity; } set { _viscosity = value; RaisePropertyChanged("Viscosity_val"); RaisePropertyChanged("Viscosity"); } }

        public int Eq_Lambda { get { return _eq_Lambda; } set { _eq_Lambda = value; RaisePropertyChanged("Eq_Lambda"); } }
        /// <summary>
        /// Builds a new dictionary on each read from the translation keys "params_eq_lambda0" and
        /// so on, one for each entry of eq_Lambda_keys, so labels follow the current language.
        /// </summary>
        public static Dictionary<int, string> Eq_Lambda_dic { get {
                Dictionary<int, string> dic = new Dictionary<int, string>();
                foreach (int k in eq_Lambda_keys)
                {
                    string s = App.Trans.Get($"params_eq_lambda{k}");
                    dic.Add(k, s);
                }
                return dic;
            } }

        public int Eq_Air { get { return _eq_Air; } set { _eq_Air = value; RaisePropertyChanged("Eq_Air"); } }
        /// <summary>
        /// Built the same way as Eq_Lambda_dic, from the keys "params_eq_air" plus each entry of
        /// eq_Air_keys.
        /// </summary>
        public static Dictionary<int, string> Eq_Air_dic { get {
                Dictionary<int, string> dic = new Dictionary<int, string>();
                foreach (int k in eq_Air_keys)
                {
                    string s = App.Trans.Get($"params_eq_air{k}");
                    dic.Add(k, s);
                }
                return dic;
            }
        }

        /// <summary>
        /// The file name comes from the runtime type name and the language. For this class with
        /// Lang "en" that is "Scheme_en.tsv". Each read calls DB.GetDictionary again.
        /// </summary>
        public Dictionary<string, Dictionary<string, double>> Dictionary
        {
            get { return DB.GetDictionary(GetType().Name + "_" + App.Trans.Lang + ".tsv"); }
        }
        /// <summary>
        /// Lists the top-level keys of Dictionary, which is fetched again on every read.
        /// </summary>
        public List<string> DictionaryKeys
        {
            get
            {
                List<string> l = new List<string>();
                foreach (var kv in Dictionary)
                {
                    l.Add(kv.Key);
                }
                return l;
            }
        }

        public int LastId
        {
            get { return _lastId; }
            set { _lastId = value; RaisePropertyChanged("LastId"); }
        }

        /// <summary>
        /// Returns a node of the given type, either reused from its pool (Reset again and counted
        /// in reanimatedObjs) or newly constructed. It then gives the node the next id and places
        /// it at center. An unknown type returns null without using up an id or touching _nodes.
        /// </summary>
        protected Node _addNode(Point center, byte type)
        {
            Node n = null;
            switch (type)
            {
                case (int)Node.NodeType.source:
                    if (_hiddenObjs[type].Count > 0)
                    {
                        n = _hiddenObjs[type][0] as Node;
                        _hiddenObjs[type].Remove(n);
                        (n as Source).Reset();
                        reanimatedObjs++;
                    }
                    else
                    {
                        n = new Source(center);
                    }
                    break;
                case (int)Node.NodeType.consumer:
                    if (_hiddenObjs[type].Count > 0)
                    {
                        n = _hiddenObjs[type][0] as Node;
                        _hiddenObjs[type].Remove(n);
                        (n as Consumer).Reset();
                        reanimatedObjs++;
                    }                    else
                    {
                        n = new Consumer(center);
                    }
                    break;
                case (int)Node.NodeType.splitter:
                    if (_hiddenObjs[type].Count > 0)
                    {
                        n = _hiddenObjs[type][0] as Node;
                        _hiddenObjs[type].Remove(n);
                        (n as Splitter).Reset();
                        reanimatedObjs++;
                    }                    else
                    {
                        n = new Splitter(center);
                    }
                    break;
                case (int)Node.NodeType.reductor:
                    if (_hiddenObjs[type].Count > 0)
                    {
                        n = _hiddenObjs[type][0] as Node;
                        _hiddenObjs[type].Remove(n);
                        (n as Reductor).Reset();
                        reanimatedObjs++;
                    }                    else
                    {
                        n = new Reductor(center);
                    }
                    break;
                case (int)Node.NodeType.pump:
                    if (_hiddenObjs[type].Count > 0)
                    {
                        n = _hiddenObjs[type][0] as Node;
                        _hiddenObjs[type].Remove(n);
                        (n as Pump).Reset();
                        reanimatedObjs++;
                    }                    else
                    {
                        n = new Pump(center);
                    }
                    break;
                default:
                    return null;
            }
            _lastId++;
            n.Id = _lastId;
            // Set for both paths: a reused node still has the position from its earlier life,
            // since only new nodes get center through the constructor.
            n.Center = center;
            n.SaveMove();
            // Marks the object as live. LoadFromSave relies on this flag to tell reused objects
            // from the ones still pooled.
            n._visible = true;
            _nodes.Add(n);
            return n;
        }
        /// <summary>
        /// Adds one node and raises the collection and count properties. Unlike AddPipes it does
        /// not call Precalc.
        /// </summary>
        public void AddNode(Point center, byte type)
        {
            Node n = _addNode(center, type);
            if (n != null) { n.RaiseAllPropertiesChanged(); }
            RaisePropertyChanged("Nodes");
            RaisePropertyChanged("Objs");
            RaisePropertyChanged("ObjsCount");
        }

        /// <summary>
        /// Connects every selected node to node2, leaving out node2 itself. Links that _addPipe
        /// refuses are skipped without notice. Precalc runs once after all pipes are added.
        /// </summary>
        public void AddPipes(Node node2)
        {
            if (SelectedNodes.Count == 0) { return; }
            foreach (Node node1 in SelectedNodes)
            {
                if (node1 == node2) { continue; }
                Pipe p = _addPipe(node1, node2);
                if (p != null) { p.RaiseAllPropertiesChanged(); }
            }
            RaisePropertyChanged("Pipes");
            RaisePropertyChanged("Objs");
            RaisePropertyChanged("ObjsCount");
            Precalc();
        }
        /// <summary>
        /// Returns null when both ends are the same node, when either end has no free connection,
        /// or, when canConnectCheck is set, when either node refuses the other through CanConnect.
        /// </summary>
        protected Pipe _addPipe(Node node1, Node node2, bool canConnectCheck = true)
        {
            if (node1 == node2) { return null; }
            if (!node1.AvailableConnections() || !node2.AvailableConnections()) { return null; }
            if (canConnectCheck)
            {
                if (!node1.CanConnect(node2) || !node2.CanConnect(node1)) { return null; }
            }
            Pipe p;
            // The reuse path sets both ends and adds the pipe to each node's Pipes list here; the
            // new path leaves that to the Pipe constructor.
            if (_hiddenObjs[100].Count > 0)
            {
                p = _hiddenObjs[100][0] as Pipe;
                _hiddenObjs[100].Remove(p);
                p.Node1 = node1;
                p.Node2 = node2;
                node1.Pipes.Add(p);
                node2.Pipes.Add(p);
                reanimatedObjs++;
            }
            else
            {
                p = new Pipe(node1, node2);
            }
            _lastId++;
            p.Id = _lastId;
            // New pipes take the scheme defaults. Callers that restore saved pipes overwrite
            // Autolength afterwards and recompute the length.
            p.Autolength = _newPipes_Autolength;
            p.LengthCoeff = Settings.Default.LengthCoeff;
            p.Length = p.Autolength > 0 ? p.CalcAutoLength(ScaleX, ScaleY, p.Autolength) : _newPipes_Length;
            p._visible = true;
            p.RecalcArrs();
            _pipes.Add(p);
            return p;
        }

        /// <summary>
        /// Pastes a copied group as new objects with new ids. Each paste of the same content is
        /// offset 30 more in X and Y than the one before: the first paste moves by 30, the second
        /// by 60, and content with another guid starts again at 30. The pasted objects are selected
        /// and the current selection stays as it was.
        /// </summary>
        public void AddFromCopy(CopyObjs c)
        {
            if (CopiedGuid == c.guid)
            {
                CopyCnt++;
            }
            else
            {
                CopyCnt = 1;
                CopiedGuid = c.guid;
            }
            Dictionary<int, Node> newNodes = new Dictionary<int, Node>();
            for (int i = 0; i < c.Nodes.Count; i++)
            {
                // Saved ids are not copied, so pasted objects never clash with existing ones.
                int x = int.Parse(c.Nodes[i]["X"]) + CopyCnt * 30;
                int y = int.Parse(c.Nodes[i]["Y"]) + CopyCnt * 30;
                Node n = _addNode(new Point(x, y), byte.Parse(c.Nodes[i]["Type"]));
                // Maps the index in c.Nodes to the new node, so pipe endpoints given as indexes
                // resolve to the pasted nodes and not to existing ones.
                newNodes.Add(i, n);
                if (c.Nodes[i].ContainsKey("Name"))
                {
                    n.Name = c.Nodes[i]["Name"];
                }
                if (c.Nodes[i].ContainsKey("Color"))
                {
                    n.Color = int.Parse(c.Nodes[i]["Color"]);
                }
                foreach (var v in n.GetType().GetProperties())
                {
                    if (n.GetType().GetProperty(v.Name + "_un") == null) continue;
                    if (!c.Nodes[i].ContainsKey(v.Name)) continue;
                    if (v.SetMethod == null) continue;
                    n.GetType().GetProperty(v.Name).SetValue(n, Convert.ToDouble(c.Nodes[i][v.Name].Replace(',', '.'), CultureInfo.InvariantCulture));
                }
                n.Selected = true;
            }
            for (int i = 0; i < c.Pipes.Count; i++)
            {
                Node n1 = newNodes[int.Parse(c.Pipes[i]["Node1"])];
                Node n2 = newNodes[int.Parse(c.Pipes[i]["Node2"])];
                Pipe p = _addPipe(n1, n2, false);
                if (c.Pipes[i].ContainsKey("Name"))
                {
                    p.Name = c.Pipes[i]["Name"];
                }
                if (c.Pipes[i].ContainsKey("Color"))
                {
                    p.Color = int.Parse(c.Pipes[i]["Color"]);
                }
                if (c.Pipes[i].ContainsKey("Autolength"))
                {
                    p.Autolength = int.Parse(c.Pipes[i]["Autolength"]);
                }
                foreach (var v in p.GetType().GetProperties())
                {
                    if (p.GetType().GetProperty(v.Name + "_un") == null) continue;
                    if (!c.Pipes[i].ContainsKey(v.Name)) continue;
                    if (v.SetMethod == null) continue;
                    p.GetType().GetProperty(v.Name).SetValue(p, Convert.ToDouble(c.Pipes[i][v.Name].Replace(',', '.'), CultureInfo.InvariantCulture));
                }
                if (p.Autolength > 0)
                {
                    p.Length = p.CalcAutoLength(ScaleX, ScaleY, p.Autolength);
                }
                // Selecting through Select also lets the Objs getter pull the new pipe into _objs.
                Select(p);
            }
            // Saves the new selection as the baseline in Selected0.
            SaveSelect();
            RaiseAllPropertiesChanged();
            Precalc();
        }

        /// <summary>
        /// Reading Objs also brings _objs up to date. Objects that are not part of the scheme are
        /// ignored and raise no change.
        /// </summary>
        public void Select(Obj o)
        {
            if (!Objs.Contains(o)) { return; }
            o.Selected = true;
            RaisePropertyChanged("SelectedObjs");
            RaisePropertyChanged("SelectedNodes");
            RaisePropertyChanged("SelectedPipes");
            RaisePropertyChanged("SelectedParams");
        }
        public void Unselect(Obj o)
        {
            if (!Objs.Contains(o)) { return; }
            o.Selected = false;
            RaisePropertyChanged("SelectedObjs");
            RaisePropertyChanged("SelectedNodes");
            RaisePropertyChanged("SelectedPipes");
            RaisePropertyChanged("SelectedParams");
        }
        /// <summary>
        /// Applies every flag as given, with no check that the object belongs to the scheme, and
        /// raises the four selection properties once in total.
        /// </summary>
        public void MassSelect(Dictionary<Obj, bool> changes)
        {
            foreach (KeyValuePair<Obj, bool> chs in changes)
            {
                chs.Key.Selected = chs.Value;
            }
            RaisePropertyChanged("SelectedObjs");
            RaisePropertyChanged("SelectedNodes");
            RaisePropertyChanged("SelectedPipes");
            RaisePropertyChanged("SelectedParams");
        }
        /// <summary>
        /// Copies each object's current Selected flag into Selected0.
        /// </summary>
        public void SaveSelect()
        {
            foreach (Node node in Nodes)
            {
                node.Selected0 = node.Selected;
            }
            foreach (Pipe pipe in Pipes)
            {
                pipe.Selected0 = pipe.Selected;
            }
        }

        public void SelectAll()
        {
            foreach (Node node in Nodes)
            {
                node.Selected = true;
            }
            foreach (Pipe pipe in Pipes)
            {
                pipe.Selected = true;
            }
            RaisePropertyChanged("SelectedObjs");
            RaisePropertyChanged("SelectedNodes");
            RaisePropertyChanged("SelectedPipes");
            RaisePropertyChanged("SelectedParams");
        }
        public void UnselectAll()
        {
            foreach (Node node in Nodes)
            {
                node.Selected = false;
            }
            foreach (Pipe pipe in Pipes)
            {
                pipe.Selected = false;
            }
            RaisePropertyChanged("SelectedObjs");
            RaisePropertyChanged("SelectedNodes");
            RaisePropertyChanged("SelectedPipes");
            RaisePropertyChanged("SelectedParams");
        }

        /// <summary>
        /// With no argument, or with an object that is selected, deletes the whole selection.
        /// Otherwise it deletes only the given pipe, or the given node together with its pipes.
        /// Deleted objects are unlinked from their neighbours, Reset and pooled, and Precalc runs
        /// only if something was removed.
        /// </summary>
        public void DelObjs(Obj o = null)
        {
            hiddenObjs = 0;
            bool nodesDel = false;
            bool pipesDel = false;
            if (o == null || (o != null && SelectedObjs.Contains(o)))
            {
                // SelectedPipes and SelectedNodes return copies, so removing from _pipes and
                // _nodes inside these loops is allowed. Pipes handled here leave both nodes'
                // lists, so the node loop below does not meet them again.
                foreach (Pipe p in SelectedPipes)
                {
                    _pipes.Remove(p);
                    _hiddenObjs[100].Add(p);
                    hiddenObjs++;
                    p.Node1.Pipes.Remove(p);
                    p.Node2.Pipes.Remove(p);
                    p.Reset();
                    p.RaiseAllPropertiesChanged();
                    pipesDel = true;
                }
                foreach (Node n in SelectedNodes)
                {
                    // Each connected pipe is removed only from the other node's list. When nodes A
                    // and B are both selected, handling A takes pipe AB out of B.Pipes, so
                    // handling B does not pool it a second time.
                    for (int i = n.Pipes.Count - 1; i >= 0; i--)
                    {
                        Pipe p = n.Pipes[i];
                        _pipes.Remove(p);
                        _hiddenObjs[100].Add(p);
                        hiddenObjs++;
                        (p.Node1 == n ? p.Node2 : p.Node1).Pipes.Remove(p);
                        p.Reset();
                        p.RaiseAllPropertiesChanged();
                        pipesDel = true;
                    }
                    _nodes.Remove(n);
                    _hiddenObjs[n.Type].Add(n);
                    hiddenObjs++;
                    n.Reset();
                    n.RaiseAllPropertiesChanged();
                    nodesDel = true;
                }
            } else if (o != null && o.GetType() == typeof(Pipe))
            {
                Pipe p = o as Pipe;
                _pipes.Remove(p);
                _hiddenObjs[100].Add(p);
                hiddenObjs++;
                p.Node1.Pipes.Remove(p);
                p.Node2.Pipes.Remove(p);
                p.Reset();
                p.RaiseAllPropertiesChanged();
                pipesDel = true;
            } else if (o != null && o.GetType().IsSubclassOf(typeof(Node)))
            {
                Node n = o as Node;
                _nodes.Remove(n);
                _hiddenObjs[n.Type].Add(n);
                hiddenObjs++;
                // Each pipe is removed from the other end's list, never from n.Pipes, so this
                // foreach does not change the list it is walking.
                foreach (Pipe p in n.Pipes)
                {
                    _pipes.Remove(p);
                    _hiddenObjs[100].Add(p);
                    hiddenObjs++;
                    (p.Node1 == n ? p.Node2 : p.Node1).Pipes.Remove(p);
                    p.Reset();
                    p.RaiseAllPropertiesChanged();
                    pipesDel = true;
                }
                n.Reset();
                n.RaiseAllPropertiesChanged();
                nodesDel = true;
            }
            if (pipesDel) {
                RaisePropertyChanged("SelectedPipes");
                RaisePropertyChanged("Pipes");
            }
            if (nodesDel) {
                RaisePropertyChanged("SelectedNodes");
                RaisePropertyChanged("Nodes");
            }
            if (nodesDel || pipesDel)
            {
                RaisePropertyChanged("SelectedObjs");
                RaisePropertyChanged("Objs");
                RaisePropertyChanged("ObjsCount");
                Precalc();
            }
            App.Log.AddLn($"hiddenObjs: {hiddenObjs}");
        }

        /// <summary>
        /// Recomputes net levels and nets, then notifies every live node and pipe and the selection
        /// summary so that the shown values refresh.
        /// </summary>
        public void Precalc()
        {
            Topology();
            foreach (Node o in Nodes)
            {
                o.RaiseAllPropertiesChanged();
            }
            foreach (Pipe o in Pipes)
            {
                o.RaiseAllPropertiesChanged();
            }
            RaisePropertyChanged("SelectedParams");
        }
        /// <summary>
        /// Runs the topology step and then MinDiams, and notifies whatever the Objs getter last
        /// gathered into _objs. Any exception is logged by its message and not thrown again.
        /// </summary>
        public void PreMinDiameters()
        {
            try
            {
                Topology();
                MinDiams();
                foreach (Obj o in _objs)
                {
                    o.RaiseAllPropertiesChanged();
                }
            } catch (Exception e)
            {
                App.Log.AddLn(e.Message);
            }
        }
        /// <summary>
        /// SetNets reads the NetLevel values written by SetNetLevels, so the two must run in this
        /// order.
        /// </summary>
        protected void Topology()
        {
            SetNetLevels();
            SetNets();
        }

        /// <summary>
        /// First sets every level to -1, so anything not reachable from a source keeps -1. Then
        /// each source node starts a depth-first walk.
        /// </summary>
        protected void SetNetLevels()
        {
            foreach (Node node in Nodes)
            {
                node.NetLevel = -1;
            }
            foreach (Pipe pipe in Pipes)
            {
                pipe.NetLevel = -1;
            }
            foreach (Node node in Nodes)
            {
                if (node.Type == (int)Node.NodeType.source)
                {
                    // Сюда попадают только источники
                    RNetLevels(node);
                }
            }
        }
        /// <summary>
        /// Relaxes levels depth first. Each pipe takes the level of the node it is reached from,
        /// unless it already holds a lower level. The far node takes that level plus 1 when its
        /// type value is at or above reductor's. The walk goes on into the far node only when its
        /// level goes down or was unset; levels never drop below 0, so the walk ends. For
        /// source(0), pipe, reductor: the pipe gets 0 and the reductor gets 1, and the pipes beyond
        /// it get 1.
        /// </summary>
        protected void RNetLevels(Node n)
        {
            if (n.Type == (int)Node.NodeType.source)
            {
                n.NetLevel = 0;
            }
            foreach (var pipe in n.Pipes)
            {
                if (pipe.NetLevel < n.NetLevel && pipe.NetLevel != -1) continue;
                pipe.NetLevel = n.NetLevel;
                Node n2 = pipe.Node1 == n ? pipe.Node2 : pipe.Node1;
                int NetLevel2 = n.NetLevel + (n2.Type >= (int)Node.NodeType.reductor ? 1 : 0);
                if (n2.NetLevel > NetLevel2 || n2.NetLevel == -1)
                {
                    n2.NetLevel = NetLevel2;
                    RNetLevels(n2);
                }
            }
        }
        /// <summary>
        /// Clears the net ids, then starts a new net at each reached source-type node that no
        /// earlier walk has assigned. A source-type node met during an earlier walk at the same
        /// level already has an OutputNet, so it joins that net and does not start its own.
        /// </summary>
        protected void SetNets()
        {
            foreach (Node node in Nodes)
            {
                node.InputNet = -1;
                node.OutputNet = -1;
            }
            foreach (Pipe pipe in Pipes)
            {
                pipe.InputNet = -1;
                pipe.OutputNet = -1;
            }
            int netId = 0;
            foreach (Node node in Nodes)
            {
                if (node.NetLevel >= 0 && Obj.SourceTypes.Contains(node.Type) && node.OutputNet < 0)
                {
                    node.OutputNet = netId;
                    RNets(node, netId, node.NetLevel);
                    netId++;
                }
            }
        }
        /// <summary>
        /// Floods one net through the pipes at netLevel. A pipe is visited only once, because its
        /// OutputNet is set on the first visit. A non-source node takes the net on both sides.
        /// Otherwise (a source-type node, or one already in a net) the node takes it as its output
        /// net when it sits at the same level, or as its input net when it sits deeper. A deeper
        /// node's own pipes carry its higher level, so the flood stops at that boundary.
        /// </summary>
        protected void RNets(Node n, int netId, int netLevel)
        {
            foreach (var pipe in n.Pipes)
            {
                if (pipe.NetLevel != netLevel || pipe.OutputNet >= 0) continue;
                pipe.InputNet = netId;
                pipe.OutputNet = netId;
                Node n2 = pipe.Node2 == n ? pipe.Node1 : pipe.Node2;
                if (!Obj.SourceTypes.Contains(n2.Type) && n2.OutputNet < 0)
                {
                    n2.InputNet = netId;
                    n2.OutputNet = netId;
                }
                else if (n2.NetLevel == netLevel && n2.OutputNet < 0)
                {
                    n2.OutputNet = netId;
                }
                else if (n2.NetLevel > netLevel && n2.InputNet < 0)
                {
                    n2.InputNet = netId;
                }
                RNets(n2, netId, netLevel);
            }
        }

        protected void DebitsPressures()
        {

        }
        protected void MinDiams()
        {

        }

        public void Debug_Do1()
        {
            

        }
        public void Debug_Do2()
        {


        }
        public void Debug_Do3()
        {


        }
        public void Debug_Do4()
        {


        }
        public void Debug_Do5()
        {


        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name when none is passed. With allProperties set
        /// the name is null, which tells WPF bindings that every property changed.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "", bool allProperties = false)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(allProperties ? null : propertyName));
        }
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged("", true);
        }
    }
}
