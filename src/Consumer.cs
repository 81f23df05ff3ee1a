/*
 * Defines the consumer kind of node. The constructor places it at a given point, tags it with the
 * consumer type code and sets _qself to 5e-3. Reset restores that value after the base reset has
 * run.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Stokes
{
    public class Consumer : Node
    {
        #region Constructors

        public Consumer(Point Loc)
            : base()
        {
            _center = Loc;
            _center0 = _center;
            _type = (int)Node.NodeType.consumer;

            CheckedFields = new List<string>() { "InputPressure" };

            _qself = 5e-3;
        }
        public void Reset() {
            base.Reset();
            _qself = 5e-3;
        }
        #endregion Constructors
        public string LabelTemplate
        {
            get
            {
                return Properties.Settings.Default.LabelConsumers;
            }
        }
    }
}
