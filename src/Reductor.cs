/*
 * Defines the reductor kind of node, which starts with a maximum debit of 500 and an output
 * pressure of 3000. Reset reapplies both values after the base reset. The maximum debit is stored
 * in SI units. Max_Debit exposes it directly, while Max_Debit_val converts it to and from the
 * debit unit named in settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Stokes
{
    public class Reductor : Node
    {
        #region Fields

        /// <summary>
        /// Maximum debit in SI units, shared by both Max_Debit properties.
        /// </summary>
        protected double _max_Debit;

        #endregion Fields



        #region Constructors

        public Reductor(Point Loc)
            : base()
        {
            _center = Loc;
            _center0 = _center;
            _type = (int)Node.NodeType.reductor;

            CheckedFields = new List<string>() { "Debit", "InputPressure" };

            _max_Debit = 500;
            _outputPressure = 3000;
        }

        public void Reset()
        {
            base.Reset();
            _max_Debit = 500;
            _outputPressure = 3000;
        }
        #endregion Constructors
        public string LabelTemplate
        {
            get
            {
                return Properties.Settings.Default.LabelReductors;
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
                // A value entered in the display unit is converted to SI before it is stored, so
                // _max_Debit never holds display units.
                _max_Debit = Calc.toSI(value, Max_Debit_unk);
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
                // Both names are raised so that views bound to either form of the maximum debit
                // update.
                RaisePropertyChanged("Max_Debit_val");
                RaisePropertyChanged("Max_Debit");
            }
        }

    }
}
