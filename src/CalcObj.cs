/*
 * Base for calculation nodes and pipes: identifiers, net and level indices, flows, and a shallow
 * member copy.
 */
using System;
using System.Collections.Generic;

namespace Stokes {
	public class CalcObj : ICloneable {
		public int Orig = -1, Id = -1, Level = -1, NetIn = -1, NetOut = -1, NetLevel = -1;

		public static Dictionary<string, string> Obj2Calc = new();

		public double Q, Qself;

		public CalcObj() { }

		public object Clone() {
			return MemberwiseClone();
		}
	}
}
