/*
 * Defines the pump kind of node, which starts with a maximum debit of 500 and an output pressure
 * of 600000. Reset reapplies both values after the base reset. The maximum debit is kept in SI
 * units and exposed two ways: Max_Debit reads and writes the raw SI value, while Max_Debit_val
 * converts through Calc using the debit unit key taken from settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Stokes
{
    public class Pump : Node
    {
        
    #region Fields

        /// <summary>
        /// Maximum debit held in SI units. Conversion happens only inside Max_Debit_val.
        /// </summary>
        protected double _max_Debit;

    #endregion Fields


    #region Constructors

        public Pump(Point Loc)
            : base()
        {
            _center = Loc;
            _center0 = _center;
            _type = (int)Node.NodeType.pump;

            CheckedFields = new List<string>() { "Debit", "InputPressure" };

            _max_Debit = 500;
            _outputPressure = 600000;
        }
        public void Reset()
        {
            base.Reset();
            _max_Debit = 500;
            _outputPressure = 600000;
        }
    #endregion Constructors
        public string LabelTemplate
        {
            get
            {
                return Properties.Settings.Default.LabelPumps;
            }
        }
        public String Max_Debit_unk { get { return Properties.Settings.Default.un_Debit; } }
        public String Max_Debit_un { get { return App.Trans.Get(Max_Debit_unk); } }
        public double Max_Debit_val
        {
            get
            {
                return Calc.fromSI(_max_Debit, Max_Debit_unk);
            }
            set
            {
                _max_Debit = Calc.toSI(value, Max_Debit_unk);
                // Either setter raises both property names, so bindings to the SI value and to the
                // display value refresh together.
                RaisePropertyChanged("Max_Debit_val");
                RaisePropertyChanged("Max_Debit");
            }
        }
        public double Max_Debit
        {
            get
            {
                return _max_Debit;
            }
            set
            {
                _max_Debit = value;
                RaisePropertyChanged("Max_Debit_val");
                RaisePropertyChanged("Max_Debit");
            }
        }
    }
}
