using System;
using System.Collections.Generic;

namespace Stokes
{
    /// <summary>
    /// Contents of a .stks file, written and read with BinaryFormatter. Nodes and pipes are kept
    /// as in UndoScheme: one dictionary of property values per object, with a pipe's Node1 and
    /// Node2 as positions in Nodes.
    /// </summary>
    [Serializable]
    public class Save
    {
        public List<Dictionary<string, string>> Nodes = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Pipes = new List<Dictionary<string, string>>();
        public double Viscosity, Density;
        public int Eq_Lambda, Eq_Air, Width, Height;
        public double ScaleX, ScaleY;
        /// <summary>The background image encoded as PNG, null when there is none.</summary>
        public byte[] BgImage;
        public bool BgVisible;
    }
}
