/*
 * Holds a pipe's geometry, flow, speed and pressure-loss values between a start and an end node,
 * with a property-name map like the node's.
 */
using System.Collections.Generic;

namespace Stokes {
	public class CalcPipe : CalcObj {
		public double L, D, n, V, Max_V, Re, Lambda, PlossL, PlossH, prevQ, prevP;

		public static Dictionary<string, string> Obj2Calc = new() {
			{"LengthEff", "L"},
			{"Diameter", "D"},
			{"Roughness", "n"},
			{"Max_Speed", "Max_V"},
			{"PressureLossL", "PlossL"},
			{"PressureLossH", "PlossH"}
		};

		public CalcNode Start, End, prevStart;

		public int index_Pipes = -1, index_CorePipes = -1;
		
		public CalcPipe() : base() { }

		public double r=0, rf=0, rv=0;
		public double Ploss => PlossL + PlossH;

		/// <summary>
		/// The copy is detached from both nodes and from any net index lists; as with CalcNode,
		/// this applies only through a CalcPipe reference.
		/// </summary>
		public new object Clone() {
			CalcPipe nObj = (CalcPipe)MemberwiseClone();
			nObj.Start = null;
			nObj.End = null;
			nObj.prevStart = null;
			nObj.index_Pipes = -1;
			nObj.index_CorePipes = -1;

			return nObj;
		}

		public void ChangeDirection() {
			CalcNode temp = Start;
			Start = End;
			End = temp;
		}
	}
}
