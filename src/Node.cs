/*
 * Base class for the network's point elements. It holds a node's center on screen, its input and
 * output pressures, its pressure limits, its altitude and the pipes attached to it. Changes made
 * through Center, X, Y, Move or CancelMove call RaisePipeLocChange on each attached pipe, so pipe
 * labels and arrows follow the node. Hydraulic values live in raw fields, and each has a _val twin
 * that converts through Calc using a unit key read from settings. Setters on either side notify
 * the twin and any derived names such as heads and LabelText. CanConnect and AvailableConnections
 * decide whether a new pipe may join this node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stokes {
    public abstract class Node : Obj {
        /// <summary>
        /// These numbers are compared against a node's int Type. Value 2 is unused, and IsSource
        /// relies on reductor and pump being the only members at 4 or above.
        /// </summary>
        public enum NodeType { source = 0, consumer = 1, splitter = 3, reductor = 4, pump = 5 }
        protected System.Drawing.Point _center = new System.Drawing.Point(0, 0);
        /// <summary>
        /// Anchor for drags. Move offsets from it, SaveMove copies the current center into it and
        /// CancelMove restores from it. Setting Center leaves it unchanged, so a later Move offsets
        /// from the last saved anchor.
        /// </summary>
        protected System.Drawing.Point _center0;
        public double _inputPressure;
        public double _outputPressure;
        protected double _min_InputPressure;
        protected double _max_InputPressure = 3e+7;
        protected double _altitude;
        /// <summary>
        /// Upper bound on attached pipes, checked by AvailableConnections. CanConnect does not
        /// consult it.
        /// </summary>
        protected int maxConnections = 100500;
        /// <summary>
        /// Node Type values that CanConnect refuses. The list starts empty, so this class restricts
        /// no type by itself.
        /// </summary>
        protected List<int> restrictedTypes = new List<int>();
        /// <summary>
        /// Pipes attached at either end. The Pipe constructor appends itself here, and Reset only
        /// clears the list.
        /// </summary>
        protected List<Pipe> _pipes = new List<Pipe>();

        public Node() {
        }
        /// <summary>
        /// Sets both the current center and the drag anchor, so a first Move offsets from Loc. The
        /// parameterless constructor leaves the anchor at the default (0,0) Point.
        /// </summary>
        public Node(System.Drawing.Point Loc) {
            _center = Loc;
            _center0 = _center;
        }

        /// <summary>
        /// Restores the field defaults and puts the center at (Int32.MinValue, Int32.MinValue) as
        /// an unplaced position. Clearing _pipes empties this list but leaves each pipe's node
        /// references as they were, and no pipe is told to refresh.
        /// </summary>
        public void Reset() {
            base.Reset();
            _center = new System.Drawing.Point(Int32.MinValue, Int32.MinValue);
            _center0 = _center;
            _pipes.Clear();
            _inputPressure = 0;
            _outputPressure = 0;
            _min_InputPressure = 0;
            _max_InputPressure = 3e+7;
            _altitude = 0;
        }

        public System.Drawing.Point Center {
            get { return _center; }
            // Pipes read node centers for their labels and arrows, so each attached pipe
            // recomputes after the new center is stored.
            set {
                _center = value;
                RaisePropertyChanged("X");
                RaisePropertyChanged("Y");
                RaisePropertyChanged("Center");
                if (_pipes.Count > 0) {
                    foreach (Pipe p in _pipes) {
                        p.RaisePipeLocChange();
                    }
                }
            }
        }

        public int X {
            get { return Center.X; }
            // Goes through Center so attached pipes refresh too. The Y coordinate is kept.
            set { Center = new System.Drawing.Point(value, Center.Y); RaisePropertyChanged("X"); RaisePropertyChanged("Center"); }
        }

        public int Y {
            get { return Center.Y; }
            set { Center = new System.Drawing.Point(Center.X, value); RaisePropertyChanged("Y"); RaisePropertyChanged("Center"); }
        }

        /// <summary>
        /// Offsets are totals, not steps. With _center0 at (100,50), Move(10,-5) gives (110,45),
        /// and a later Move(20,0) gives (120,50), not (130,45). A drag calls Move repeatedly, then
        /// SaveMove to keep the result or CancelMove to return to _center0.
        /// </summary>
        public void Move(int x, int y) {
            _center = new System.Drawing.Point(_center0.X + x, _center0.Y + y);
            RaisePropertyChanged("X");
            RaisePropertyChanged("Y");
            RaisePropertyChanged("Center");
            foreach (Pipe p in _pipes) {
                p.RaisePipeLocChange();
            }
        }
        public void SaveMove() {
            _center0 = _center;
        }
        public void CancelMove() {
            _center = _center0;
            RaisePropertyChanged("X");
            RaisePropertyChanged("Y");
            RaisePropertyChanged("Center");
            foreach (Pipe p in _pipes) {
                p.RaisePipeLocChange();
            }
        }

        /// <summary>
        /// Template read by LabelText. The backslash-n pairs become line breaks there, and the
        /// braced names are placeholders.
        /// </summary>
        public string LabelTemplate {
            get {
                return "{id}. {name}\\nPin = {Pin}\\nPout = {Pout}";
            }
        }

        /// <summary>
        /// Looks LabelTemplate up by name on the runtime type, then replaces each placeholder in
        /// turn. Numbers are rounded to two decimals and then printed with g6, which allows at most
        /// six significant digits: 123456.789 rounds to 123456.79 and prints as 123457, while
        /// 1234567 prints as 1.23457E+06. A placeholder missing from the template, such as {Q} in
        /// the base one, leaves the text unchanged.
        /// </summary>
        public string LabelText {
            get {
                return ((string)GetType().GetProperty("LabelTemplate").GetValue(this)).Replace("\\n", "\n")
                    .Replace("{id}", IdT).Replace("{name}", Name)
                    .Replace("{Q}", string.Format("{0:g6}", Math.Round(Debit_val, 2)))
                    .Replace("{Qself}", string.Format("{0:g6}", Math.Round(Qself_val, 2)))
                    .Replace("{Pin}", string.Format("{0:g6}", Math.Round(InputPressure_val, 2)))
                    .Replace("{Pout}", string.Format("{0:g6}", Math.Round(OutputPressure_val, 2)))
                    .Replace("{Z}", string.Format("{0:g6}", Math.Round(Altitude_val, 2)))
                    .Replace("{un_Q}", App.Trans.Get(Properties.Settings.Default.un_Debit))
                    .Replace("{un_P}", App.Trans.Get(Properties.Settings.Default.un_Pressure))
                    .Replace("{un_H}", App.Trans.Get(Properties.Settings.Default.un_Head));
            }
        }

        /// <summary>
        /// True while fewer than maxConnections pipes are attached.
        /// </summary>
        public bool AvailableConnections() {
            return _pipes.Count < maxConnections;
        }
        /// <summary>
        /// Rejects null, this node itself, any node whose Type is in restrictedTypes, and any node
        /// already joined to this one by a pipe in either direction. The connection count is left
        /// to AvailableConnections.
        /// </summary>
        public bool CanConnect(Node n) {
            if (n == null) return false;
            bool f = true;
            if (n == this) f = false;
            if (restrictedTypes.Contains(n.Type)) f = false;
            if (f) {
                foreach (Pipe p in _pipes) {
                    if (p.Node1 == n || p.Node2 == n) {
                        f = false;
                        break;
                    }
                }
            }
            return f;
        }

        public List<Pipe> Pipes {
            get { return _pipes; }
            set {
                _pipes = value;
                RaisePropertyChanged("Pipes");
            }
        }

        /// <summary>
        /// Counts attached pipes whose End is this node and whose OutputNet equals this node's
        /// InputNet, so Direction matters. Two or more such inflows make the node a fusion point.
        /// </summary>
        public bool IsFusion {
            get {
                int c = 0;
                foreach (Pipe p in _pipes) {
                    if (p.OutputNet == InputNet && p.End == this) c++;
                }
                return (c >= 2);
            }
        }

        /// <summary>
        /// A node feeds net netId only when that net is its OutputNet and its Type is source,
        /// reductor or pump (Type 4 and up). Consumers and splitters never qualify.
        /// </summary>
        public bool IsSource(int netId) {
            if (OutputNet != netId) return false;
            if (Type == (int)NodeType.source) return true;
            if (Type >= (int)NodeType.reductor) return true;
            return false;
        }

        /// <summary>
        /// Every quantity follows one pattern: *_unk reads the unit key from settings, *_un
        /// translates it for display, *_val converts the raw field from or to that unit with Calc,
        /// and the bare property reads or writes the field directly.
        /// </summary>
        public string InputPressure_unk { get { return Properties.Settings.Default.un_Pressure; } }
        public string InputPressure_un { get { return App.Trans.Get(InputPressure_unk); } }
        public double InputPressure_val {
            get { return Calc.fromSI(_inputPressure, InputPressure_unk); }
            // Input head is derived from input pressure, and the base label shows Pin, so those
            // names are notified along with the pressure.
            set { _inputPressure = Calc.toSI(value, InputPressure_unk); RaisePropertyChanged("InputPressure_val"); RaisePropertyChanged("InputPressure"); RaisePropertyChanged("InputHead_val"); RaisePropertyChanged("InputHead"); RaisePropertyChanged("LabelText"); }
        }
        public double InputPressure {
            get { return _inputPressure; }
            set { _inputPressure = value; RaisePropertyChanged("InputPressure_val"); RaisePropertyChanged("InputPressure"); RaisePropertyChanged("InputHead_val"); RaisePropertyChanged("InputHead"); RaisePropertyChanged("LabelText"); }
        }

        public string OutputPressure_unk { get { return Properties.Settings.Default.un_Pressure; } }
        public string OutputPressure_un { get { return App.Trans.Get(OutputPressure_unk); } }
        public double OutputPressure_val {
            get { return Calc.fromSI(_outputPressure, OutputPressure_unk); }
            set { _outputPressure = Calc.toSI(value, OutputPressure_unk); RaisePropertyChanged("OutputPressure_val"); RaisePropertyChanged("OutputPressure"); RaisePropertyChanged("OutputHead_val"); RaisePropertyChanged("OutputHead"); RaisePropertyChanged("LabelText"); }
        }
        public double OutputPressure {
            get { return _outputPressure; }
            set { _outputPressure = value; RaisePropertyChanged("OutputPressure_val"); RaisePropertyChanged("OutputPressure"); RaisePropertyChanged("OutputHead_val"); RaisePropertyChanged("OutputHead"); RaisePropertyChanged("LabelText"); }
        }

        public string Min_InputPressure_unk { get { return Properties.Settings.Default.un_Pressure; } }
        public string Min_InputPressure_un { get { return App.Trans.Get(Min_InputPressure_unk); } }
        /// <summary>
        /// Limits are not on the base label template, so these setters do not notify LabelText.
        /// </summary>
        public double Min_InputPressure_val {
            get { return Calc.fromSI(_min_InputPressure, Min_InputPressure_unk); }
            set { _min_InputPressure = Calc.toSI(value, Min_InputPressure_unk); RaisePropertyChanged("Min_InputPressure_val"); RaisePropertyChanged("Min_InputPressure"); }
        }
        public double Min_InputPressure {
            get { return _min_InputPressure; }
            set { _min_InputPressure = value; RaisePropertyChanged("Min_InputPressure_val"); RaisePropertyChanged("Min_InputPressure"); }
        }

        public string Max_InputPressure_unk { get { return Properties.Settings.Default.un_Pressure; } }
        public string Max_InputPressure_un { get { return App.Trans.Get(Max_InputPressure_unk); } }
        public double Max_InputPressure_val {
            get { return Calc.fromSI(_max_InputPressure, Max_InputPressure_unk); }
            set { _max_InputPressure = Calc.toSI(value, Max_InputPressure_unk); RaisePropertyChanged("Max_InputPressure_val"); RaisePropertyChanged("Max_InputPressure"); }
        }
        public double Max_InputPressure {
            get { return _max_InputPressure; }
            set { _max_InputPressure = value; RaisePropertyChanged("Max_InputPressure_val"); RaisePropertyChanged("Max_InputPressure"); }
        }

        public string InputHead_unk { get { return Properties.Settings.Default.un_Head; } }
        public string InputHead_un { get { return App.Trans.Get(InputHead_unk); } }
        public double InputHead_val {
            get { return Calc.fromSI(InputHead, InputHead_unk); }
        }
        /// <summary>
        /// Converts input pressure to head with the density of the application's current Scheme.
        /// With no scheme loaded it returns 0 instead of failing.
        /// </summary>
        public double InputHead {
            get {
                Scheme sch = ((App)System.Windows.Application.Current).Scheme;
                if (sch == null) return 0;
                return Calc.Head(_inputPressure, sch.Density);
            }
        }

        public string OutputHead_unk { get { return Properties.Settings.Default.un_Head; } }
        public string OutputHead_un { get { return App.Trans.Get(OutputHead_unk); } }
        public double OutputHead_val {
            get { return Calc.fromSI(OutputHead, OutputHead_unk); }
        }
        public double OutputHead {
            get {
                Scheme sch = ((App)System.Windows.Application.Current).Scheme;
                if (sch == null) return 0;
                return Calc.Head(_outputPressure, sch.Density);
            }
        }

        public string Altitude_unk { get { return Properties.Settings.Default.un_Head; } }
        public string Altitude_un { get { return App.Trans.Get(Altitude_unk); } }
        public double Altitude_val {
            get { return Calc.fromSI(_altitude, Altitude_unk); }
            set { _altitude = Calc.toSI(value, Altitude_unk); RaisePropertyChanged("Altitude_val"); RaisePropertyChanged("Altitude"); RaisePropertyChanged("LabelText"); }
        }
        /// <summary>
        /// Altitude shares the head unit key. It reaches labels only through the {Z} placeholder,
        /// but LabelText is notified regardless.
        /// </summary>
        public double Altitude {
            get { return _altitude; }
            set { _altitude = value; RaisePropertyChanged("Altitude_val"); RaisePropertyChanged("Altitude"); RaisePropertyChanged("LabelText"); }
        }
    }
}
