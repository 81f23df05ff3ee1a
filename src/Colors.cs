using System.Collections.Generic;

namespace Stokes
{
    /// <summary>
    /// A colour an object can be given; Bg is its fill as a WPF colour string.
    /// </summary>
    public class Color
    {
        public string Bg { get; }

        public Color(string bg)
        {
            Bg = bg;
        }

        public override string ToString()
        {
            return Bg;
        }
    }

    /// <summary>
    /// The palette by the ids Obj.Color holds: 1 is a node's default, 3 a pipe's.
    /// </summary>
    public static class Colors
    {
        public static Dictionary<int, Color> All = new Dictionary<int, Color>
        {
            { 1, new Color("#FFFFFFFF") },
            { 2, new Color("#FFFFE680") },
            { 3, new Color("#FF000000") },
            { 4, new Color("#FFE03C31") },
            { 5, new Color("#FF3CA03C") },
            { 6, new Color("#FF3C6EDC") },
            { 7, new Color("#FF969696") }
        };
    }
}
