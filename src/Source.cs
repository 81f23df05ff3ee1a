/*
 * Defines the source kind of node, which starts with a maximum debit of 500 and an output pressure
 * of 600000. Reset reapplies both values after the base reset. The maximum debit is stored in SI.
 * Max_Debit returns it raw, and Max_Debit_val converts it through Calc using the debit unit key
 * from settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
namespace Stokes
{
    public class Source : Node
    {
        #region Fields

        protected double _max_Debit;

        #endregion Fields



        #region Constructors

        public Source(Point Loc)
            : base()
        {
            _center = Loc;
            _center0 = _center;
            _type = (int)Node.NodeType.source;

            // restrictedTypes holds only the source type code, cast to int the same way as _type.
            restrictedTypes = new List<int>() { (int)(Node.NodeType.source) };

            CheckedFields = new List<string>() { "Debit" };

            _max_Debit = 500;
            _outputPressure = 600000;
        }

        public void Reset() {
            base.Reset();
            _max_Debit = 500;
            _outputPressure = 600000;
        }
        #endregion Constructors
        public string LabelTemplate
        {
            get
            {
                return Properties.Settings.Default.LabelSources;
            }
        }
        public String Max_Debit_unk { get { return Properties.Settings.Default.un_Debit; } }
        public String Max_Debit_un { get { return App.Trans.Get(Max_Debit_unk); }}
        public double Max_Debit_val
        {
            get
            {
                return Calc.fromSI(_max_Debit, Max_Debit_unk);
            }
            set
            {
                // The display-unit value is converted to SI before storage.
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
                // Both names are raised on every change, so either bound form stays in step.
                RaisePropertyChanged("Max_Debit_val");
                RaisePropertyChanged("Max_Debit");
            }
        }

    }
}
