// STUB placeholder: replaced by the real implementation.
using System;
using System.Collections.Generic;
namespace Stokes
{
    public static class Calc
    {
        public const double Pvacuum = -101325;
        public static double toAbs(double p) { throw new NotImplementedException(); }
        public static bool isGas(double density) { throw new NotImplementedException(); }
        public static double fromSI(double v, string unitKey) { throw new NotImplementedException(); }
        public static double toSI(double v, string unitKey) { throw new NotImplementedException(); }
        public static double Head(double p, double density) { throw new NotImplementedException(); }
        public static double Re(double Q, double D, double viscosity) { throw new NotImplementedException(); }
        public static double Lambda(double Q, double D, double viscosity, double roughness, int eqLambda) { throw new NotImplementedException(); }
        public static double Speed(double Q, double D, double p, double density) { throw new NotImplementedException(); }
        public static double AvgPressure(double p1, double p2, double density) { throw new NotImplementedException(); }
        public static double PressureLossL(double p1, double L, double D, double Q, double density, double viscosity, double roughness, int eqLambda) { throw new NotImplementedException(); }
        public static double PressureLossH(double z1, double z2, double density, double pAvg, int eqAir) { throw new NotImplementedException(); }
        public static double MinDiameterP(double Q, double L, double p1, double p2, double density, double viscosity, double roughness) { throw new NotImplementedException(); }
        public static double[] DnormList = new double[0];
        public static double DnormCeil(double d, IList<double> list = null) { throw new NotImplementedException(); }
        public static double DnormUp(double d, IList<double> list = null) { throw new NotImplementedException(); }
        public static double DnormDown(double d, IList<double> list = null) { throw new NotImplementedException(); }
    }
}
