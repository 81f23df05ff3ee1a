/*
 * Models a pipe between two nodes. It holds the link's geometry: an auto-length option, a
 * direction arrow and a label placed near the midpoint. It also holds the hydraulic data: length,
 * length coefficient, diameter, roughness, speed limit and two stored pressure-loss parts. The
 * constructor appends the pipe to both nodes' Pipes lists, and a node calls RaisePipeLocChange
 * when its center changes, which rebuilds the arrow and notifies bindings. Direction decides which
 * endpoint is Start and which is End, and the arrow, Speed and Node.IsFusion all read that
 * orientation. Speed, Re, Lambda, PressureLoss and HeadLoss are computed on each read from _debit
 * and the current Scheme's fluid properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;

namespace Stokes {
    public class Pipe : Obj {
        protected Node _node1;
        protected Node _node2;
        /// <summary>
        /// True means Start is Node1 and End is Node2. False swaps the two roles without touching
        /// the node fields.
        /// </summary>
        protected bool _direction = true;
        /// <summary>
        /// Arrow coordinates: E is the tip on the line, and 1S and 2S are the free ends of its two
        /// barbs. RecalcArrs fills them, and Int32.MinValue marks them undefined.
        /// </summary>
        protected double _arr1SX, _arr1SY, _arr2SX, _arr2SY, _arrEX, _arrEY;
        /// <summary>
        /// _arrL is the barb length, _arrPos the fraction of the segment by which the tip sits back
        /// from End, and _arrAngle the half-opening of the arrowhead, 22.5 degrees.
        /// </summary>
        protected double _arrL = 10, _arrPos = 0.0666, _arrAngle = Math.PI / 8;
        protected int _autolength = 0;
        /// <summary>
        /// _length is the entered length. The hydraulic length is LengthEff, which is _length times
        /// _lengthCoeff.
        /// </summary>
        protected double _length, _lengthCoeff = 1;
        public double _diameter;
        protected double _roughness;
        protected double _max_Speed;
        /// <summary>
        /// Two loss parts stored separately. PressureLoss is their sum, and HeadLoss converts that
        /// sum to head.
        /// </summary>
        public double _pressureLossL, _pressureLossH;

        /// <summary>
        /// Both nodes must be non-null because the pipe appends itself to their Pipes lists. The
        /// node fields are written directly, so the Node1-versus-Node2 check in the setters does
        /// not run here. Arrow coordinates stay at zero until RecalcArrs first runs.
        /// </summary>
        public Pipe(Node node1, Node node2) {
            _type = 100;
            _color = 3;
            _node1 = node1;
            _node2 = node2;
            _node1.Pipes.Add(this);
            _node2.Pipes.Add(this);
            CheckedFields = new List<string>() { "Speed" };

            // Значения по умолчанию
            _length = 100;
            _diameter = 0.05;
            _roughness = 0.1 / 1000;
            _max_Speed = 25;
        }

        /// <summary>
        /// Restores the constructor defaults, clears both node references and marks the arrow
        /// coordinates undefined. The former nodes' Pipes lists are left unchanged.
        /// </summary>
        public void Reset() {
            base.Reset();
            _color = 3;
            _node1 = null;
            _node2 = null;
            _direction = true;
            _autolength = 0;
            _length = 100;
            _lengthCoeff = 1;
            _diameter = 0.05;
            _roughness = 0.1 / 1000;
            _max_Speed = 25;
            _pressureLossL = 0;
            _pressureLossH = 0;
            _arrEX = _arrEY = _arr1SX = _arr1SY = _arr2SX = _arr2SY = Int32.MinValue;
        }

        /// <summary>
        /// Returns a length without storing it. Mode 0 or less returns the stored _length. Mode 1
        /// measures the planar distance with X and Y scaled separately, and mode 2 and up also adds
        /// the unscaled altitude difference. With centers (0,0) and (30,40), both scales 1 and
        /// altitudes differing by 120, mode 1 gives 50 and mode 2 gives sqrt(2500 + 14400) = 130.
        /// Both nodes must be set, since their coordinates are read without a null check.
        /// </summary>
        public double CalcAutoLength(double scaleX, double scaleY, Int32 mode = 2) {
            if (mode <= 0) return _length;
            double dx = Node1.X - Node2.X;
            double dy = Node1.Y - Node2.Y;
            double dz = mode >= 2 ? Node1.Altitude - Node2.Altitude : 0;
            return Math.Sqrt(Math.Pow(dx * scaleX, 2) + Math.Pow(dy * scaleY, 2) + Math.Pow(dz, 2));
        }

        public Node Node1 {
            get { return _node1; }
            // Rejects the node already at the other end but allows null. Afterwards, Start or End
            // is notified only when the new Node1 now holds that role.
            set {
                if (_node2 == value && value != null) throw new Exception("Pipe.Node1 can't be equals Pipe.Node2.");
                _node1 = value;
                RaisePropertyChanged("Node1");
                if (_node1 == Start) {
                    RaisePropertyChanged("Start");
                }
                if (_node1 == End) {
                    RaisePropertyChanged("End");
                }
            }
        }

        public Node Node2 {
            get { return _node2; }
            set {
                if (_node1 == value && value != null) throw new Exception("Pipe.Node2 can't be equals Pipe.Node1.");
                _node2 = value;
                RaisePropertyChanged("Node2");
                if (_node2 == Start) {
                    RaisePropertyChanged("Start");
                }
                if (_node2 == End) {
                    RaisePropertyChanged("End");
                }
            }
        }

        /// <summary>
        /// Flipping swaps Start and End, so the arrow is rebuilt and every arrow coordinate is
        /// announced again.
        /// </summary>
        public bool Direction {
            get { return _direction; }
            set {
                _direction = value;
                RaisePropertyChanged("Start");
                RaisePropertyChanged("End");
                RecalcArrs();
                RaisePropertyChanged("ArrEX");
                RaisePropertyChanged("ArrEY");
                RaisePropertyChanged("Arr1SX");
                RaisePropertyChanged("Arr1SY");
                RaisePropertyChanged("Arr2SX");
                RaisePropertyChanged("Arr2SY");
            }
        } //true

        /// <summary>
        /// Null whenever either endpoint is missing, even if the other is set.
        /// </summary>
        public Node Start {
            get {
                if (_node1 == null || _node2 == null) return null;
                if (!_direction) return _node2;
                return _node1;
            }
            set {
                // Start maps to Node1 when Direction is true and to Node2 otherwise, so the check
                // compares against whichever field currently serves as End.
                if ((_direction ? _node2 : _node1) == value && value != null) throw new Exception("Pipe.Start can't be equals Pipe.End.");
                if (_direction) {
                    _node1 = value;
                    RaisePropertyChanged("Node1");
                } else {
                    _node2 = value;
                    RaisePropertyChanged("Node2");
                }
                RaisePropertyChanged("Start");
            }
        }

        public Node End {
            get {
                if (_node1 == null || _node2 == null) return null;
                if (!_direction) return _node1;
                return _node2;
            }
            set {
                if ((_direction ? _node1 : _node2) == value && value != null) throw new Exception("Pipe.End can't be equals Pipe.Start.");
                if (_direction) {
                    _node2 = value;
                    RaisePropertyChanged("Node2");
                } else {
                    _node1 = value;
                    RaisePropertyChanged("Node1");
                }
                RaisePropertyChanged("End");
            }
        }

        public int X { get; set; }
        public int Y { get; set; }

        public double Arr1SX { get { return _arr1SX; } }
        public double Arr1SY { get { return _arr1SY; } }
        public double Arr2SX { get { return _arr2SX; } }
        public double Arr2SY { get { return _arr2SY; } }
        public double ArrEX { get { return _arrEX; } }
        public double ArrEY { get { return _arrEY; } }
        /// <summary>
        /// Places the arrow tip on the segment, _arrPos of the way back from End toward Start, then
        /// finds the angle of the line from Start to the tip. Asin alone covers only -90 to 90
        /// degrees, so for a leftward line beta is mirrored to PI minus beta. Barbs run _arrL back
        /// from the tip at beta minus and plus _arrAngle. For Start (0,0) and End (100,0): tip
        /// (93.34, 0), beta 0, barbs (84.10, 3.83) and (84.10, -3.83). If both centers coincide,
        /// len is 0 and the results are NaN.
        /// </summary>
        public void RecalcArrs() {
            if (_node1 == null || _node2 == null) {
                _arrEX = _arrEY = _arr1SX = _arr1SY = _arr2SX = _arr2SY = Int32.MinValue;
                return;
            }
            _arrEX = End.Center.X - _arrPos * (End.Center.X - Start.Center.X);
            _arrEY = End.Center.Y - _arrPos * (End.Center.Y - Start.Center.Y);

            double bDX = _arrEX - Start.Center.X;
            double bDY = _arrEY - Start.Center.Y;
            double len = Math.Sqrt(Math.Pow(bDX, 2) + Math.Pow(bDY, 2));
            double beta = Math.Asin(bDY / len);
            if (bDX < 0) beta = Math.PI - beta; //для второй и третьей четверти

            beta -= _arrAngle; //поворачиваем стрелку
            _arr1SX = _arrEX - _arrL * Math.Cos(beta);
            _arr1SY = _arrEY - _arrL * Math.Sin(beta);

            // Adds twice the half-angle because beta was already turned by minus _arrAngle for the
            // first barb.
            beta += 2 * _arrAngle;
            _arr2SX = _arrEX - _arrL * Math.Cos(beta);
            _arr2SY = _arrEY - _arrL * Math.Sin(beta);
        }

        /// <summary>
        /// The label anchor is the midpoint shifted 15 units left and up. Math.Round rounds halves
        /// to even, so X values 10 and 21 give 15.5 - 15 = 0.5, which becomes 0.
        /// </summary>
        public int LabelX { get { if (_node1 == null || _node2 == null) return 0; return (int)Math.Round((Node1.X + Node2.X) / 2.0 - 15); } }
        public int LabelY { get { if (_node1 == null || _node2 == null) return 0; return (int)Math.Round((Node1.Y + Node2.Y) / 2.0 - 15); } }

        /// <summary>
        /// Fills the settings template LabelPipes. The name gets two trailing spaces only when it
        /// is non-empty, so an unnamed pipe leaves no gap. Most numbers round to two decimals,
        /// roughness and lambda to four, k to one and Re to none, and then g6 caps them at six
        /// significant digits. For example, Re 2345.6 shows as 2346.
        /// </summary>
        public string LabelText {
            get {
                return Properties.Settings.Default.LabelPipes.Replace("\\n", "\n")
                    .Replace("{id}", IdT).Replace("{name}", Name.Length > 0 ? Name + "  " : "")
                    .Replace("{L}", string.Format("{0:g6}", Math.Round(Length_val, 2)))
                    .Replace("{Lcalc}", string.Format("{0:g6}", Math.Round(LengthEff_val, 2)))
                    .Replace("{D}", string.Format("{0:g6}", Math.Round(Diameter_val, 2)))
                    .Replace("{Q}", string.Format("{0:g6}", Math.Round(Debit_val, 2)))
                    .Replace("{V}", string.Format("{0:g6}", Math.Round(Speed_val, 2)))
                    .Replace("{Vmax}", string.Format("{0:g6}", Math.Round(Max_Speed_val, 2)))
                    .Replace("{n}", string.Format("{0:g6}", Math.Round(Roughness_val, 4)))
                    .Replace("{k}", string.Format("{0:g6}", Math.Round(LengthCoeff, 1)))
                    .Replace("{Re}", string.Format("{0:g6}", Math.Round(Re, 0)))
                    .Replace("{lambda}", string.Format("{0:g6}", Math.Round(Lambda_val, 4)))
                    .Replace("{dP}", string.Format("{0:g6}", Math.Round(PressureLoss_val, 2)))
                    .Replace("{dPL}", string.Format("{0:g6}", Math.Round(PressureLossL_val, 2)))
                    .Replace("{dPZ}", string.Format("{0:g6}", Math.Round(PressureLossH_val, 2)))
                    .Replace("{dH}", string.Format("{0:g6}", Math.Round(HeadLoss_val, 2)))
                    .Replace("{un_Q}", App.Trans.Get(Properties.Settings.Default.un_Debit))
                    .Replace("{un_P}", App.Trans.Get(Properties.Settings.Default.un_Pressure))
                    .Replace("{un_H}", App.Trans.Get(Properties.Settings.Default.un_Head))
                    .Replace("{un_L}", App.Trans.Get(Properties.Settings.Default.un_Length))
                    .Replace("{un_D}", App.Trans.Get(Properties.Settings.Default.un_Diameter))
                    .Replace("{un_n}", App.Trans.Get(Properties.Settings.Default.un_Roughness))
                    .Replace("{un_V}", App.Trans.Get(Properties.Settings.Default.un_Speed));
            }
        }

        /// <summary>
        /// Orders the endpoints by X so the angle is measured from the left one, and Atan of the
        /// slope keeps it within -90 to 90 degrees. For (0,0) and (100,100) the slope is 1 and the
        /// angle is 45. Equal X values divide by zero in doubles, giving plus or minus 90, or NaN
        /// when the points coincide.
        /// </summary>
        public double LabelAngle {
            get {
                if (_node1 == null || _node2 == null) return 0;
                double a1x = Node1.X < Node2.X ? Node1.X : Node2.X;
                double a1y = Node1.X < Node2.X ? Node1.Y : Node2.Y;
                double a2x = Node1.X >= Node2.X ? Node1.X : Node2.X;
                return Math.Atan(((Node1.X >= Node2.X ? Node1.Y : Node2.Y) - a1y) / (a2x - a1x)) * 180 / Math.PI;
            }
        } //в градусах

        /// <summary>
        /// Called by Node for each attached pipe after the node's center changes. It refreshes
        /// label placement, then rebuilds the arrow before announcing the new arrow coordinates.
        /// </summary>
        public void RaisePipeLocChange() {
            RaisePropertyChanged("LabelX");
            RaisePropertyChanged("LabelY");
            RaisePropertyChanged("LabelAngle");

            RecalcArrs();
            RaisePropertyChanged("ArrEX");
            RaisePropertyChanged("ArrEY");
            RaisePropertyChanged("Arr1SX");
            RaisePropertyChanged("Arr1SY");
            RaisePropertyChanged("Arr2SX");
            RaisePropertyChanged("Arr2SY");
        }

        /// <summary>
        /// Translation keys, each looked up as params_ plus the key. Their index order sets the
        /// mode numbers used by the two dictionaries below.
        /// </summary>
        protected static List<string> autolength_keys = new List<string>() { "do_not_change", "fix", "auto_xy", "auto_xyz" };

        /// <summary>
        /// Plain storage with no change notification. CalcAutoLength takes its mode as an argument
        /// instead of reading this.
        /// </summary>
        public int Autolength {
            get { return _autolength; }
            set { _autolength = value; }
        }

        /// <summary>
        /// Builds a fresh translated map on every read. It skips do_not_change and shifts indexes
        /// down by one, giving 0 fix, 1 auto_xy and 2 auto_xyz, in line with CalcAutoLength's modes
        /// 0, 1, and 2 and up.
        /// </summary>
        public static Dictionary<int, string> Autolength_dic {
            get {
                Dictionary<int, string> l1 = new Dictionary<int, string>();
                for (int i = 1; i < autolength_keys.Count; i++) {
                    string s = App.Trans.Get("params_" + autolength_keys[i]);
                    l1.Add(i - 1, s);
                }
                return l1;
            }
        }

        /// <summary>
        /// Like Autolength_dic but keeps do_not_change, which lands at key -1, so the keys run from
        /// -1 to 2.
        /// </summary>
        public static Dictionary<int, string> Autolength_dic1 {
            get {
                Dictionary<int, string> l1 = new Dictionary<int, string>();
                for (int i = 0; i < autolength_keys.Count; i++) {
                    string s = App.Trans.Get("params_" + autolength_keys[i]);
                    l1.Add(i - 1, s);
                }
                return l1;
            }
        }

        /// <summary>
        /// Length, coefficient, diameter, roughness, speed limit and the loss parts all use Node's
        /// unit pattern: *_unk is the settings unit key, *_un its translation, *_val the converted
        /// value, and the bare name the raw field.
        /// </summary>
        public string Length_unk { get { return Properties.Settings.Default.un_Length; } }
        public string Length_un { get { return App.Trans.Get(Length_unk); } }
        public double Length_val {
            get { return Calc.fromSI(_length, Length_unk); }
            set {
                // LengthEff depends on _length, so its names are notified as well.
                _length = Calc.toSI(value, Length_unk);
                RaisePropertyChanged("Length_val");
                RaisePropertyChanged("Length");
                RaisePropertyChanged("LengthEff_val");
                RaisePropertyChanged("LengthEff");
            }
        }
        public double Length {
            get { return _length; }
            set {
                _length = value;
                RaisePropertyChanged("Length_val");
                RaisePropertyChanged("Length");
                RaisePropertyChanged("LengthEff_val");
                RaisePropertyChanged("LengthEff");
            }
        }

        public string LengthCoeff_unk { get { return ""; } }
        public string LengthCoeff_un { get { return ""; } }
        public double LengthCoeff_val {
            get { return Calc.fromSI(_lengthCoeff, LengthCoeff_unk); }
            set {
                _lengthCoeff = Calc.toSI(value, LengthCoeff_unk);
                RaisePropertyChanged("LengthCoeff_val");
                RaisePropertyChanged("LengthCoeff");
                RaisePropertyChanged("LengthEff_val");
                RaisePropertyChanged("LengthEff");
            }
        }
        public double LengthCoeff {
            get { return _lengthCoeff; }
            set {
                _lengthCoeff = value;
                RaisePropertyChanged("LengthCoeff_val");
                RaisePropertyChanged("LengthCoeff");
                RaisePropertyChanged("LengthEff_val");
                RaisePropertyChanged("LengthEff");
            }
        }

        public string LengthEff_unk { get { return Properties.Settings.Default.un_Length; } }
        public string LengthEff_un { get { return App.Trans.Get(LengthEff_unk); } }
        public double LengthEff_val {
            get { return Calc.fromSI(LengthEff, LengthEff_unk); }
        }
        /// <summary>
        /// Hydraulic length: a stored length of 100 with coefficient 1.2 gives 120. Only the Length
        /// and LengthCoeff setters notify it.
        /// </summary>
        public double LengthEff {
            get { return _length * _lengthCoeff; }
        }

        public string Diameter_unk { get { return Properties.Settings.Default.un_Diameter; } }
        public string Diameter_un { get { return App.Trans.Get(Diameter_unk); } }
        public double Diameter_val {
            get { return Calc.fromSI(_diameter, Diameter_unk); }
            set {
                _diameter = Calc.toSI(value, Diameter_unk);
                RaisePropertyChanged("Diameter_val");
                RaisePropertyChanged("Diameter");
            }
        }
        public double Diameter {
            get { return _diameter; }
            set {
                _diameter = value;
                RaisePropertyChanged("Diameter_val");
                RaisePropertyChanged("Diameter");
            }
        }

        public string Roughness_unk { get { return Properties.Settings.Default.un_Roughness; } }
        public string Roughness_un { get { return App.Trans.Get(Roughness_unk); } }
        public double Roughness_val {
            get { return Calc.fromSI(_roughness, Roughness_unk); }
            set {
                _roughness = Calc.toSI(value, Roughness_unk);
                RaisePropertyChanged("Roughness_val");
                RaisePropertyChanged("Roughness");
            }
        }
        public double Roughness {
            get { return _roughness; }
            set {
                _roughness = value;
                RaisePropertyChanged("Roughness_val");
                RaisePropertyChanged("Roughness");
            }
        }

        public string Speed_unk { get { return Properties.Settings.Default.un_Speed; } }
        public string Speed_un { get { return App.Trans.Get(Speed_unk); } }
        public double Speed_val {
            get { return Calc.fromSI(Speed, Speed_unk); }
        }
        /// <summary>
        /// Returns 0 when an endpoint is missing, and Double.MaxValue when the diameter is zero or
        /// negative, before any division. Otherwise it passes _debit, the diameter, the End node's
        /// input pressure and the scheme density to Calc.Speed, so reversing Direction changes
        /// which node's pressure is used.
        /// </summary>
        public double Speed {
            get {
                if (_node1 == null || _node2 == null) return 0;
                if (_diameter <= 0) return Double.MaxValue;
                double ro = MainWindow.context.Scheme.Density;
                return Calc.Speed(_debit, _diameter, End.InputPressure, ro);
            }
        }

        public string Max_Speed_unk { get { return Properties.Settings.Default.un_Speed; } }
        public string Max_Speed_un { get { return App.Trans.Get(Max_Speed_unk); } }
        public double Max_Speed_val {
            get { return Calc.fromSI(_max_Speed, Max_Speed_unk); }
            set {
                _max_Speed = Calc.toSI(value, Max_Speed_unk);
                RaisePropertyChanged("Max_Speed_val");
                RaisePropertyChanged("Max_Speed");
            }
        }
        public double Max_Speed {
            get { return _max_Speed; }
            set {
                _max_Speed = value;
                RaisePropertyChanged("Max_Speed_val");
                RaisePropertyChanged("Max_Speed");
            }
        }

        public string Re_un { get { return ""; } }
        public double Re_val {
            get { return Re; }
        }
        /// <summary>
        /// Recomputed on each read from _debit, the diameter and the current scheme's viscosity;
        /// nothing is cached.
        /// </summary>
        public double Re {
            get { return Calc.Re(_debit, _diameter, ((App)App.Current).Scheme.Viscosity); }
        }

        public string Lambda_un { get { return ""; } }
        public double Lambda_val{ get { return Lambda; } }
        /// <summary>
        /// Also reads roughness and the scheme's Eq_Lambda, so changing the chosen equation changes
        /// the result on the next read.
        /// </summary>
        public double Lambda{ 
            get { return Calc.Lambda(_debit, _diameter, ((App)App.Current).Scheme.Viscosity, _roughness, ((App)App.Current).Scheme.Eq_Lambda); }
        }

        public string PressureLossL_unk { get { return Properties.Settings.Default.un_Pressure; } }
        public string PressureLossL_un { get { return App.Trans.Get(PressureLossL_unk); } }
        /// <summary>
        /// PressureLoss and HeadLoss are built from this part, so their names are notified along
        /// with it.
        /// </summary>
        public double PressureLossL_val {
            get { return Calc.fromSI(_pressureLossL, PressureLossL_unk); }
            set {
                _pressureLossL = Calc.toSI(value, PressureLossL_unk);
                RaisePropertyChanged("PressureLossL_val");
                RaisePropertyChanged("PressureLoss_val");
                RaisePropertyChanged("PressureLossL");
                RaisePropertyChanged("PressureLoss");
                RaisePropertyChanged("HeadLoss_val");
                RaisePropertyChanged("HeadLoss");
            }
        }
        public double PressureLossL {
            get { return _pressureLossL; }
            set {
                _pressureLossL = value;
                RaisePropertyChanged("PressureLossL_val");
                RaisePropertyChanged("PressureLoss_val");
                RaisePropertyChanged("PressureLossL");
                RaisePropertyChanged("PressureLoss");
                RaisePropertyChanged("HeadLoss_val");
                RaisePropertyChanged("HeadLoss");
            }
        }

        public string PressureLossH_unk { get { return Properties.Settings.Default.un_Pressure; } }
        public string PressureLossH_un { get { return App.Trans.Get(PressureLossH_unk); } }
        public double PressureLossH_val {
            get { return Calc.fromSI(_pressureLossH, PressureLossH_unk); }
            set {
                _pressureLossH = Calc.toSI(value, PressureLossH_unk);
                RaisePropertyChanged("PressureLossH_val");
                RaisePropertyChanged("PressureLoss_val");
                RaisePropertyChanged("PressureLossH");
                RaisePropertyChanged("PressureLoss");
                RaisePropertyChanged("HeadLoss_val");
                RaisePropertyChanged("HeadLoss");
            }
        }
        public double PressureLossH {
            get { return _pressureLossH; }
            set {
                _pressureLossH = value;
                RaisePropertyChanged("PressureLossH_val");
                RaisePropertyChanged("PressureLoss_val");
                RaisePropertyChanged("PressureLossH");
                RaisePropertyChanged("PressureLoss");
                RaisePropertyChanged("HeadLoss_val");
                RaisePropertyChanged("HeadLoss");
            }
        }

        public string PressureLoss_unk { get { return Properties.Settings.Default.un_Pressure; } }
        public string PressureLoss_un { get { return App.Trans.Get(PressureLoss_unk); } }
        public double PressureLoss_val {
            get { return Calc.fromSI(PressureLoss, PressureLoss_unk); }
        }
        /// <summary>
        /// Total loss: an L part of 1500 and an H part of 500 give 2000, in the raw units of the
        /// stored fields.
        /// </summary>
        public double PressureLoss {
            get { return _pressureLossL + _pressureLossH; }
        }

        public string HeadLoss_unk { get { return Properties.Settings.Default.un_Head; } }
        public string HeadLoss_un { get { return App.Trans.Get(HeadLoss_unk); } }
        public double HeadLoss_val {
            get { return Calc.fromSI(HeadLoss, HeadLoss_unk); }
        }
        /// <summary>
        /// Converts the total loss to head with the current scheme's density. Returns 0 when no
        /// scheme is loaded.
        /// </summary>
        public double HeadLoss {
            get {
                Scheme sch = ((App)Application.Current).Scheme;
                if (sch == null) return 0;
                return Calc.Head(PressureLoss, sch.Density);
            }
        }
    }
}
