using System;
using System.Collections.Generic;

namespace Stokes
{
    /// <summary>
    /// Hydraulics of one pipe and the unit conversions. Pressures are gauge Pa, other values SI;
    /// for a gas, flows are at standard conditions.
    /// </summary>
    public static class Calc
    {
        /// <summary>
        /// Absolute zero as a gauge pressure.
        /// </summary>
        public const double Pvacuum = -101325;

        const double P0 = 101325;
        const double G = 9.81;
        /// <summary>
        /// Air density at standard conditions (0 °C, 101325 Pa), like the gas densities.
        /// </summary>
        const double RhoAir = 1.293;

        /// <summary>
        /// Factors to SI of the unit keys; a key not listed has factor 1.
        /// </summary>
        static Dictionary<string, double> factors = new Dictionary<string, double>()
        {
            { "un_m", 1 }, { "un_km", 1000 }, { "un_cm", 0.01 }, { "un_mm", 0.001 },
            { "un_m_s", 1 }, { "un_km_h", 1 / 3.6 },
            { "un_m3_h", 1.0 / 3600 }, { "un_m3_min", 1.0 / 60 }, { "un_m3_s", 1 },
            { "un_l_s", 0.001 }, { "un_l_min", 0.001 / 60 }, { "un_l_h", 0.001 / 3600 },
            { "un_pa", 1 }, { "un_kpa", 1000 }, { "un_mpa", 1e6 }, { "un_bar", 1e5 }, { "un_atm", 101325 }, { "un_kgf_cm2", 98066.5 },
            { "un_kg_m3", 1 }, { "un_g_cm3", 1000 },
            { "un_m2_s", 1 }, { "un_cm2_s", 1e-4 }, { "un_mm2_s", 1e-6 }
        };

        public static double toAbs(double p)
        {
            return p + P0;
        }

        public static bool isGas(double density)
        {
            return density < 100;
        }

        public static double fromSI(double v, string unitKey)
        {
            return v / Factor(unitKey);
        }

        public static double toSI(double v, string unitKey)
        {
            return v * Factor(unitKey);
        }

        static double Factor(string unitKey)
        {
            double f;
            return factors.TryGetValue(unitKey, out f) ? f : 1;
        }

        public static double Head(double p, double density)
        {
            return p / (density * G);
        }

        public static double Re(double Q, double D, double viscosity)
        {
            return 4 * Q / (Math.PI * D * viscosity);
        }

        /// <summary>
        /// Friction factor: 64/Re below Re 2000, above it by eqLambda: 0 Altshul, 1 Colebrook-White,
        /// 2 Shifrinson.
        /// </summary>
        public static double Lambda(double Q, double D, double viscosity, double roughness, int eqLambda)
        {
            double re = Re(Q, D, viscosity);
            if (re < 2000) return 64 / re;
            switch (eqLambda)
            {
                case 1:
                    // Fixed-point iteration of 1/sqrt(lambda), started from Altshul; it settles
                    // well within 20 steps.
                    double x = 1 / Math.Sqrt(0.11 * Math.Pow(roughness / D + 68 / re, 0.25));
                    for (int i = 0; i < 20; i++)
                        x = -2 * Math.Log10(roughness / (3.7 * D) + 2.51 * x / re);
                    return 1 / (x * x);
                case 2:
                    return 0.11 * Math.Pow(roughness / D, 0.25);
                default:
                    return 0.11 * Math.Pow(roughness / D + 68 / re, 0.25);
            }
        }

        /// <summary>
        /// Mean velocity; for a gas the actual one at the gauge pressure p.
        /// </summary>
        public static double Speed(double Q, double D, double p, double density)
        {
            double V = 4 * Q / (Math.PI * D * D);
            return isGas(density) ? V * P0 / toAbs(p) : V;
        }

        /// <summary>
        /// Mean pressure along a pipe: for a gas 2/3 (p1 + p2^2/(p1+p2)) in absolute terms.
        /// </summary>
        public static double AvgPressure(double p1, double p2, double density)
        {
            if (!isGas(density)) return (p1 + p2) / 2;
            double a1 = toAbs(p1), a2 = toAbs(p2);
            return 2.0 / 3 * (a1 + a2 * a2 / (a1 + a2)) - P0;
        }

        /// <summary>
        /// Friction loss from p1 over the length L. Liquid: Darcy-Weisbach. Gas: isothermal,
        /// p1^2 - p2^2 = lambda L/D rho V0^2 p0 in absolute pressures; when nothing is left the loss
        /// takes p1 down to Pvacuum.
        /// </summary>
        public static double PressureLossL(double p1, double L, double D, double Q, double density, double viscosity, double roughness, int eqLambda)
        {
            if (Q == 0) return 0;
            double V = 4 * Q / (Math.PI * D * D);
            double k = Lambda(Q, D, viscosity, roughness, eqLambda) * L / D * density * V * V;
            if (!isGas(density)) return k / 2;
            double a1 = toAbs(p1);
            double a2Squared = a1 * a1 - k * P0;
            if (a2Squared <= 0) return p1 - Pvacuum;
            return a1 - Math.Sqrt(a2Squared);
        }

        /// <summary>
        /// Loss of rising from z1 to z2 (negative when falling). For a gas, the gas density at pAvg
        /// less, with eqAir 1, the air density.
        /// </summary>
        public static double PressureLossH(double z1, double z2, double density, double pAvg, int eqAir)
        {
            if (!isGas(density)) return density * G * (z2 - z1);
            double rho = density * toAbs(pAvg) / P0;
            return G * (z2 - z1) * (rho - (eqAir == 0 ? 0 : RhoAir));
        }

        /// <summary>
        /// Smallest diameter whose friction loss from p1 over L at Q (Altshul) leaves at least p2,
        /// found by bisection up to 10 m.
        /// </summary>
        public static double MinDiameterP(double Q, double L, double p1, double p2, double density, double viscosity, double roughness)
        {
            double lo = 0, hi = 10;
            for (int i = 0; i < 50; i++)
            {
                double d = (lo + hi) / 2;
                if (PressureLossL(p1, L, d, Q, density, viscosity, roughness, 0) <= p1 - p2)
                    hi = d;
                else
                    lo = d;
            }
            return hi;
        }

        /// <summary>
        /// Smallest listed diameter not below d, or the largest. The list is ascending.
        /// </summary>
        public static double DnormCeil(double d, IList<double> list)
        {
            foreach (double x in list)
                if (x >= d) return x;
            return list[list.Count - 1];
        }

        /// <summary>
        /// Smallest listed diameter above d, or the largest.
        /// </summary>
        public static double DnormUp(double d, IList<double> list)
        {
            foreach (double x in list)
                if (x > d) return x;
            return list[list.Count - 1];
        }

        /// <summary>
        /// Largest listed diameter below d, or the smallest.
        /// </summary>
        public static double DnormDown(double d, IList<double> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i] < d) return list[i];
            return list[0];
        }
    }
}
