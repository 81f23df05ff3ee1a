/*
 * Defines the splitter kind of node. The constructor places it at a given point, tags it with the
 * splitter type code and lists only InputPressure in CheckedFields. Output pressure is set to 0 at
 * construction and again in Reset after the base reset.
 */
using System.Collections.Generic;
using System.Drawing;
namespace Stokes
{
    public class Splitter : Node
    {
        #region Constructors

        public Splitter(Point Loc)
            : base()
        {
            _center = Loc;
            _center0 = _center;
            _type = (int)Node.NodeType.splitter;

            CheckedFields = new List<string>() { "InputPressure" };

            _outputPressure = 0;
        }
        public void Reset()
        {
            base.Reset();
            _outputPressure = 0;
        }
        #endregion Constructors
        public string LabelTemplate
        {
            get
            {
                return Properties.Settings.Default.LabelSplitters;
            }
        }
    }
}
