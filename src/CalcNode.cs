/*
 * Holds a calculation node's pressures, altitude and attached pipes, plus a map from object
 * property names to these field names.
 */
using System.Collections.Generic;

namespace Stokes {
	public class CalcNode : CalcObj {
		public byte Type = 255;
		public double Pin, Pout, Min_Pin, Max_Pin, Z;

		public static Dictionary<string, string> Obj2Calc = new() {
			{"Type", "Type"},
			{"Debit", "Q"},
			{"Qself", "Qself"},
			{"InputPressure", "Pin"},
			{"OutputPressure", "Pout"},
			{"Min_InputPressure", "Min_Pin"},
			{"Max_InputPressure", "Max_Pin"},
			{"Altitude", "Z"}
		};

		public static List<int> SourceTypes = new() { (int)Node.NodeType.source, (int)Node.NodeType.reductor, (int)Node.NodeType.pump };

		public List<CalcPipe> Pipes = new();
		public int index_Nodes = -1, index_CoreNodes = -1;

		public CalcNode() : base() { }

		/// <summary>
		/// Hides rather than overrides CalcObj.Clone, so the copy gets an empty pipe list and unset
		/// indices only when called through a CalcNode reference.
		/// </summary>
		public new object Clone() {
			CalcNode nObj = (CalcNode)MemberwiseClone();
			nObj.Pipes = new List<CalcPipe>();
			nObj.index_Nodes = -1;
			nObj.index_CoreNodes = -1;

			return nObj;
		}
	}
}
